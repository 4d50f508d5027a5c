/*
 * Shows the LoopManager credit balance and spawns a floating label whenever the balance has
 * dropped since the last frame. Update compares the cached currentValue with the current credits
 * and passes the negative difference to InstantiateLabelFx, then refreshes the cache and the text.
 * The label rises with an elastic ease, fades over its last half second, and is destroyed three
 * seconds after it appears.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace SelvoVik.OutOfSpace.UI
{
	public class CurrencyUI : MonoBehaviour
	{
		public UnityEngine.UI.Text playerCredits;
		public TextMeshProUGUI labelFXPrefab;
		public Color positiveColor;
		public Color negativeColor;

		/// <summary>
		/// Starts at 0, so an initial positive balance produces no label; only later drops do.
		/// </summary>
		private int currentValue;

		private void Update ()
		{
			// Going from 250 to 240 passes -10.
			if(currentValue > Singleton<LoopManager>.Instance.Credits)
			{
				InstantiateLabelFx(Singleton<LoopManager>.Instance.Credits - currentValue);

			}
			currentValue = Singleton<LoopManager>.Instance.Credits;
			playerCredits.text = "$ " + currentValue;
		} //Sets current number of Faction credits

		private void InstantiateLabelFx(int value)
		{
			TextMeshProUGUI labelFx = Instantiate(labelFXPrefab, Vector3.zero, Quaternion.identity, playerCredits.transform.parent);
			labelFx.rectTransform.anchoredPosition = playerCredits.rectTransform.anchoredPosition;
			// Update only passes negative values, so labels from it always take negativeColor.
			labelFx.color = value > 0 ? positiveColor : negativeColor;
			// The three-section format prints -10 as "-10", 15 as "+15" and 0 as "0".
			labelFx.text = value.ToString("+#;-#;0");

			StartCoroutine(FxRoutine(labelFx.GetComponent<TextMeshProUGUI>()));
		}
		private IEnumerator FxRoutine(TextMeshProUGUI textMesh)
		{
			// The rise runs for 3 seconds; the fade starts at 2.5 seconds and the object is
			// destroyed as the rise ends.
			LeanTween.moveLocalY(textMesh.gameObject, 40, 3f).setEaseOutElastic();

			yield return new WaitForSeconds (2.5f);

			LeanTween.value(1, 0, 0.5f).setOnUpdate(delegate (float f)
			{
				textMesh.alpha = f;
			});
			yield return new WaitForSeconds(0.5f);
			Destroy(textMesh.gameObject);
		}
    }
}
