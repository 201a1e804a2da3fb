/*
 * Drives the market research tab. The player picks a runtime, sees its cost and reach, starts a
 * campaign on the park's campaign runner, watches the countdown and reads the last results as
 * graphs and a thoughts list. Two campaign objects are kept: research is a local template that
 * holds only the chosen runtime for pricing, while runningResearch mirrors the running campaign
 * and is fetched again from the runner on every enable. The end event is subscribed in OnEnable
 * and removed in OnDisable, so results that arrive while the tab is hidden are read from the
 * park's stored last results on the next enable.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	class MarketResearchTab : MonoBehaviour
	{
		[SerializeField] private RectTransform resultsPanel;
		[SerializeField] private TMP_Dropdown runtimeDropdown;
		[SerializeField] private TextMeshProUGUI reachLabel;
		[SerializeField] private TextMeshProUGUI costsLabel;
		[SerializeField] private Slider nextResultsInSlider;
		[SerializeField] private TextMeshProUGUI nextResultsInLabel;
		[SerializeField] private TextMeshProUGUI lastResearchLabel;
		[SerializeField] private TextMeshProUGUI populationLabel;
		[SerializeField] private Button startButton;
		[SerializeField] private TextMeshProUGUI startButtonText;
		private GameController gameController;

		[SerializeField] private GraphController satisfactionGraph;
		[SerializeField] private GraphController pricesGraph;
		[SerializeField] private GraphController intensityPreferenceGraph;

		[SerializeField] private GraphController hungerGraph;
		[SerializeField] private GraphController thirstGraph;
		[SerializeField] private GraphController cleanlinessGraph;
		[SerializeField] private GraphController decorationGraph;
		[SerializeField] private GraphController vandalismGraph;
		[SerializeField] private ThoughtsController thoughtsController;


		/// <summary>
		/// Template campaign: only its runtime is set, to price it and estimate reach, and it is
		/// not passed to the runner.
		/// </summary>
		private MarketResearchCampaign research;
		/// <summary>
		/// Null when no market research is running; a non-null value disables the start button and
		/// shows the progress slider.
		/// </summary>
		private MarketResearchCampaign runningResearch;
		public void Awake()
		{
			gameController = GameController.Instance;
			runningResearch = gameController.park.campaignRunner.runningCampaigns.OfType<MarketResearchCampaign>().FirstOrDefault();
			research = new MarketResearchCampaign();
		}

		void OnEnable()
		{
			runningResearch = gameController.park.campaignRunner.runningCampaigns.OfType<MarketResearchCampaign>().FirstOrDefault();
			runtimeDropdown.ClearOptions();
			// Option order matches getRuntimes(), so a dropdown index maps straight back to a
			// runtime in onRuntimeSelected.
			runtimeDropdown.AddOptions(research.getRuntimes().Select(r => TextUtility.formatTimespan(r, true)).ToList());
			runtimeDropdown.value = 0;
			// Applied explicitly so the template's runtime and the cost and reach labels match
			// option 0 whatever the dropdown's callback does.
			onRuntimeSelected(0);

			if (gameController.park.lastMarketResearchResults != null)
			{
				refreshResearchResults(gameController.park.lastMarketResearchResults);
			}
			else
			{
				resultsPanel.gameObject.SetActive(false);
			}

			refreshStartButton();
			refreshResearchInfoLabels();
			refreshTimeLabels();

			gameController.park.campaignRunner.OnCampaignEnd += onCampaignEnd;
			nextResultsInSlider.gameObject.SetActive(runningResearch != null);
		}


		void OnDisable()
		{
			gameController.park.campaignRunner.OnCampaignEnd -= onCampaignEnd;
		}

		void Update()
		{
			refreshTimeLabels();
		}

		public void onStart()
		{
			runningResearch = new MarketResearchCampaign();
			// A fresh campaign copies the template's runtime, so later dropdown changes leave the
			// running one untouched.
			runningResearch.setRunTime(this.research.runTime);

			gameController.park.campaignRunner.startCampaign(runningResearch);
			refreshTimeLabels();
			refreshStartButton();
		}

		public void onRuntimeSelected(int index)
		{
			research.setRunTime(research.getRuntimes()[index]);
			refreshResearchInfoLabels();
		}

		private void onCampaignEnd(AbstractCampaign campaign)
		{
			// Campaigns of any other type that end are ignored.
			if (campaign is MarketResearchCampaign)
			{
				refreshResearchResults(((MarketResearchCampaign) campaign).results);
				runningResearch = null;
				refreshStartButton();
				refreshResearchInfoLabels();
				refreshTimeLabels();
			}
		}

		private void refreshResearchResults(MarketResearchCampaign.ResearchResults results)
		{
			resultsPanel.gameObject.SetActive(true);

			lastResearchLabel.text = TextUtility.formatDate(results.researchedAt);
			populationLabel.text = results.population.ToString();

			satisfactionGraph.setSource(results.overallSatisfaction);
			pricesGraph.setSource(results.priceSatisfaction);
			intensityPreferenceGraph.setSource(results.intensityDistribution);

			hungerGraph.setSource(results.hunger);
			thirstGraph.setSource(results.thirst);
			cleanlinessGraph.setSource(results.cleanlinessSatisfaction);
			decorationGraph.setSource(results.decorationSatisfaction);
			vandalismGraph.setSource(results.vandalism);


			thoughtsController.setThoughts(results.thoughts);
		}

		private void refreshTimeLabels()
		{
			nextResultsInSlider.gameObject.SetActive(runningResearch != null);
			if (runningResearch != null)
			{
				nextResultsInLabel.text = TextUtility.formatTimespan(runningResearch.runTime - runningResearch.runningFor, true);
				// Progress as a fraction from 0 to 1: runTime 120 and runningFor 30 give 1/120 ×
				// 30 = 0.25.
				nextResultsInSlider.value = (1.0f / runningResearch.runTime) * runningResearch.runningFor;
			}
			else
			{
				nextResultsInLabel.text = "-";
			}

			// Runs every frame through Update and overwrites the date set in
			// refreshResearchResults with the time elapsed since the research.
			if (gameController.park.lastMarketResearchResults != null)
			{
				lastResearchLabel.text = TextUtility.formatTimespan(ParkInfo.ParkTime - gameController.park.lastMarketResearchResults.researchedAt, true);
			}
			else
			{
				lastResearchLabel.text = "-";
			}
		}

		private void refreshStartButton()
		{
			if (runningResearch != null)
			{
				startButton.interactable = false;
				startButtonText.text = I18N.GetString("Researching...");
			}
			else
			{
				startButton.interactable = true;
				startButtonText.text = I18N.GetString("Start");
			}
		}

		private void refreshResearchInfoLabels()
		{
			costsLabel.text = TextUtility.formatMoney(research.getCost());
			reachLabel.text = TextUtility.formatPercentage(research.reach(),0);
		}
	}
}
