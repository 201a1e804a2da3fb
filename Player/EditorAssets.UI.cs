// The UI prefabs that every window shares, put together from the game's components as in the editor.
using Parkitect.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class EditorAssets
    {
        private static void fillUIAssets(UIAssetManager ui)
        {
            ui.uiWindowFrameGO = windowFrame();
        }

        /// <summary>A prefab root with a RectTransform, for UI prefabs.</summary>
        public static RectTransform uiPrefab(string name)
        {
            GameObject prefab = new GameObject(name, typeof(RectTransform));
            PlayerLoopHost.MakePrefab(prefab);
            return (RectTransform)prefab.transform;
        }

        private static UIWindowFrame windowFrame()
        {
            RectTransform root = uiPrefab("UIWindowFrame");
            root.gameObject.AddComponent<CanvasGroup>();
            UIWindowFrame frame = root.gameObject.AddComponent<UIWindowFrame>();
            frame.windowBackground = Scene.ui<Image>("Background", root);
            frame.inactiveWindowFadeout = Scene.ui<Image>("Inactive Fadeout", root);
            RectTransform titlebar = Scene.ui<RectTransform>("Titlebar", root);
            titlebar.gameObject.AddComponent<UIWindowTitlebar>();
            frame.titleText = Scene.ui<TextMeshProUGUI>("Title", titlebar);
            frame.leftButtonsContentHolderTransform = Scene.ui<RectTransform>("Left Buttons", titlebar);
            frame.rightButtonsContentHolderTransform = Scene.ui<RectTransform>("Right Buttons", titlebar);
            frame.pinButton = Scene.ui<Button>("Pin", titlebar);
            frame.closeButton = Scene.ui<Button>("Close", titlebar);
            frame.contentHolderTransform = Scene.ui<RectTransform>("Content", root);
            frame.minimizer = Scene.ui<RectTransform>("Minimizer", root);
            frame.minimizerLayoutElement = frame.minimizer.gameObject.AddComponent<LayoutElement>();
            frame.minimizerScrollView = Scene.ui<RectTransform>("Minimizer Scroll View", frame.minimizer);
            frame.minimizerContentHolder = Scene.ui<RectTransform>("Minimizer Content", frame.minimizerScrollView);
            Scene.ui<UIWindowResizer>("Resizer", root);
            return frame;
        }
    }
}
