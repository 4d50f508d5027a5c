/*
 * Flashes a player's renderers when hit and keeps their particle emission off until the flash
 * ends. Hit sets the durations and starts BlinkFX, which alternates full and zero highlight while
 * Update moves blinkTimer from 0 to 1; at 1 emission is restored. ColorizeFX drives a one-pass
 * tint along colorizeCurve in the same way, and Reset stops both and clears every material change.
 * Renderers and particle systems are gathered once in Start, which must run before Hit or Reset.
 */
using UnityEngine;

public class PlayerFeedback : MonoBehaviour
{
	[SerializeField] public GameObject playerModel = null;
	[SerializeField] public GameObject playerParticle = null;
	public GameObject[] playerGameObjects;
	SkinnedMeshRenderer[] playerSkinnedMeshRenderer;
	MeshRenderer[] playerMeshRenderer;
	ParticleSystem[] playerParticleSystem;

	/// <summary>
	/// blinkCurve gives the on-time and blinkCurve2 the off-time of each flash, sampled at the
	/// blink progress; both default to a constant 0.1 s.
	/// </summary>
	[SerializeField]
	public AnimationCurve blinkCurve = new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(1, 0.1f));
	[SerializeField]
	public AnimationCurve blinkCurve2 = new AnimationCurve(new Keyframe(0, 0.1f), new Keyframe(1, 0.1f));
	/// <summary>
	/// Rises to 1 halfway through the tint and falls back to 0 at the end.
	/// </summary>
	[SerializeField]
	public AnimationCurve colorizeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));

	bool blink;
	bool colorize;

	float blinkTimer;
	float colorizeTimer;

	float blinkCurveTime;
	float colorizeCurveTime;

	void Start()
	{
		blinkTimer = 0;
		colorizeTimer = 0;

		// These durations are used until Hit supplies others.
		blinkCurveTime = 0.7f;
		colorizeCurveTime = 0.7f;
		playerSkinnedMeshRenderer = playerModel.GetComponentsInChildren<SkinnedMeshRenderer>();
		playerMeshRenderer = playerModel.GetComponentsInChildren<MeshRenderer>();
		playerParticleSystem = playerParticle.GetComponentsInChildren<ParticleSystem>();
	}

	void Update()
	{
		// Each timer runs from 0 to 1 over its duration. For example, a 0.7 s blink adds
		// deltaTime/0.7 per frame and reaches 1 after about 0.7 s, then stops advancing.
		if (blink && blinkTimer < 1)
		{
			blinkTimer += Time.deltaTime / blinkCurveTime;
		}
		if (colorize && colorizeTimer < 1)
		{
			colorizeTimer += Time.deltaTime / colorizeCurveTime;
		}
	}

	/// <summary>
	/// Particle emission stays off until BlinkFX sees the timer reach 1 or Reset is called.
	/// </summary>
	public void Hit(float blinkDuration = 0.7f, float colorizeDuration = 0.7f)
	{
		blinkCurveTime = blinkDuration;
		colorizeCurveTime = colorizeDuration;

		foreach (ParticleSystem particle in playerParticleSystem)
		{
			var em = particle.emission;
			em.enabled = false;
		}

		// Stops any running blink, but blinkTimer is not reset, so a new hit continues from the
		// current progress.
		StopAllCoroutines();
		StartCoroutine(BlinkFX());
	}

	System.Collections.IEnumerator BlinkFX()
	{
		blink = true;

		if (blink)
		{
			SetColorize(1);
			// With the default curves each cycle is 0.1 s on and 0.1 s off. For a 0.7 s blink the
			// timer reads about 0.29, 0.57, 0.86 and then 1.14, so four flashes run before
			// emission returns.
			yield return new WaitForSeconds(blinkCurve.Evaluate(blinkTimer));

			SetColorize(0);
			yield return new WaitForSeconds(blinkCurve2.Evaluate(blinkTimer));

			if (blinkTimer >= 1)
			{
				foreach (ParticleSystem particle in playerParticleSystem)
				{
					var em = particle.emission;
					em.enabled = true;
				}

				blinkTimer = 0;
				blink = false;
			}
			else
			{
				// Each cycle starts a fresh coroutine rather than looping, so StopAllCoroutines
				// ends the chain.
				StartCoroutine(BlinkFX());
			}
		}
	}

	/// <summary>
	/// Materials with a _Hit property get the value directly; others with an emission color glow
	/// white scaled by the value. Reading .material gives each renderer its own material instance.
	/// </summary>
	void SetColorize(float color)
	{
		foreach (SkinnedMeshRenderer obj in playerSkinnedMeshRenderer)
		{
			if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
			{
				Material mat = obj.GetComponent<Renderer>().material;

				mat.EnableKeyword("_Hit");
				mat.SetFloat("_Hit", color);
			}
			else if (obj.GetComponent<Renderer>().material.HasProperty("_EmissionColor"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.EnableKeyword("_EMISSION");
				mat.SetColor("_EmissionColor", Color.white * color);
			}
		}
		foreach (MeshRenderer obj in playerMeshRenderer)
		{
			if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.EnableKeyword("_Hit");
				mat.SetFloat("_Hit", color);
			}
			else if (obj.GetComponent<Renderer>().material.HasProperty("_EmissionColor"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.EnableKeyword("_EMISSION");
				mat.SetColor("_EmissionColor", Color.white * color);
			}
		}
	}

	System.Collections.IEnumerator ColorizeFX()
	{
		colorize = true;

		if (colorize)
		{
			yield return new WaitForEndOfFrame();
			foreach (SkinnedMeshRenderer obj in playerSkinnedMeshRenderer)
			{
				if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
				{
					Material mat = obj.GetComponent<Renderer>().material;

					mat.EnableKeyword("_Hit");
					mat.SetFloat("_Hit", colorizeCurve.Evaluate(colorizeTimer));
				}
				else
				{
					// Without _Hit, the color becomes (1, t, t, 1): red at the start, fading to
					// white as colorizeTimer reaches 1.
					obj.GetComponent<Renderer>().material.color = Color.white * new Vector4(1, colorizeTimer, colorizeTimer, 1);
				}
			}
			foreach (MeshRenderer obj in playerMeshRenderer)
			{
				if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
				{
					Material mat = obj.GetComponent<Renderer>().material;

					mat.EnableKeyword("_Hit");
					mat.SetFloat("_Hit", colorizeCurve.Evaluate(colorizeTimer));
				}
				else
				{
					obj.GetComponent<Renderer>().material.color = Color.white * new Vector4(1, colorizeTimer, colorizeTimer, 1);
				}
			}
			if (colorizeTimer >= 1)
			{
				colorize = false;
				colorizeTimer = 0;
			}
			else
			{
				// Runs once per frame until the timer reaches 1.
				StartCoroutine(ColorizeFX());
			}
		}
	}

	/// <summary>
	/// Undoes every change: it re-enables particle emission, then sets _Hit to 0 or the emission to
	/// black with the keyword off.
	/// </summary>
	public void Reset()
	{
		colorize = blink = false;
		StopAllCoroutines();
		blinkTimer = 0;
		colorizeTimer = 0;
		foreach (ParticleSystem particle in playerParticleSystem)
		{
			var em = particle.emission;
			em.enabled = true;
		}
		foreach (SkinnedMeshRenderer obj in playerSkinnedMeshRenderer)
		{
			if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.DisableKeyword("_Hit");
				mat.SetFloat("_Hit", 0);
			}
			else if (obj.GetComponent<Renderer>().material.HasProperty("_EmissionColor"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.DisableKeyword("_EMISSION");
				mat.SetColor("_EmissionColor", Color.black);
			}
		}
		foreach (MeshRenderer obj in playerMeshRenderer)
		{
			if (obj.GetComponent<Renderer>().material.HasProperty("_Hit"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.DisableKeyword("_Hit");
				mat.SetFloat("_Hit", 0);
			}
			else if (obj.GetComponent<Renderer>().material.HasProperty("_EmissionColor"))
			{
				Material mat = obj.GetComponent<Renderer>().material;
				mat.DisableKeyword("_EMISSION");
				mat.SetColor("_EmissionColor", Color.black);
			}
		}
	}
}
