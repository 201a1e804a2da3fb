/*
 * Hover popup showing the last three months of finances. It is placed at the mouse, drawn on top
 * of the UI menu, and kept current by the same money and month events the overview tab uses. It
 * starts invisible, and show fades it in after a delay. hide fades it out and then destroys it, so
 * each instance is used only once. Groups cannot be toggled here; which ones are open is fixed by
 * isOpen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class FinancesTooltip : MonoBehaviour, ITransactionGroupToggle
	{
		/// <summary>
		/// Built in Awake with every group set to true except OPERATING and OVERALL.
		/// </summary>
		public Dictionary<MonthlyTransactions.Group, bool> openGroups { get; private set; }

		private CanvasGroup canvasGroup;
		public Transform monthlyEntries;
		
		public GroupToggledHandler OnGroupToggled { get; set; }

		public bool showToggles => false;

		void Awake ()
		{
			openGroups = new Dictionary<MonthlyTransactions.Group, bool>();
			foreach (MonthlyTransactions.Group group in Enum.GetValues(typeof(MonthlyTransactions.Group)))
			{
				openGroups[group] = true;
				if (group == MonthlyTransactions.Group.OPERATING || group == MonthlyTransactions.Group.OVERALL)
					openGroups[group] = false;
			}
			
			RectTransform rect = GetComponent<RectTransform>();
			// The popup is parented to the menu root and moved last among its siblings, so it
			// draws above the other menu elements.
			rect.SetParent(UIMenuController.Instance.rectTransform, false);
			rect.transform.position = Input.mousePosition;
			rect.SetAsLastSibling();

			canvasGroup = GetComponent<CanvasGroup>();
			// Stays invisible until show fades it in.
			canvasGroup.alpha = 0f;
			
			EventManager.Instance.OnMoneyChanged += onMoneyChanged;
			EventManager.Instance.OnMonthlyTransactionsFinished += onMonthlyTransactionsFinished;

			rebuildMonthlyEntries();
		}
		
		void OnDestroy()
		{
			if(GameController.Instance.isQuittingGame)
				return;
			
			EventManager.Instance.OnMoneyChanged -= onMoneyChanged;
			EventManager.Instance.OnMonthlyTransactionsFinished -= onMonthlyTransactionsFinished;
		}
		
		private void onMoneyChanged(float newMoney)
		{
			updateCurrentMonth();
		}

		private void onMonthlyTransactionsFinished()
		{
			rebuildMonthlyEntries();
		}

		private void rebuildMonthlyEntries()
		{
			// The popup holds only the latest months, so all columns are rebuilt each time.
			foreach (Transform child in monthlyEntries)
			{
				Destroy(child.gameObject);
			}

			List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();
			// Takes at most the last three entries; with 5 entries, j runs 2 to 4.
			for (int j = Mathf.Max(0, monthlyTransactionsList.Count - 3); j < monthlyTransactionsList.Count; j++)
			{
				MonthlyTransactions monthlyTransactions = monthlyTransactionsList[j];
                
				MonthlyTransactions lastMonthlyTransactions;
				if(j >= 1)
					lastMonthlyTransactions = monthlyTransactionsList[j - 1];
				else
					lastMonthlyTransactions = monthlyTransactionsList[j];

				FinancesMonthColumn month =
					Instantiate(ScriptableSingleton<UIAssetManager>.Instance.financesMonthColumnGO, monthlyEntries,false);
                month.setMonthlyTransactions(monthlyTransactions, lastMonthlyTransactions, this);
			}
		}

		private void updateCurrentMonth()
		{
			List<MonthlyTransactions> monthlyTransactionsList = GameController.Instance.park.parkInfo.getMonthlyTransactions();
			
			MonthlyTransactions lastMonthlyTransactions = null;
			if(monthlyTransactionsList.Count > 1)
				lastMonthlyTransactions = monthlyTransactionsList[monthlyTransactionsList.Count-2];
			
			// The last child is the newest column.
			Transform currentLabel = monthlyEntries.GetChild(monthlyEntries.childCount - 1);
			FinancesMonthColumn financesMonthColumn = currentLabel.GetComponent<FinancesMonthColumn>();
			financesMonthColumn.updateBalances(monthlyTransactionsList[monthlyTransactionsList.Count - 1], lastMonthlyTransactions, this);
		}
		
		public void show()
		{
			// Stops any running fade, so show and hide never animate the alpha at the same time.
			StopAllCoroutines();
			StartCoroutine(animateShow());
		}

		public void hide()
		{
			StopAllCoroutines();
			StartCoroutine(animateHide());
		}
		
		IEnumerator animateShow ()
		{
			// Unscaled time keeps the delay and the fade running while the game's time scale is
			// changed or set to zero.
			yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.5f));
            
			float t = 0;
			while (t < 1)
			{
				// t grows by unscaled frame time, so the loop ends after about one second. Lerping
				// from the current alpha each frame eases the fade.
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, t);
                
				yield return null;
			}
		}
        
		IEnumerator animateHide ()
		{
			//the delay is necessary so that the mouse can be moved over the overlay
			yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(0.25f));
            
			float t = 0;
			while (t < 1)
			{
				t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
                
				canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 0f, t);
                
				yield return null;
			}
            
			canvasGroup.alpha = 0f;
			// Hiding ends this instance; a new tooltip is needed to show the popup again.
			Destroy(this.gameObject);
		}

		/// <summary>
		/// Does nothing; showToggles is false for this popup.
		/// </summary>
		public void toggleGroup(MonthlyTransactions.Group group, bool enabled)
		{
			
		}

		public bool isOpen(MonthlyTransactions.Group group)
		{
			// Fixed rule: OPERATING, OTHER and OVERALL are shown closed and all other groups open.
			// openGroups is not read here.
			return group != MonthlyTransactions.Group.OPERATING && group != MonthlyTransactions.Group.OTHER && group != MonthlyTransactions.Group.OVERALL;
		}
	}
}
