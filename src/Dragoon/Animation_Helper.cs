/*
 * InstantiationHelper spawns one copy of each prefab in obj at this object's position, with no
 * rotation and no parent. It destroys each copy ten seconds later through a coroutine started by
 * name, one coroutine per copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dragoon
{
    namespace AnimationHelper
    {
        public class InstantiationHelper : MonoBehaviour
        {
            public GameObject[] obj;

            public void InstantiateObject()
            {
                foreach (GameObject g in obj)
                {
                    GameObject o = Instantiate(g, transform.position, Quaternion.identity);
                    // The copy is removed only if this component lives and stays enabled for the
                    // full ten seconds; otherwise the coroutine stops and the copy remains.
                    StartCoroutine("DelayedDestroy", o);
                }
            }

            IEnumerator DelayedDestroy(GameObject obj)
            {
                yield return new WaitForSeconds(10);
                Destroy(obj);
            }
        }

        public class ParticleManager : MonoBehaviour
        {
            public ParticleSystem[] pSystem;
            public void PlayParticle()
            {

            }

            public void PauseParticle()
            {

            }

            public void StopParticle()
            {

            }
        }
    }
}
