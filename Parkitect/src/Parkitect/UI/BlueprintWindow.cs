/*
 * A window whose only behaviour is passing a category filter to its BlueprintBuildingPanel through
 * setCategory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IList = System.Collections.IList;
using Object = System.Object;
using Path = System.IO.Path;

namespace Parkitect.UI
{
    public class BlueprintWindow : UIWindow
    {
        [SerializeField] private BlueprintBuildingPanel blueprintBuildingPanel;

        public void loadFilteredBy(string category)
        {
            blueprintBuildingPanel.setCategory(category);
        }
    }
}
