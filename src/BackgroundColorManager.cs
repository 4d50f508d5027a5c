/*
 * Randomizes a space backdrop once at start. It takes per-object copies of the background, planet
 * and atmosphere materials. ChangeColor then draws two saturated colors and a rarity tier, and
 * recolors the debris particles, the cloud particle system and the background shader from them.
 * Tier 1 deactivates the planet and uses only the first color. Tiers 2 and 3 recolor and rescale
 * the planet from both colors, and tier 3 uses a much larger planet and a stepped cloud gradient.
 */
using System;
using UnityEngine;

public class BackgroundColorManager : MonoBehaviour
{
    private Material bgMat;
    public GameObject planetGO;
    public GameObject planetAtmosphereGO;
    private Material planetMat;
    private Material atmosphereMat;
    public ParticleSystem[] particles;
    public ParticleSystem cloudParticle;
    private Color[] colors;

    void Start()
    {
        // Reading Renderer.material gives this renderer its own material instance, so the color
        // writes below change only this object and not the shared asset.
        atmosphereMat = planetAtmosphereGO.GetComponent<MeshRenderer>().material;
        bgMat = GetComponent<MeshRenderer>().material;
        bgMat.EnableKeyword("_BGColor1");
        bgMat.EnableKeyword("_BGColor2");
        bgMat.EnableKeyword("_CloudsColor");
        planetMat = planetGO.GetComponent<MeshRenderer>().material;
        planetMat.EnableKeyword("_CloudStrength");
        planetMat.EnableKeyword("_OceanColor");
        planetMat.EnableKeyword("_GroundColor");
        // ChangeColor writes to the materials fetched above, so it runs last here.
        ChangeColor(); 
    }

    void ChangeColor()
    {
        // The two colors are independent. Tier 1 reads only the first; tiers 2 and 3 use both.
        colors = new Color[]
        {
            ColorGenerator(), ColorGenerator()
        };
        // RarityRandom returns 1 for values below 0.6, 2 up to 0.95 and 3 above that, so the
        // first branch runs most often.
        int rarity = RarityRandom();

        //Shiny debri
        if (rarity == 1)
        {
            foreach (ParticleSystem debri in particles)
            {
                Color clr = colors[0];
                // Systems whose name contains "2" get the color at half brightness, for example
                // (1, 0.5, 0.1) becomes (0.5, 0.25, 0.05).
                if (debri.transform.name.Contains("2"))
                {
                    clr = colors[0] * 0.5f;
                }

                // Each channel is doubled and clamped to 1 and alpha is fixed at 1, so (0.9, 0.5,
                // 0.1) becomes (1, 1, 0.2).
                debri.GetComponent<Renderer>().material.SetColor("_EmissionColor",
                    new Color(Mathf.Clamp(clr.r * 2,0f,1f), Mathf.Clamp(clr.g * 2,0f,1f), Mathf.Clamp(clr.b * 2,0f,1f), 1f));
                var emi = debri.emission;
                if (debri.transform.name.Contains("Shinny"))
                {
                    emi.rateOverTime = UnityEngine.Random.Range(0.2f,0.8f);
                }
                else
                {
                    // The int overload of Random.Range excludes its upper bound, so this rate is a
                    // whole number from 1 to 4.
                    emi.rateOverTime = UnityEngine.Random.Range(1,5);
                }
                // Each system is stopped and played again after its color and rate are set.
                debri.Stop();
                debri.Play();
            }

            // Tier 1 deactivates the planet, and nothing in this class turns it back on.
            planetGO.SetActive(false);
            
            ParticleSystem.MainModule cloudModule = cloudParticle.main;
            // MinMaxGradient is a struct, so the edited copy only applies once it is assigned back
            // to startColor.
            ParticleSystem.MinMaxGradient gradient = cloudParticle.main.startColor;
            gradient.colorMin = colors[0];
            // Multiplying by 1.1 can push channels above 1, which makes the maximum start color a
            // slightly brighter version of the first color.
            gradient.colorMax = colors[0] * 1.1f;
            cloudModule.startColor = gradient;
            var emissionModule = cloudParticle.emission;
            emissionModule.rateOverTime = UnityEngine.Random.Range(0f, 0.1f);
            
            // Background colors are 10% of the color, with the second gradient stop a further 70%
            // of that, for example a channel of 0.9 gives 0.09 and 0.063. Clouds are at 30%.
            bgMat.SetColor("_BGColor1",colors[0] * 0.1f);
            bgMat.SetColor("_BGColor2",colors[0] * 0.1f * 0.7f);
            bgMat.SetColor("_CloudsColor",colors[0] * 0.3f);
        }
        
        //Supershiny debri
        if (rarity == 2)
        {
            foreach (ParticleSystem debri in particles)
            {
                // Each system independently takes either color, because Range(0, 2) yields 0 or 1.
                // The half-brightness branch draws again.
                Color clr = colors[UnityEngine.Random.Range(0,colors.Length)];
                if (debri.transform.name.Contains("2"))
                {
                    clr = colors[UnityEngine.Random.Range(0,colors.Length)] * 0.5f;
                }

                debri.GetComponent<Renderer>().material.SetColor("_EmissionColor",
                    new Color(Mathf.Clamp(clr.r * 2,0f,1f), Mathf.Clamp(clr.g * 2,0f,1f), Mathf.Clamp(clr.b * 2,0f,1f), 1f));
                var emi = debri.emission;
                if (debri.transform.name.Contains("Shinny"))
                {
                    emi.rateOverTime = UnityEngine.Random.Range(0.4f,0.8f);
                }
                else
                {
                    // Whole-number rate from 3 to 7.
                    emi.rateOverTime = UnityEngine.Random.Range(3,8);
                }
                debri.Stop();
                debri.Play();
            }
            
            ParticleSystem.MainModule cloudModule = cloudParticle.main;
            ParticleSystem.MinMaxGradient gradient = cloudParticle.main.startColor;
            gradient.colorMin = colors[0];
            gradient.colorMax = colors[1] * 1.1f;
            cloudModule.startColor = gradient;
            var emissionModule = cloudParticle.emission;
            emissionModule.rateOverTime = UnityEngine.Random.Range(0.1f, 0.4f);
            // The atmosphere takes the second color brightened by 20% at half opacity. Any channel
            // above about 0.83 exceeds 1 after scaling.
            atmosphereMat.color = new Color(colors[1].r * 1.2f,colors[1].g * 1.2f,colors[1].b * 1.2f,0.5f);
            bgMat.SetColor("_BGColor1",colors[0] * 0.1f);
            bgMat.SetColor("_BGColor2",colors[1] * 0.1f);
            bgMat.SetColor("_CloudsColor",colors[0] * 0.3f);
            planetMat.SetColor("_OceanColor",colors[0]);
            planetMat.SetColor("_GroundColor",colors[1] * 0.8f);
            planetMat.SetFloat("_Velocity", UnityEngine.Random.Range(0.005f,0.01f));
            planetMat.SetFloat("_Clouds", UnityEngine.Random.Range(0.1f,0.5f));
            // A second rarity roll succeeds when the value is at least 0.6, about a 40% chance,
            // and gives visible cloud strength. Otherwise the strength is zeroed.
            if (RarityRandom() > 1)
            {
                planetMat.SetFloat("_CloudStrength", UnityEngine.Random.Range(0.3f, 0.7f));
            }
            else
            {
                planetMat.SetFloat("_CloudStrength", 0f);
            }
            // Uniform planet scale between 30 and 70 on every axis.
            float biggness = UnityEngine.Random.Range(30f, 70f);
            planetGO.transform.localScale = new Vector3(biggness, biggness, biggness);
        }

        //Superstar debri
        if (rarity == 3)
        {
            foreach (ParticleSystem debri in particles)
            {
                Color clr = colors[UnityEngine.Random.Range(0,colors.Length)];
                if (debri.transform.name.Contains("2"))
                {
                    clr = colors[UnityEngine.Random.Range(0,colors.Length)] * 0.5f;
                }

                debri.GetComponent<Renderer>().material.SetColor("_EmissionColor",
                    new Color(Mathf.Clamp(clr.r * 2,0f,1f), Mathf.Clamp(clr.g * 2,0f,1f), Mathf.Clamp(clr.b * 2,0f,1f), 1f));
                var emi = debri.emission;
                if (debri.transform.name.Contains("Shinny"))
                {
                    emi.rateOverTime = UnityEngine.Random.Range(0.4f,1.2f);
                }
                else
                {
                    // Whole-number rate from 2 to 5.
                    emi.rateOverTime = UnityEngine.Random.Range(2,6);
                }
                debri.Stop();
                debri.Play();
            }
            
            ParticleSystem.MainModule cloudModule = cloudParticle.main;
            ParticleSystem.MinMaxGradient gradient = cloudParticle.main.startColor;
            // This builds a fixed-mode gradient that switches colors instead of blending. Samples
            // up to 0.7 take the first color and later samples take the second.
            Gradient grad = new Gradient();
            GradientColorKey[] colorKeys = new GradientColorKey[2];
            colorKeys[0].color = colors[0];
            colorKeys[0].time = 0.7f;
            colorKeys[1].color = colors[1];
            colorKeys[1].time = 1.0f;
            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
            alphaKeys[0].alpha = 1.0f;
            alphaKeys[0].time = 0.0f;
            grad.mode = GradientMode.Fixed;
            grad.SetKeys(colorKeys,alphaKeys);
            gradient.gradient.mode = GradientMode.Fixed;
            gradient.gradient = grad;
            cloudModule.startColor = gradient;
            var emissionModule = cloudParticle.emission;
            emissionModule.rateOverTime = UnityEngine.Random.Range(0.1f, 0.4f);
            // Same brightened second color as tier 2, but at 0.9 alpha, so the atmosphere is more
            // opaque.
            atmosphereMat.color = new Color(colors[1].r * 1.2f,colors[1].g * 1.2f,colors[1].b * 1.2f,0.9f);
            bgMat.SetColor("_BGColor1",colors[0] * 0.1f);
            bgMat.SetColor("_BGColor2",colors[1] * 0.1f);
            bgMat.SetColor("_CloudsColor",colors[1] * 0.3f);
            planetMat.SetColor("_OceanColor",colors[0]);
            planetMat.SetColor("_GroundColor",colors[1] * 0.8f);
            planetMat.SetFloat("_Velocity", UnityEngine.Random.Range(0.005f,0.01f));
            planetMat.SetFloat("_Clouds", UnityEngine.Random.Range(0.3f,0.4f));
            // There is no else branch, so on a low roll _CloudStrength keeps whatever value the
            // planet material already had.
            if (RarityRandom() > 1)
            {
                planetMat.SetFloat("_CloudStrength", UnityEngine.Random.Range(0.3f, 0.7f));
            }
            // The tier 3 planet scale is 200 to 270, several times the tier 2 range.
            float biggness = UnityEngine.Random.Range(200f, 270f);
            planetGO.transform.localScale = new Vector3(biggness, biggness, biggness);
        }
        
        // The cloud system restarts in every tier, after its start color and rate have been set.
        cloudParticle.Stop();
        cloudParticle.Play();
    }

    /// <summary>
    /// Maps a value linearly from one range to another, for example Remap(5, 0, 10, 100, 200) gives
    /// 150. Equal from1 and to1 divide by zero.
    /// </summary>
    float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Random.value lies in [0, 1] inclusive, so one of the three branches always matches and 0 is
    /// never returned.
    /// </summary>
    int RarityRandom()
    {
        int random = 0;
        float rand = UnityEngine.Random.value;

        if (rand > 0.95f)
        {
            random = 3;
        }
        else if (rand >= 0.6f && rand <= 0.95f)
        {
            random = 2;
        }
        else if (rand >= 0f && rand < 0.6f)
        {
            random = 1;
        }

        return random;
    }

    Color ColorGenerator()
    {
        // The color has one high channel (0.8 to 1), one middle channel (0.4 to 0.6) and one low
        // channel (0 to 0.2). The array below holds all six orderings of them.
        float random = UnityEngine.Random.Range(0.8f, 1f);
        float mid = UnityEngine.Random.Range(0.4f, 0.6f);
        float low = UnityEngine.Random.Range(0f, 0.2f);
        Color[] clrs =
        {
            new Color(random, mid, low, 1f),
            new Color(random, low, mid, 1f),
            new Color(mid, random, low, 1f),
            new Color(low, random, mid, 1f),
            new Color(mid, low, random, 1f),
            new Color(low, mid, random, 1f),
        };
        // The int Range excludes 6, so any of the six entries can be chosen.
        return clrs[UnityEngine.Random.Range(0,clrs.Length)];
    }

    void Update()
    {
    }
}
