/*
 * Wizard window that drives terrain generation. Start collects every TerrainGeneratorStep beneath
 * it, hands each one the single TerrainGenerator, and takes a game input lock that OnDestroy
 * releases. Both generate and finish make every step save into the generator, then run
 * generateCoroutine. That coroutine locks navigation and step controls while it copies the
 * generator's progress into the slider. finish skips regeneration once a terrain exists and no
 * step changed. Instead it shows a confirmation bubble whose accept action re-enables the editor
 * menus and closes the window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {

public class LandGeneratorWindow : UIWindow
{
    [SerializeField]
    private Slider progressSlider;

    [SerializeField]
    private Button previousButton;

    [SerializeField]
    private Button nextButton;

    [SerializeField]
    private Button[] optionButtons;
	
    /// <summary>
    /// Null whenever no bubble is shown. hideBubble and the bubble's OnClosed handler both reset
    /// it.
    /// </summary>
    private ConfirmationBubble confirmationBubble;

    private readonly TerrainGenerator terrainGenerator = new TerrainGenerator();

    /// <summary>
    /// Becomes true after the first generation completes. Until then finish always generates, even
    /// if nothing changed.
    /// </summary>
    private bool generated = false;

    private TerrainGeneratorStep[] steps;


    protected override void Start()
    {
        base.Start();

        // Passing true also finds steps on inactive pages, so every page loads its values before
        // it is shown.
        steps = GetComponentsInChildren<TerrainGeneratorStep>(true);

        foreach (TerrainGeneratorStep step in steps)
        {
            step.setGenerator(this,terrainGenerator);
        }
	        
        progressSlider.value = 0;

        // Balanced by popGameInputLock in OnDestroy.
        GameController.Instance.pushGameInputLock();
        GameController.Instance.cameraController.setZoomPercentage(1f, true);
    }

    public void setOptionsEnabled(bool enable)
    {
        foreach (Button optionButton in optionButtons)
        {
            optionButton.gameObject.SetActive(enable);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        GameController.Instance.popGameInputLock();
    }

    //will generate if any settings have changed even if not visited.
    public void finish()
    {
        bool hasChanged = false;

        foreach (TerrainGeneratorStep step in steps)
        {
            // save() is called first, so the || short-circuit never skips a later step's save.
            hasChanged = step.save() || hasChanged;
        }


        //don't regenerate if nothings changed so skip and show confirmation bubble
        if (generated && !hasChanged)
        {
           showBubble();
        }
        else
        {
            hideBubble();

            // finish passes true, so the bubble appears when generation ends.
            StartCoroutine(generateCoroutine(true));
        }
    }

    public void generate()
    {
        foreach (TerrainGeneratorStep step in steps)
        {
            // Change flags are ignored here, and generation always runs.
            step.save();
        }

        hideBubble();

        StartCoroutine(generateCoroutine());
    }

    IEnumerator generateCoroutine(bool bubble = false)
    {
        previousButton.interactable = false;
        nextButton.interactable = false;
        foreach (TerrainGeneratorStep uiComponent in steps)
        {
            uiComponent.setInteractive(false);
        }

        progressSlider.value = 0;
        // The generator's iterator yields progress values that feed the slider, and afterResize is
        // passed in as a callback.
        var terrainGeneratorIt = terrainGenerator.generateCoroutine(null,afterResize);
        while (terrainGeneratorIt.MoveNext())
        {
            progressSlider.value = terrainGeneratorIt.Current;
            // One generator step per frame keeps the UI responsive.
            yield return null;
        }

        // Forces the slider full, whatever the last yielded value was.
        progressSlider.value = 1;

        generated = true;

        previousButton.interactable = true;
        nextButton.interactable = true;
        foreach (TerrainGeneratorStep uiComponent in steps)
        {
            uiComponent.setInteractive(true);
        }

        if (bubble)
        {
            showBubble();
        }
    }

    private void afterResize()
    {
        // Frames the new terrain by zooming out fully and centering on its middle at land height.
        GameController.Instance.cameraController.setUseHighMaxZoom(true);
        GameController.Instance.cameraController.setZoomPercentage(1f, false);
        GameController.Instance.cameraController.panTo(new Vector3(terrainGenerator.xSize/2f, terrainGenerator.landHeight, terrainGenerator.zSize/2f), false);
    }

    private void hideBubble()
    {
        if (confirmationBubble != null)
        {
            confirmationBubble.close();
            confirmationBubble = null;
        }
    }

    private void showBubble()
    {
        if (confirmationBubble == null)
        {
            // The bubble is anchored to the next button. Accepting it reverts the zoom limit that
            // afterResize enabled.
            confirmationBubble = ConfirmationBubble.launch(nextButton.transform as RectTransform,
                () =>
                {
                    ScenarioEditorController.Instance.EnableMenus();
                    windowFrame.close();
                    GameController.Instance.cameraController.setUseHighMaxZoom(false);
                    GameController.Instance.cameraController.setZoomPercentage(1f, false);
                });

            // Clearing the field on close lets a later showBubble create a new bubble.
            confirmationBubble.OnClosed += (lostFocus =>
            {
                confirmationBubble = null;
            });
        }
    }
}
}
