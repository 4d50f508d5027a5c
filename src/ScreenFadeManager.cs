/*
 * Fades a full-screen UI image in and out by tweening the _Mask float of its material from 0 to 1
 * or back over one second, with a transition sound. Start either fades in or leaves _Mask at 0.
 * OnDisable also sets it to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFadeManager : Singleton<ScreenFadeManager>
    {

        public bool fadeInFromStart;
        public GameObject ScreenFadeObject;
        private Material screenFadeMaterial;

        // Start is called before the first frame update
        void Start()
        {
            if (ScreenFadeObject == null)
            {
                Debug.LogWarning("There is no Screen Fade Object assigned");
                // Without a fade object the component turns itself off, and no fade method should
                // be called.
                enabled = false;
                return;
            }
            
            if (fadeInFromStart)
            {
                AnimateFadeIn();
            }
            else
            {
                ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", 0);
            }
        }

        public void AnimateFadeOut()
        {
            AudioManager.PlayUISound(UISound.TransitionForward);
            // Cancelling tweens on the fade object lets a new fade replace a running one. _Mask is
            // then set to the start value, so the fade jumps there first.
            LeanTween.cancel(ScreenFadeObject);
            ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", 0);
            LeanTween.value(this.ScreenFadeObject, 0f, 1f, 1f).setOnUpdate((float obj) =>
            {
                ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", obj);
            });
        }

        public void AnimateFadeIn()
        {
            AudioManager.PlayUISound(UISound.TransitionReverse);
            LeanTween.cancel(ScreenFadeObject);
            ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", 1);
            LeanTween.value(this.ScreenFadeObject, 1f, 0f, 1f).setOnUpdate((float obj) =>
            {
                ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", obj);
            });
        }

        private void OnDisable()
        {
            ScreenFadeObject.GetComponent<Image>().material.SetFloat("_Mask", 0);
        }
    }
