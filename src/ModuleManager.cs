/*
 * Holds the shared Module list, which LoopManager scans to cancel processing when a player leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ModuleManager : Singleton<ModuleManager>
{
    List<Module> modules = new List<Module>();

    public List<Module> Modules { get => modules; set => modules = value; }
}
