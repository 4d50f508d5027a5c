/*
 * Obsolete component storing see-through and random flags plus a velocity value.
 */
using UnityEngine;

namespace HighlightingSystem.Demo
{
	[System.Obsolete]
	public class HighlighterSpectrum : MonoBehaviour
	{
		public bool seeThrough = true;

		public bool random = true;

		public float velocity = 0.13f;
	}
}
