/*
 * Plays a one-off shine on a floor mesh: StartShine plays a sound, raises the loop's tension and
 * then animates two shader values on the floor material, ending with a burst of star particles.
 * The particle system is built in code at Start and emits from the floor mesh's triangles. The
 * routine field keeps the shine from overlapping itself and is cleared when the sequence ends.
 */
using UnityEngine;

public class FloorShineController : MonoBehaviour
    {
        private Material floorMat;
        private Material starMat;

        private float fullShine;
        private float shineProgression;

        Coroutine routine;

        // Use this for initialization
        void Start ()
        {
            floorMat = GetComponent<MeshRenderer>().material;

            if (floorMat != null)
            {
                floorMat.EnableKeyword("_FullShine");
                floorMat.EnableKeyword("_ShineProgress");
            }

            // Loaded by name from a Resources folder; it becomes the material of the star particle
            // renderer.
            starMat = Resources.Load("MAT_ScanStarFX") as Material;
            CreateAndSetupParticle();
        }

        public void StartShine()
        {
            // While a shine runs, further calls are ignored until routine is set back to null at
            // its end.
            if (routine == null)
            {
                routine = StartCoroutine(StartShineRoutine());
            }
        }

        System.Collections.IEnumerator StartShineRoutine()
        {
            AudioManager.PlayOneShot("event:/02_UI/01_General_UI/room_cleaned", transform.position);
            LoopManager.Instance.AddTensionLevel(GameValues.Instance.roomIsCleanedTension);
            LeanTween.cancel(gameObject);
            // Timeline from the call: progress 0 to 1 starts at 0.5 s, full shine rises to 0.4 at
            // 1.0 s, then falls to 0 over 2 s from 1.1 s, with stars at 1.1 s and routine cleared
            // at 2.1 s.
            yield return new WaitForSeconds(0.5f);
            LeanTween.value(0, 1, 1.2f).setOnUpdate((float n) =>
            {
                floorMat.SetFloat("_ShineProgress", n);
            }).setEaseOutExpo();

            yield return new WaitForSeconds(0.5f);
            LeanTween.value(0, 0.4f, 0.1f).setOnUpdate((float n) =>
            {
                floorMat.SetFloat("_FullShine", n);
            });
            yield return new WaitForSeconds(0.1f);
            LeanTween.value(0.4f, 0, 2).setOnUpdate((float n) =>
            {
                floorMat.SetFloat("_FullShine", n);
            }).setEaseOutExpo();
            PlayStarParticle();
            yield return new WaitForSeconds(1f);
            routine = null;
        }

        void CreateAndSetupParticle()
        {
            // Adding a ParticleSystem also adds its ParticleSystemRenderer, which the next line
            // fetches.
            var starSystem = gameObject.AddComponent<ParticleSystem>();
            var starSystemRenderer = gameObject.GetComponent<ParticleSystemRenderer>();

            // Stopped at once so nothing emits before PlayStarParticle.
            starSystem.Stop();

            starSystemRenderer.material = starMat;

            var texSheetAnimation = starSystem.textureSheetAnimation;
            texSheetAnimation.enabled = true;
            texSheetAnimation.numTilesX = 2;
            texSheetAnimation.numTilesY = 2;
            texSheetAnimation.frameOverTime = new ParticleSystem.MinMaxCurve(0f, 3.9f);

            var shape = starSystem.shape;
            // Particles spawn on the triangles of this object's own MeshRenderer, so the stars
            // cover the floor shape.
            shape.shapeType = ParticleSystemShapeType.MeshRenderer;
            shape.meshRenderer = this.GetComponent<MeshRenderer>();
            shape.meshShapeType = ParticleSystemMeshShapeType.Triangle;
            shape.useMeshColors = false;

            var main = starSystem.main;
            main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 1f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.5f, 1f);
            main.startSpeed = 5f;
            // A single non-looping 0.5 s emission at 50 per second gives a burst of about 25
            // stars.
            main.duration = 0.5f;
            main.loop = false;
            main.playOnAwake = false;

            var limitVelocity = starSystem.limitVelocityOverLifetime;
            limitVelocity.enabled = true;
            // Velocity is damped from the start speed of 5 toward 0.1, so stars pop out and then
            // hover.
            limitVelocity.limit = 0.1f;
            limitVelocity.dampen = 0.3f;

            var emission = starSystem.emission;
            emission.rateOverTime = 50f;

            var sizeOverLifetime = starSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            starSystem.Stop();
        }

        void PlayStarParticle()
        {
            gameObject.GetComponent<ParticleSystem>().Play();
        }
    }
