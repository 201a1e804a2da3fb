/*
 * Provides base classes for builders shown inside tabs. Both variants turn off escaping out of the
 * builder and attach a TabbedBuilderHelper, which re-enables the builder component whenever its
 * GameObject becomes active again. TabbedBuilderBase also removes itself as a mouse tool when
 * disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public abstract class TabbedBuilder : Builder
	{
		protected TabbedBuilder()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			this.canEscapeOut = false;

			this.gameObject.AddComponent<TabbedBuilderHelper>();
		}
	}

	public abstract class TabbedBuilderBase : BuilderBase
	{
		protected TabbedBuilderBase()
		{
		}

		protected override void Awake()
		{
			base.Awake();
			this.canEscapeOut = false;

			this.gameObject.AddComponent<TabbedBuilderHelper>();
		}


		protected override void OnDisable()
		{
			base.OnDisable();

			gameController.removeMouseTool(this);
		}
	}

	/// <summary>
	/// Finds the BuilderBase on the same GameObject once in Awake and sets it enabled on every
	/// OnEnable.
	/// </summary>
	public class TabbedBuilderHelper : MonoBehaviour
	{
		private BuilderBase builder;

		public TabbedBuilderHelper()
		{
		}

		private void Awake()
		{
			this.builder = this.GetComponent<BuilderBase>();
		}

		private void OnEnable()
		{
			builder.enabled = true;
		}
	}
}
