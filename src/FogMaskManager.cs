/*
 * Fades a fog mesh between three states by tweening a density value and a color, which Update
 * writes into the fog material every frame. ChangeFog(States) maps each state to a target color,
 * density and duration, then passes them to a private overload that starts the LeanTween tweens.
 * The two narrower overloads each tween only one of the two values.
 */
using UnityEngine;

public class FogMaskManager : MonoBehaviour
    {

        /// <summary>
        /// The numbers matter: currState starts at its default, 0, which is Full.
        /// </summary>
        public enum States { Full = 0, Half = 1, None = 2 };
        private Material fogMaterial;
        private States currState;

        /// <summary>
        /// Start values match the Full state, so the fog looks full from the first frame.
        /// </summary>
        float densityValue = 1;
        Color colorValue = new Color(0.0392f, 0.0392f, 0.0392f, 1);

        // Use this for initialization
        private void Awake()
        {
            if (transform.GetComponent<MeshRenderer>())
            {
                fogMaterial = transform.GetComponent<MeshRenderer>().material;
                fogMaterial.EnableKeyword("_FogDensity");
            }
            else
            {
                Debug.LogWarning("There is no Mesh Render attached in the fog mesh");
            }

            // currState already equals Full at this point, so this call returns early without
            // tweening.
            ChangeFog(States.Full);
        }

        private void Update()
        {
            fogMaterial.SetFloat("_FogDensity", densityValue);
            fogMaterial.SetColor("_MainColor", colorValue);
        }

        public void ChangeFog(States s)
        {
            // Asking for the current state again does nothing and leaves running tweens alone.
            if(currState == s)
            {
                return;
            }
            switch (s)
            {
                case States.Full:
                    ChangeFog(new Color(0.0392f, 0.0392f, 0.0392f, 1), 1, 1.0f);
                    break;
                case States.Half:
                    // Half keeps density 1 but shifts the color toward red at alpha 0.4 over 0.5
                    // s. None drops density and alpha to 0.
                    ChangeFog(new Color(0.1f, 0.0392f, 0.0392f, 0.4f), 1, 0.5f);
                    break;
                case States.None:
                    ChangeFog(new Color(0.0392f, 0.0392f, 0.0392f, 0), 0, 0.5f);
                    break;
            }
            currState = s;
        }

        private void ChangeFog(Color fogColor, float fogDensity, float velocity)
        {
            float currentDensity = fogMaterial.GetFloat("_FogDensity");
            // Cancels every tween on this GameObject, so a new state change takes over from a
            // running one.
            LeanTween.cancel(gameObject);
            // The third argument is the tween length in seconds. Density starts from the value
            // last written to the material.
            LeanTween.value(this.gameObject, currentDensity, fogDensity, velocity).setEaseInOutSine().setOnUpdate((float obj) =>
            {
                densityValue = obj;
            });
            // The onUpdate copies each color step into colorValue, which Update sends to
            // _MainColor.
            LeanTween.color(gameObject, fogColor, velocity).setEaseInOutSine().setOnUpdate((Color obj) =>
            {
                colorValue = obj;
            });
        }

        private void ChangeFog(Color fogColor, float velocity)
        {
            Color currentColor = fogMaterial.GetColor("_MainColor");
            LeanTween.cancel(gameObject);
            LeanTween.color(gameObject, fogColor, velocity).setEaseInOutSine().setOnUpdate((Color obj) =>
            {
                colorValue = obj;
            });
        }

        private void ChangeFog(float fogDensity, float velocity)
        {
            float currentDensity = fogMaterial.GetFloat("_FogDensity");
            LeanTween.cancel(gameObject);
            LeanTween.value(gameObject, currentDensity, fogDensity, velocity).setEaseInOutSine().setOnUpdate((float obj) =>
            {
                densityValue = obj;
            });
        }
    }
