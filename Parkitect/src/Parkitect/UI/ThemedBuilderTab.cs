/*
 * Base for builder tabs with a theme filter bar: any filter change re-runs refresh, and the
 * collapsed state of categories is kept in the settings' deco category list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Parkitect.UI
{
	public abstract class ThemedBuilderTab : BuilderTab
	{
		[SerializeField] protected ThemeFiltersBar themeFiltersBar;

		protected override void Awake()
		{
			base.Awake();

			themeFiltersBar.OnFiltersChanged += this.refresh;
		}

		[NotNull]
		protected override List<string> getCollapsedCategoriesList()
		{
			return Settings.Instance.collapsedDecoCategories;
		}
	}
}
