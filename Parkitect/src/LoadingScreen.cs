using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Changes the scene behind a black screen: fades it in over everything, loads the scene and fades it out again
/// once the new scene has started. The screen blocks the mouse meanwhile.
/// </summary>
public static class LoadingScreen
{
    private const float fadeDuration = 0.25f;

    private static Transition transition;

    public static void transitionToScene(string sceneName)
    {
        // a scene is being loaded already
        if (transition != null)
        {
            return;
        }

        GameObject go = new GameObject("LoadingScreen", typeof(RectTransform));
        // It is kept through the load so the screen covers the switch and fades out in the new
        // scene.
        Object.DontDestroyOnLoad(go);

        Canvas canvas = go.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // 32767 is the highest sorting order, so the screen covers every other canvas.
        canvas.sortingOrder = short.MaxValue;
        go.AddComponent<Image>().color = Color.black;
        CanvasGroup canvasGroup = go.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        // Clicks are blocked from the first frame, even while the screen is still transparent.
        canvasGroup.blocksRaycasts = true;

        transition = go.AddComponent<Transition>();
        transition.StartCoroutine(transition.run(sceneName, canvasGroup));
    }

    private class Transition : MonoBehaviour
    {
        public IEnumerator run(string sceneName, CanvasGroup canvasGroup)
        {
            yield return fade(canvasGroup, 0f, 1f);

            AsyncOperation loading = SceneManager.LoadSceneAsync(sceneName);
            // A null operation skips the wait, and the screen just fades out again.
            while (loading != null && !loading.isDone)
            {
                yield return null;
            }

            // the new scene's objects start in the first frame after the load
            yield return null;

            yield return fade(canvasGroup, 1f, 0f);
            // OnDestroy clears transition, so the next transitionToScene can start.
            Destroy(gameObject);
        }

        private static IEnumerator fade(CanvasGroup canvasGroup, float from, float to)
        {
            float t = 0f;
            while (t < 1f)
            {
                // Unscaled time lets the fade run even when the game is paused, taking 0.25 s each
                // way.
                t = Mathf.Clamp01(t + Time.unscaledDeltaTime / fadeDuration);
                canvasGroup.alpha = Mathf.Lerp(from, to, t);
                yield return null;
            }
        }

        private void OnDestroy()
        {
            // Only the current transition clears the field.
            if (transition == this)
            {
                transition = null;
            }
        }
    }
}
