/*
 * Asset that holds a list of recipes and can be created from Unity's Create menu.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable, CreateAssetMenu]
public class RecipeData : ScriptableObject
{
	public List<Recipe> Recipes;
}
