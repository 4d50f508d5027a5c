/*
 * Drives the warp effects on the character selection screen: camera, tube and ship animators,
 * cloud and star particles, and the rotation speed of RotateAroundAxis components. OpenWarp and
 * CloseWarp step these through timed stages, and JumpShip plays the ship jump and then fades the
 * screen. isOpen is the one piece of shared state, and AnimateLoading reads it to choose between
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired.ComponentControls.Effects;

public class CharacterSelectionVFXManager : MonoBehaviour
    {
        public Animator warpTubeAnim;

        public Animator camAnim;

        public Animator FTLAnim;

        public Animator screenFadeAnim;

        public ParticleSystem cloudsParticle;
        public ParticleSystem starsParticle;

        public ParticleSystem starShineParticle;

        public RotateAroundAxis[] rotateAroundAxis;

        /// <summary>
        /// Becomes true only when OpenWarp reaches its last step, about 0.6 s after it starts, and
        /// false when CloseWarp ends.
        /// </summary>
        public bool isOpen;

        void Start()
        {
            isOpen = false;
        }

        void Update()
        {
        }

        public void AnimateLoading(bool status)
        {

            // Opening always restarts. Closing needs isOpen, so AnimateLoading(false) within 0.6 s
            // of an open does nothing and the open still completes.
            if (status)
            {
                // Stops any running open, close or jump so two sequences never drive the same
                // animators at once.
                StopAllCoroutines();
                StartCoroutine(OpenWarp());
            }
            else if (isOpen)
            {
                StopAllCoroutines();
                StartCoroutine(CloseWarp());
            }
        }

        public void JumpShipStart()
        {
            // Unlike AnimateLoading, these starters stop nothing, so their coroutine can run
            // alongside another.
            StartCoroutine(JumpShip());
        }

        public void OpenWarpStart()
        {
            StartCoroutine(OpenWarp());
        }

        public void CloseWarpStart()
        {
            StartCoroutine(CloseWarp());
        }

        IEnumerator OpenWarp()
        {
            if (screenFadeAnim)
            {
                screenFadeAnim.SetBool("ScreenFade", false);
            }

            foreach (RotateAroundAxis ra in rotateAroundAxis)
            {
                ra.fastRotationSpeed = 20f;
            }

            // Clouds get a negative start speed and stars a positive one; CloseWarp sets slower
            // speeds of -300 and 5.
            var psCloud = cloudsParticle.main;
            psCloud.startSpeed = -1000;

            var psStars = starsParticle.main;
            psStars.startSpeed = 100;

            // Open order: camera stage 1, then 0.4 s later the ship jump, then 0.2 s later tube
            // stage 1. CloseWarp runs these steps in reverse with the waits swapped.
            camAnim.SetInteger("Stages", 1);

            yield return new WaitForSeconds(0.4f);

            FTLAnim.SetBool("Jump", true);

            yield return new WaitForSeconds(0.2f);

            warpTubeAnim.SetInteger("Stages", 1);

            isOpen = true;
        }

        IEnumerator CloseWarp()
        {
            if (screenFadeAnim)
            {
                screenFadeAnim.SetBool("ScreenFade", false);
            }

            foreach (RotateAroundAxis ra in rotateAroundAxis)
            {
                ra.fastRotationSpeed = 50f;
            }

            var psCloud = cloudsParticle.main;
            psCloud.startSpeed = -300;

            var psStars = starsParticle.main;
            psStars.startSpeed = 5;

            FTLAnim.SetBool("Jump", false);
            yield return new WaitForSeconds(0.2f);
            camAnim.SetInteger("Stages", 0);
            yield return new WaitForSeconds(0.4f);

            warpTubeAnim.SetInteger("Stages", 0);

            isOpen = false;
        }

        IEnumerator JumpShip()
        {
            // The star shine starts 0.7 s after the jump, and the screen fade 0.2 s after that.
            FTLAnim.SetTrigger("JumpLoad");
            FTLAnim.SetBool("Jump", true);
            yield return new WaitForSeconds(0.7f);
            starShineParticle.Play();
            yield return new WaitForSeconds(0.2f);
            if (screenFadeAnim)
            {
                screenFadeAnim.SetBool("ScreenFade", true);
            }
        }

    }
