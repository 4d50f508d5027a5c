/*
 * Animates goo on a duct through three values that Update writes every frame into two materials:
 * tube dirtiness, tube spit and main duct dirtiness. Public calls start LeanTween tweens on this
 * GameObject that move those values. Because the tweens read their start value back from the
 * materials, each new tween continues from the current look. Spit also plays two particle systems
 * and makes the parent ventilation shaft dirty its floor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DuctGooAnimationManager : MonoBehaviour
{
    Material ductMat;
    Material ductTubeMat;
    ParticleSystem particle1;
    ParticleSystem particle2;

    float dirtiness;
    float mainDirtiness;
    float spit;

    bool dirty;

    // Start is called before the first frame update
    void Start()
    {
        dirty = false;
        dirtiness = 0;
        mainDirtiness = 0;
        particle1 = transform.Find("Particle System-01").GetComponent<ParticleSystem>();
        particle2 = transform.Find("Particle System-02").GetComponent<ParticleSystem>();

        // The renderers' material property returns per-renderer instances, so changes here affect
        // only this duct.
        ductMat = transform.Find("MESH_Duct").GetComponent<MeshRenderer>().material;
        ductTubeMat = transform.Find("MESH_Duct/MESH_DuctTube").GetComponent<MeshRenderer>().material;
        ductMat.EnableKeyword("_Dirtiness");
        ductTubeMat.EnableKeyword("_Dirtiness");
        ductTubeMat.EnableKeyword("_Spit");
    }

    // Update is called once per frame
    void Update()
    {
        ductTubeMat.SetFloat("_Dirtiness", dirtiness);
        ductTubeMat.SetFloat("_Spit", spit);
        ductMat.SetFloat("_Dirtiness", mainDirtiness);
    }

    public void SetGoo(float d)
    {
        // Cancels running tweens and coroutines so a new goo level replaces any pending change.
        LeanTween.cancel(gameObject);
        StopAllCoroutines();
        StartCoroutine(SetGooLogic(d));
    }

    IEnumerator SetGooLogic(float d)
    {
        LeanTween.cancel(gameObject);
        float currentDirtiness = ductTubeMat.GetFloat("_Dirtiness");
        LeanTween.value(this.gameObject, currentDirtiness, d, 0.5f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            dirtiness = obj;
        });
        // At full goo (d >= 1) the main duct darkens 0.5 s later, once the tube tween has ended.
        // Any lower value clears the main duct at once.
        if (d >= 1)
        {
            yield return new WaitForSeconds(0.5f);
            ChangeMainDirtiness(1);
        }
        else
        {
            ChangeMainDirtiness(0);
        }
        yield return new WaitForSeconds(0f);
    }

    void ChangeMainDirtiness(float d)
    {
        float currentDirtiness = ductMat.GetFloat("_Dirtiness");
        LeanTween.value(gameObject, currentDirtiness, d, 0.5f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            mainDirtiness = obj;
        });
    }

    public void Clean()
    {
        // Unlike SetGoo, this stops no coroutines, so a SetGooLogic still waiting will start its
        // main duct tween afterwards.
        StartCoroutine(CleanLogic());
    }

    IEnumerator CleanLogic()
    {
        LeanTween.cancel(gameObject);

        float currentMainDirtiness = ductMat.GetFloat("_Dirtiness");
        float currentDirtiness = ductTubeMat.GetFloat("_Dirtiness");

        // Spit runs from 1 to 0 over 1 s, and main dirt clears in 0.5 s. The tube then clears over
        // the next 0.5 s.
        LeanTween.value(this.gameObject, 1, 0, 1f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            spit = obj;
        });
        LeanTween.value(this.gameObject, currentMainDirtiness, 0, 0.5f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            mainDirtiness = obj;
        });
        yield return new WaitForSeconds(0.5f);
        LeanTween.value(this.gameObject, currentDirtiness, 0, 0.5f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            dirtiness = obj;
        });
    }

    public void Spit(float d)
    {
        StartCoroutine(SpitLogic(d));
    }

    IEnumerator SpitLogic(float d)
    {
        float currentDirtiness = ductMat.GetFloat("_Dirtiness");

        // Spit runs from 1 - d to d, so d = 1 goes 0 to 1 and d = 0 goes 1 to 0.
        LeanTween.value(this.gameObject, 1 - d, d, 1f).setEaseInOutSine().setOnUpdate((float obj) =>
        {
            spit = obj;
        });
        yield return new WaitForSeconds(0.5f);

        // The particles and floor dirt come halfway through the 1 s spit tween.
        particle1.Play();
        particle2.Play();

        GetComponentInParent<ModuleVentilationShaft>().DirtFloor();
    }
}
