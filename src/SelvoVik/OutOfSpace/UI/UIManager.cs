/*
 * Finds a fixed set of UI panels among this object's children, inactive ones included, when Awake
 * runs. It drops any that are not found and switches every found panel off. Callers then reach
 * panels by type through the generic methods. Each method returns or acts on the first registered
 * object that is a T, so the order of the Add calls decides which panel wins when several match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SelvoVik.OutOfSpace.UI
{
    public class UIManager : Singleton<UIManager>
    {
        private List<object> interfaces;

        private void Awake()
        {
            base.Awake();

            // The list is rebuilt on each Awake, so the generic lookups only work after Awake has
            // run.
            interfaces = new List<object>();
            interfaces.Add(GetComponentInChildren<TutorialUI>(true));
            interfaces.Add(GetComponentInChildren<ShipUI>(true));
            interfaces.Add(GetComponentInChildren<InfoUI>(true));
            interfaces.Add(GetComponentInChildren<GameOverUI>(true));
            interfaces.Add(GetComponentInChildren<VictoryUI>(true));
            interfaces.Add(GetComponentInChildren<AchievementsUpdateUI>(true));
            interfaces.Add(GetComponentInChildren<DebugOverlayUI>(true));
            interfaces.Add(GetComponentInChildren<ShopUI>(true));
            interfaces.Add(GetComponentInChildren<PurchasesUI>(true));
            interfaces.Add(GetComponentInChildren<CurrencyUI>(true));
            interfaces.Add(GetComponentInChildren<PauseUI>(true));
            interfaces.Add(GetComponentInChildren<TutorialLevel>(true));
            // Panels missing from the hierarchy come back null; removing them here keeps the
            // MonoBehaviour casts below and in the lookups from hitting null entries.
            interfaces.RemoveAll(obj => obj == null);

            foreach (object obj in interfaces)
            {
                // Checking activeSelf first means only panels that are switched on get a
                // SetActive(false) call; the result is that every panel starts hidden.
                if ((obj as MonoBehaviour).gameObject.activeSelf)
                    (obj as MonoBehaviour).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets ui active and returns instance from the object with that class. If no instance found returns null.
        /// </summary>
        public T SetUIActive<T>(bool show = true)
        {
            var obj = interfaces.Find(obj => obj is T);
            if (obj != null)
            {
                (obj as MonoBehaviour).gameObject.SetActive(show);
                // A match is both toggled and returned, so one call can open a panel and hand it
                // back for further setup; with no match nothing is toggled and default is
                // returned.
                return (T)obj;
            }
            return default;
        }

        /// <summary>
        /// Show information
        /// </summary>
        /// <param name="id">Info ID</param>
        /// <param name="force">if it was already shown replay it</param>
        public void ShowInfo(string id, bool force = false)
        {
            // The InfoUI object is switched on before Show is called, so Show always runs on an
            // active panel.
            var obj = interfaces.Find(obj => obj is InfoUI);
            if (obj != null)
            {
                (obj as MonoBehaviour).gameObject.SetActive(true);
                (obj as InfoUI).Show(id, force);
            }
        }

        /// <summary>
        /// Checks if the ui is active
        /// </summary>
        public bool IsUIActive<T>()
        {
            var obj = interfaces.Find(obj => obj is T);
            if (obj != null)
            {
                // Uses activeInHierarchy, so a panel that is switched on under an inactive parent
                // still counts as not active here.
                return (obj as MonoBehaviour).gameObject.activeInHierarchy;
            }
            return false;
        }

        /// <summary>
        /// Get UI object
        /// </summary>
        public T GetUI<T>()
        {
            // With no match Find returns null, which casts to null for a class or interface T.
            return (T)interfaces.Find(obj => obj is T);
            
        }
    }
}
