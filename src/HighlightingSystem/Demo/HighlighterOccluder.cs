/*
 * Obsolete component with no behavior, holding a single see-through flag.
 */
using UnityEngine;

namespace HighlightingSystem.Demo
{
	[System.Obsolete]
	public class HighlighterOccluder : MonoBehaviour
	{
		public bool seeThrough = true;
	}
}
