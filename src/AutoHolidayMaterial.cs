/*
 * Chooses a renderer material by date. Start uses the challenge's holiday date when challenge mode
 * and holiday textures are both on, and today's date otherwise. SetHolidayMaterial applies the
 * first entry whose window contains that date, along with its optional rotation, or the default
 * material when no entry matches.
 */
using System;
using UnityEngine;

public class AutoHolidayMaterial : MonoBehaviour
{
    public Renderer materialRenderer;
    public HolidayMaterial[] materials;
    public Material defaultMaterial;

    private void Start()
    {
        if (ChallengeManager.Instance.isOn && ChallengeManager.Instance.usingHolidayTextures)
        {
            SetHolidayMaterial(ChallengeManager.Instance.holidayDate.GetDate());
        }
        else
        {
            SetHolidayMaterial(DateTime.Now);
        }
    }

    public void SetHolidayMaterial(DateTime date)
    {
        // If no renderer is assigned, one is looked up among the children on each call until the
        // field is set.
        if (materialRenderer == null)
        {
            materialRenderer = GetComponentInChildren<Renderer>();
        }

        foreach (var m in materials)
        {
            // Both bounds are exclusive and placed in the current year, so a window such as 20 Dec
            // to 5 Jan has its end before its start and never matches.
            if (date > m.start.GetDate() && date < m.end.GetDate())
            {
                materialRenderer.material = m.material;
                if (m.rotateWhenApplied != Vector3.zero)
                {
                    transform.localRotation = Quaternion.Euler(m.rotateWhenApplied);
                }
                return;
            }
        }

        materialRenderer.material = defaultMaterial;
    }

    [Serializable]
    public struct HolidayDate
    {
        public int Day;
        public int Month;

        public DateTime GetDate()
        {
            return new DateTime(DateTime.Now.Year, Month, Day);
        }
        
        /// <summary>
        /// Equality compares only Day and Month.
        /// </summary>
        public static bool operator !=(HolidayDate one, HolidayDate two) {
            return one.Day != two.Day || !(one.Month == two.Month);
        }

        public static bool operator ==(HolidayDate one, HolidayDate two) {
            return !(one != two);
        }
    }

    [Serializable]
    public struct HolidayMaterial
    {
        [OneLine.OneLineWithHeader]
        public HolidayDate start;

        [OneLine.OneLineWithHeader]
        public HolidayDate end;

        public Material material;
        public Vector3 rotateWhenApplied;
    }
}
