/*
 * Base for overlays that visualize a park statistic. Start switches the main camera to the stats
 * image effect with fast approximate antialiasing and places a legend under the UI menu. It then
 * runs the subclass's initialize and update coroutine and raises the visualizer-changed event.
 * OnDestroy reverses these unless the game is quitting, and Kill destroys the object to trigger
 * that.
 */
using System.Collections;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public abstract class StatVisualizer : MonoBehaviour
{
	[System.NonSerialized]
	public Material material;

	[System.NonSerialized]
	public Material materialInstanced;

	protected bool recursive;

	protected string visualizerTag;

	protected Legend legend;

	public void Start()
	{
		Camera.main.GetComponent<StatsViewImageEffect>().enable();
		Camera.main.GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
		legend = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.legendGO);
		legend.transform.SetParent(UIMenuController.Instance.rectTransform, worldPositionStays: false);
		// Defaults to the concrete class name and is set before initialize, so subclasses can read
		// it there.
		visualizerTag = this.getVisualizerTag();
		initialize();
		StartCoroutine(update());
		InternalEventManager.Instance.RaiseOnStatVisualizerChanged(this, true);
	}

	private void OnDestroy()
	{
		if (!GameController.Instance.isQuittingGame)
		{
			Camera.main.GetComponent<StatsViewImageEffect>().disable();
			// Restores the antialiasing mode from the user's settings in place of the one set in
			// Start.
			Settings.Instance.setAntiAliasingState();
			Object.Destroy(legend.gameObject);
			onDestroy();
			InternalEventManager.Instance.RaiseOnStatVisualizerChanged(this, false);
		}
	}

	protected abstract void onDestroy();

	protected abstract void initialize();

	public abstract IEnumerator update();

	protected virtual string getVisualizerTag()
	{
		return GetType().Name;
	}

	public virtual void Kill()
	{
		Object.Destroy(base.gameObject);
	}
}
