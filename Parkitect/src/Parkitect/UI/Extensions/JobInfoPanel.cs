/*
 * Lists the jobs whose subject is the inspected object and rebuilds the list every second while
 * the tab is enabled. The placeholder text shows only when no job matches.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Assertions;

namespace Parkitect.UI.Extensions
{
	internal abstract class JobInfoPanel<T> : ObjectInfoTab<T> where T : BuildableObject
	{
		[SerializeField]
		private TextMeshProUGUI text;
		[SerializeField]
		private RectTransform jobsContent;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Started by name so OnDisable can stop it with the same string.
			StartCoroutine("updateJobs");
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			StopCoroutine("updateJobs");
		}

		private IEnumerator updateJobs()
		{
			while (true)
			{
				foreach (Transform transform in jobsContent.transform)
				{
					Destroy(transform.gameObject);
				}

				// The as-cast turns jobs without a subject into null, which matches only a null
				// object.
				var jobs = GameController.Instance.park.jobAgency.findJobs<Job>((job) => (job as ISubjectJob)?.subject == getObject());
				
				text.gameObject.SetActive(!jobs.Any());
				
				foreach (var job in jobs)
				{
					var entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.jobEntryGO);

					entry.transform.SetParent(jobsContent.transform, false);
					entry.setJob(job);
				}

				yield return new WaitForSeconds(1f);
			}
		}
	}
}
