/*
 * A serializable recipe: the input and output prefabs, the processing time and a currency change,
 * as read by modules through currentRecipe.
 */
using System;
using UnityEngine;

[Serializable]
public class Recipe
{
    public float TimeToProcess;
	[ObjectFromFolderPopup("", "prefab")]
	public GameObject Input;
	[ObjectFromFolderPopup("", "prefab")]
	public GameObject Output;
    public int currencyChangeOnProcess;

    public Recipe (GameObject input, GameObject output, float timeToProcess)
    {
        Input = input;
        Output = output;
        TimeToProcess = timeToProcess;
    }

    /// <summary>
    /// Resolves the ID from the output's GrabObject first, then its Constructable, and otherwise
    /// falls back to the prefab's name.
    /// </summary>
    public string OutputID 
    { 
        get 
        { 
            GrabObject grab = Output.GetComponent<GrabObject>(); 
            if(grab != null) 
            { 
                return grab.ObjectId; 
            } 
            else 
            { 
                Constructable constructable = Output.GetComponent<Constructable>(); 
                if(constructable != null) 
                { 
                    return constructable.ObjectId; 
                } 
                else 
                { 
                    return Output.name; 
                } 
            } 
        } 
    }
}
