/*
 * Opens an error window, titled Error, with a message and a stack trace, using the stack trace
 * window it derives from.
 */
using System;
using System.Text;
using Parkitect;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI{
    public class PerformanceIssuesWindow : StacktraceErrorWindow
    {
        public Toggle hideErrorSessionToggle;

        public static PerformanceIssuesWindow launch(String text, String stacktraceText)
        {
            // Spawns from its prefab, then initializes, then sets the title; the caller gets the
            // window back.
            PerformanceIssuesWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<PerformanceIssuesWindow>(
                UIAssetManager.Instance.performanceIssuesWindowGO
            );

            window.initialize(text, stacktraceText);
            window.windowFrame.setTitle(I18N.GetString("Error"));

            return window;
        }
    }
}
