/*
 * Obsolete component storing only a see-through flag and a color.
 */
using UnityEngine;

namespace HighlightingSystem.Demo
{
	[System.Obsolete]
	public class HighlighterConstant : MonoBehaviour
	{
		public bool seeThrough = true;

		public Color color = Color.cyan;
	}
}
