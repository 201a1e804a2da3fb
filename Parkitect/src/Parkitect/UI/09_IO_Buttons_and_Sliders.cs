/*
 * Menu toggle buttons, tab strips and tooltips for a Unity UI. UIMenuButton slides its toggle up
 * and down through one tracked coroutine and hands selection changes to subclasses; those open a
 * tool or window and switch the toggle back off when it closes. UITabbedButtons cycles tab buttons
 * by click or key, and UITabGroup shows the content panel whose child index matches the button.
 * Tooltip sources call the UITooltipController singleton, which delays, fades in, stays open for a
 * time based on text length, then fades out. The isShowing and isHiding flags stop a running
 * animation from being restarted. The singletons are assigned in Awake, so callers must not reach
 * Instance before that has run.
 */
namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Resting y is -15, hovered -12, selected -6 and hidden -50. Subclasses supply onSelected and
    /// onDeselected, which onChanged calls after the slide has started.
    /// </summary>
    public abstract class UIMenuButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Looked up only once, in Awake. An empty value means no hotkey, and a change after Awake
        /// has no effect.
        /// </summary>
        [KeyMapping]
        public string hotkeyIdentifier;

        private RectTransform rectTransform;
        private Toggle toggle;
        /// <summary>
        /// Set by hide and hideInstantly and cleared by show. While it is set, onChanged and the
        /// hover handlers do nothing, so toggle changes neither animate nor reach the subclass.
        /// </summary>
        private bool hidden = false;
        /// <summary>
        /// Stays null when hotkeyIdentifier is empty or unknown, and is still passed as is to
        /// HotkeyManager in OnEnable and OnDisable.
        /// </summary>
        private Hotkey hotkey;

        /// <summary>
        /// The one position animation that is running. Every starter stops the previous one first,
        /// so two animations never write anchoredPosition at once.
        /// </summary>
        private Coroutine moveToCoroutine;

        private void Awake()
        {
            this.toggle = this.GetComponent<Toggle>();
            this.rectTransform = this.GetComponent<RectTransform>();

            if (!string.IsNullOrEmpty(this.hotkeyIdentifier))
            {
                KeyMapping keyMapping = ScriptableSingleton<InputManager>.Instance.getKeyMapping(this.hotkeyIdentifier);
                if (keyMapping != null)
                {
                    this.hotkey = new Hotkey(keyMapping);
                    // The hotkey flips isOn instead of calling onSelected directly, so the toggle
                    // stays the only holder of the selected state.
                    this.hotkey.onKeyDown = () =>
                    {
                        this.toggle.isOn = !this.toggle.isOn;
                    };
                }
                else
                {
                    Debug.LogWarning("Using non-existant hotkey for this menu button: " + this.hotkeyIdentifier);
                }
            }
        }

        private void OnEnable()
        {
            HotkeyManager.Instance.registerHotkey(this.hotkey);
        }

        private void OnDisable()
        {
            // While the game is quitting, the hotkey is left registered and HotkeyManager is not
            // touched.
            if (GameController.Instance.isQuittingGame)
                return;

            HotkeyManager.Instance.unregisterHotkey(this.hotkey);
        }

        public void onChanged()
        {
            // toggle is null until Awake has run. A hidden button ignores changes entirely.
            if (this.toggle == null || this.hidden)
                return;

            if (this.toggle.isOn)
            {
                if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
                this.moveToCoroutine = StartCoroutine(this.animateMoveTo(-6, 0.0f));

                this.onSelected();
            }
            else
            {
                if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
                this.moveToCoroutine = StartCoroutine(this.animateMoveTo(-15, 0.0f));

                this.onDeselected();
            }
        }

        /// <summary>
        /// Reads the toggle directly, so it needs Awake to have run.
        /// </summary>
        protected bool isSelected()
        {
            return this.toggle.isOn;
        }

        protected abstract void onSelected();
        protected abstract void onDeselected();

        /// <summary>
        /// Rises only for an interactable, unselected, visible button, and only after 0.05 s of
        /// real time. If the pointer leaves sooner, OnPointerExit stops the coroutine during its
        /// wait, so nothing moves.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (this.toggle.IsInteractable() && !this.toggle.isOn && !this.hidden)
            {
                if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
                this.moveToCoroutine = StartCoroutine(this.animateMoveTo(-12, 0.05f, true));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.toggle.IsInteractable() && !this.toggle.isOn && !this.hidden)
            {
                if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
                this.moveToCoroutine = StartCoroutine(this.animateMoveTo(-15, 0.0f));
            }
        }

        /// <summary>
        /// Jumps to -50 with no animation and leaves the object active, unlike hide, which animates
        /// and then deactivates.
        /// </summary>
        public void hideInstantly()
        {
            this.hidden = true;

            Vector3 localPosition = this.rectTransform.anchoredPosition;
            localPosition.y = -50.0f;
            this.rectTransform.anchoredPosition = localPosition;
        }

        public void hide()
        {
            this.hidden = true;

            if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
            this.moveToCoroutine = StartCoroutine(this.animateHide());
        }

        /// <summary>
        /// The object is reactivated before StartCoroutine, because Unity cannot start a coroutine
        /// on an inactive GameObject.
        /// </summary>
        public void show()
        {
            this.hidden = false;

            if (this.moveToCoroutine != null) StopCoroutine(this.moveToCoroutine);
            this.gameObject.SetActive(true);
            this.moveToCoroutine = StartCoroutine(this.animateMoveTo(-15, 0.0f));
        }

        /// <summary>
        /// Writes only on a real change, so no redundant value-change event fires. Subclasses use
        /// it to switch the toggle off when their tool or window closes.
        /// </summary>
        public void setSelected(bool selected)
        {
            if (this.toggle.isOn != selected)
            {
                this.toggle.isOn = selected;
            }
        }

        /// <summary>
        /// Each frame closes unscaledDeltaTime*10 of the remaining gap, so the motion eases out. At
        /// 60 fps that is 1/6 per frame: from -15 toward -6 the gap goes 9, 7.5, 6.25 and so on.
        /// Once the gap is within 0.01 the value snaps to the target. Unscaled time keeps it moving
        /// when the time scale is changed.
        /// </summary>
        System.Collections.IEnumerator animateMoveTo(float targetPosition, float waitTime, bool hovered = false)
        {
            if (waitTime > 0) yield return new WaitForSecondsRealtime(waitTime);

            // The whole Vector2 is copied once and written back every frame, so x stays at its
            // starting value for the whole run.
            var position = this.rectTransform.anchoredPosition;

            while (Mathf.Abs(position.y - targetPosition) > 0.01f)
            {
                position.y = Mathf.Lerp(position.y, targetPosition, Time.unscaledDeltaTime * 10);
                this.rectTransform.anchoredPosition = position;
                yield return null;
            }

            position.y = targetPosition;
            this.rectTransform.anchoredPosition = position;
        }

        /// <summary>
        /// Waits for the nested slide to reach -50 before deactivating, so the button is never
        /// switched off mid-motion.
        /// </summary>
        System.Collections.IEnumerator animateHide()
        {
            yield return StartCoroutine(this.animateMoveTo(-50, 0.0f));
            gameObject.SetActive(false);
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;

    using TMPro;

    /// <summary>
    /// Last Awake wins: a duplicate logs an error but still replaces Instance.
    /// </summary>
    public class UIMenuController : MonoBehaviour
    {
        public static UIMenuController Instance { get; private set; }
        public RectTransform rectTransform { get; private set; }

        /// <summary>
        /// Must be assigned in the inspector; Awake writes to it unconditionally.
        /// </summary>
        [SerializeField]
        TextMeshProUGUI versionText = null;

        public HoldGoalsMessage holdGoalsMessage = null;

        public BankruptcyWarning bankruptcyWarning = null;

        public RectTransform clockBarBG = null;

        private void Awake()
        {
            if (UIMenuController.Instance != null)
            {
                Debug.LogError("There already is an existing UIMenuController instance!");
            }
            UIMenuController.Instance = this;
            this.rectTransform = this.GetComponent<RectTransform>();
            this.versionText.text = "Version 1.4";
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Selecting spawns a clone of toolGO and deselecting destroys it. If the tool closes itself,
    /// onToolClosed turns the toggle off.
    /// </summary>
    public class UIMenuToolButton : UIMenuButton
    {
        public MenuTool toolGO;

        protected MenuTool toolInstance;

        protected override void onSelected()
        {
            instantiateTool();
        }

        protected void instantiateTool()
        {
            // This guard keeps a repeated onSelected from spawning a second tool while one exists.
            if (this.toolInstance == null)
            {
                this.toolInstance = Instantiate<MenuTool>(this.toolGO);
                this.toolInstance.button = this;
                this.toolInstance.OnToolClosed += onToolClosed;
            }
        }

        /// <summary>
        /// The handler is removed and the field cleared before setSelected(false). If that toggle
        /// change leads on to onDeselected, the null field keeps it from destroying the tool a
        /// second time.
        /// </summary>
        void onToolClosed()
        {
            this.toolInstance.OnToolClosed -= onToolClosed;
            this.toolInstance = null;
            this.setSelected(false);
        }

        /// <summary>
        /// Unsubscribes before Destroy, so a close event raised during teardown would not reach
        /// onToolClosed.
        /// </summary>
        protected override void onDeselected()
        {
            if (this.toolInstance != null)
            {
                this.toolInstance.OnToolClosed -= onToolClosed;
                Object.Destroy(this.toolInstance.gameObject);
                this.toolInstance = null;
            }
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class UIMenuWindowButton : UIMenuButton
    {
        public UIWindow windowContentGO;

        private UIWindowFrame windowInstance;

        /// <summary>
        /// With no prefab assigned, selecting does nothing and the toggle simply stays on.
        /// </summary>
        protected override void onSelected()
        {
            if (this.windowContentGO != null)
            {
                this.windowInstance = UIWindowsController.Instance.spawnWindowFromPrefab(this.windowContentGO).windowFrame;
                this.windowInstance.OnClose += this.onWindowClose;
            }
        }

        protected override void onDeselected()
        {
            if (this.windowInstance != null)
            {
                this.windowInstance.close();
                this.windowInstance = null;
            }
        }

        /// <summary>
        /// A window closed from its own frame switches the toggle off, keeping button and window in
        /// step.
        /// </summary>
        private void onWindowClose(UIWindowFrame window)
        {
            this.setSelected(false);
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;

    using TMPro;

    /// <summary>
    /// Same last-wins singleton as UIMenuController, but Instance here is a plain writable field.
    /// </summary>
    public class UIScaledOverlayController : MonoBehaviour
    {
        public static UIScaledOverlayController Instance;
        public RectTransform rectTransform { get; private set; }

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UIScaledOverlayController instance!");
            }
            Instance = this;

            this.rectTransform = this.GetComponent<RectTransform>();
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;

    public class UISimpleWindowOpenButton : MonoBehaviour
    {
        public UIWindow windowContentGO;
        private UIWindowFrame windowInstance;

        /// <summary>
        /// Works as a toggle: the first click opens a window from windowContentGO and the next
        /// click closes that window and forgets it.
        /// </summary>
        public void onClicked()
        {
            if (this.windowInstance != null)
            {
                this.windowInstance.close();
                this.windowInstance = null;
            }
            else if (this.windowContentGO != null)
            {
                this.windowInstance = UIWindowsController.Instance.spawnWindowFromPrefab(this.windowContentGO).windowFrame;
            }
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    /// <summary>
    /// A Toggle that opens a SizeChangerWindow for the range minSize to maxSize. Values coming back
    /// from the window go through setCustomSize, which updates the label, the window and
    /// OnSizeChanged listeners.
    /// </summary>
    public class UISizeChangerButton : MonoBehaviour
    {
        public delegate void OnSizeChangedHandler(float newSize);
        public event OnSizeChangedHandler OnSizeChanged;

        [SerializeField]
        TextMeshProUGUI currentSizeText = null;

        public float size;
        public float minSize;
        public float maxSize;

        SizeChangerWindow sizeChangerWindow;

        void Awake()
        {
            // The listener runs on both on and off. It always closes any open SizeChangerWindow
            // first, so at most one is open, and opens a new one only when selected.
            GetComponent<Toggle>().onValueChanged.AddListener((selected) =>
            {
                UIItemEntrySettingsWindowSingleton<SizeChangerWindow>.closeOpenInstance();

                if (selected)
                {
                    this.sizeChangerWindow = SizeChangerWindow.launch(this.minSize, this.maxSize, this.size);
                    this.sizeChangerWindow.onClose += onSizeChangerClosed;

                    Vector3 position = this.transform.position;
                    position.x += this.GetComponent<RectTransform>().sizeDelta.x / 2;
                    this.sizeChangerWindow.transform.position = this.transform.position;

                    // Edits made in the window come back into setCustomSize.
                    this.sizeChangerWindow.onSizeChanged += setCustomSize;
                }
            });
        }

        /// <summary>
        /// Drops every subscriber at once, for example before the button is reused for another
        /// value.
        /// </summary>
        public void resetOnSizeChanged()
        {
            this.OnSizeChanged = null;
        }

        /// <summary>
        /// Sets the range first and then the value; the value is not clamped to the new range.
        /// </summary>
        public void setCustomSize(float size, float minSize, float maxSize)
        {
            this.minSize = minSize;
            this.maxSize = maxSize;

            setCustomSize(size);
        }

        public void setCustomSize(float size)
        {
            // An unchanged value returns early, so there is no label update, window push or event.
            // If the window reports a pushed value back, this check ends the loop.
            if (this.size == size) return;

            this.size = size;
            this.currentSizeText.text = TextUtility.formatNumber(size, 2);

            if (this.sizeChangerWindow != null)
            {
                this.sizeChangerWindow.setCurrentValue(size);
            }

            if (this.OnSizeChanged != null)
            {
                this.OnSizeChanged(size);
            }
        }

        /// <summary>
        /// The object is briefly activated and then restored, because a Toggle on an inactive
        /// object is not registered with its ToggleGroup and would be missed by SetAllTogglesOff.
        /// The toggle must belong to a group.
        /// </summary>
        void onSizeChangerClosed()
        {
            this.sizeChangerWindow = null;

            bool activeSelf = gameObject.activeSelf;
            gameObject.SetActive(true);

            GetComponent<Toggle>().group.SetAllTogglesOff();

            gameObject.SetActive(activeSelf);
        }
    }
}

namespace Parkitect.UI
{
    using System;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Tab buttons are every Button under the child named "Tabs", inactive ones included. A click
    /// opens that index, and the PreviousTab and NextTab keys step over unavailable tabs with
    /// wraparound. openTab dims the other buttons through alpha.
    /// </summary>
    public class UITabbedButtons : MonoBehaviour
    {
        /// <summary>
        /// Starts at 0 before any openTab, so a first openTab(0) plays no tab sound.
        /// </summary>
        private int currentOpenTab = 0;

        /// <summary>
        /// Invoked at the end of every openTab, even when the same tab is opened again.
        /// </summary>
        [SerializeField] protected OnTabChanged onTabChanged;

        protected Button[] tabButtons;

        public float inactiveAlpha = 0.35f;
        public float activeAlpha = 1f;

        protected virtual void Awake()
        {
            this.tabButtons = this.transform.FindRecursive("Tabs").GetComponentsInChildren<Button>(true);

            for (int i = 0; i < this.tabButtons.Length; i++)
            {
                // The loop variable is copied so that each listener captures its own index;
                // capturing i directly would give every listener the final value.
                int tabIndex = i;
                this.tabButtons[i].onClick.AddListener(() => this.openTab(tabIndex));
            }
        }

        /// <summary>
        /// A button that is not in tabButtons gives IndexOf -1 and is ignored.
        /// </summary>
        public void hideTab(Button tabButton)
        {
            int index = Array.IndexOf(this.tabButtons, tabButton);
            if(index >= 0)
            {
                this.setTabButtonHidden(tabButton, index);
            }
        }

        /// <summary>
        /// If the open tab is being hidden, the previous available tab is opened first. previousTab
        /// starts at offset 1, so it never picks the tab being hidden even though its button is
        /// still active at that point.
        /// </summary>
        protected virtual void setTabButtonHidden(Button tabButton, int tabButtonIndex)
        {
            if (this.currentOpenTab == tabButtonIndex)
            {
                this.previousTab();
            }

            tabButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Key-up gives one step per key release.
        /// </summary>
        public void Update()
        {
            if (InputManager.getKeyUp("PreviousTab"))
            {
                previousTab();
            }

            if (InputManager.getKeyUp("NextTab"))
            {
                nextTab();
            }
        }

        /// <summary>
        /// Adding Length keeps the left operand non-negative, because C# % keeps the sign of the
        /// dividend. With 4 tabs and current 0, the tabs tried are 3, 2, 1. With one or no tabs the
        /// loop never runs, and if none is available nothing changes.
        /// </summary>
        void previousTab()
        {
            for (int i = 1; i < this.tabButtons.Length; i++)
            {
                int index = (this.currentOpenTab - i + this.tabButtons.Length) % this.tabButtons.Length;
                if (isTabAvailable(index))
                {
                    this.openTab(index);
                    break;
                }
            }
        }

        /// <summary>
        /// With 4 tabs and current 3, the tabs tried are 0, 1, 2. The current tab itself is never
        /// reselected.
        /// </summary>
        void nextTab()
        {
            for (int i = 1; i < this.tabButtons.Length; i++)
            {
                int index = (this.currentOpenTab + i) % this.tabButtons.Length;
                if (isTabAvailable(index))
                {
                    this.openTab(index);
                    break;
                }
            }
        }

        /// <summary>
        /// activeSelf ignores parents, so a button under an inactive parent still counts as
        /// available if it and its Button component are on.
        /// </summary>
        protected bool isTabAvailable(int index)
        {
            return this.tabButtons[index].gameObject.activeSelf && this.tabButtons[index].enabled;
        }

        /// <summary>
        /// Range and availability are not checked: an out-of-range index selects no button but is
        /// still stored in currentOpenTab.
        /// </summary>
        public virtual void openTab(int index)
        {
            for (int i = 0; i < this.tabButtons.Length; i++)
            {
                bool isSelected = (i == index);

                // ColorBlock is a struct, so it is copied, changed and assigned back; setting
                // normalColor through the property directly would not compile.
                ColorBlock colors = this.tabButtons[i].colors;

                Color normalColor = colors.normalColor;
                normalColor.a = isSelected ? this.activeAlpha : this.inactiveAlpha;
                colors.normalColor = normalColor;

                this.tabButtons[i].colors = colors;
                if(isSelected)
                {
                    this.tabButtons[i].Select();
                    // The compare runs before currentOpenTab is updated, so the sound plays only
                    // on a real switch.
                    if (this.currentOpenTab != index)
                    {
                        ScriptableSingleton<SoundAssetManager>.Instance.uiTab.play2D();
                    }
                }
            }

            this.currentOpenTab = index;

            this.onTabChanged.Invoke();
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Button i is paired with child i of the "Content" holder. openTab shows only the matching
    /// panel, a tooltip is made from each panel's UITabSettings title, and the first available tab
    /// is opened in Awake.
    /// </summary>
    public class UITabGroup : UITabbedButtons
    {
        private Transform[] tabPanels;
        private Transform contentHolder;

        protected override void Awake()
        {
            base.Awake();

            // Sized to the button count. If there are fewer panels, the trailing entries stay null
            // after the error is logged.
            this.tabPanels = new Transform[this.tabButtons.Length];

            this.contentHolder = this.transform.FindRecursive("Content");
            for (int i = 0; i < tabButtons.Length; i++)
            {
                if (i >= this.contentHolder.childCount)
                {
                    Debug.LogError("There are more tab buttons than content panels!");
                    break;
                }

                Transform panel = this.contentHolder.GetChild(i);
                this.tabPanels[i] = panel;

                UITabSettings tabSettings = panel.GetComponent<UITabSettings>();
                // A tooltip is added only where the panel has UITabSettings and the button has no
                // UITooltip, so hand-made tooltips are kept. The text is translated once, here.
                if (tabSettings != null && this.tabButtons[i].GetComponent<UITooltip>() == null)
                {
                    UITooltip tooltip = this.tabButtons[i].gameObject.AddComponent<UITooltip>();
                    tooltip.text = I18N.GetString(tabSettings.title);
                }
            }

            // Opens the first available tab. Because currentOpenTab starts at 0, opening tab 0 is
            // silent, while opening a later tab plays the tab sound. If no tab is available, the
            // panels keep their scene state.
            for (int i = 0; i < this.tabButtons.Length; i++)
            {
                if (isTabAvailable(i))
                {
                    this.openTab(i);
                    break;
                }
            }

        }

        /// <summary>
        /// The base call may already have moved to the previous tab before this panel is switched
        /// off.
        /// </summary>
        protected override void setTabButtonHidden(Button tabButton, int tabButtonIndex)
        {
            base.setTabButtonHidden(tabButton, tabButtonIndex);

            this.tabPanels[tabButtonIndex].gameObject.SetActive(false);
        }

        /// <summary>
        /// Matches by reference. A panel that is not in tabPanels opens nothing.
        /// </summary>
        public void openTab(Transform openedTabPanel)
        {
            int index = 0;
            foreach (Transform tabPanel in this.tabPanels)
            {
                if (tabPanel == openedTabPanel)
                {
                    this.openTab(index);
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Panels are switched before the window frame recalculates its minimum size, so the size
        /// reflects the panel just shown. The base call then updates the buttons and fires
        /// onTabChanged.
        /// </summary>
        public override void openTab(int index)
        {
            int i = 0;
            foreach (Transform panel in this.tabPanels)
            {
                bool isSelected = (i == index);
                panel.gameObject.SetActive(isSelected);
                i++;
            }

            var uiWindow = GetComponentInParent<UIWindowFrame>();
            if(uiWindow != null)
            {
                uiWindow.updateMinimumWindowSize();
            }

            base.openTab(index);
        }
    }
}

namespace Parkitect.UI
{
    using System.Collections.Generic;

    using UnityEngine;

    /// <summary>
    /// Each panel carries a title key. Whenever the panel is enabled, for instance by UITabGroup
    /// showing it, it sets the enclosing window's subtitle to the translated title.
    /// </summary>
    public class UITabSettings : MonoBehaviour, IExtractString
    {
        public enum TabTag
        {
            NONE,
            CAMPAIGNS,
            MARKET_RESEARCH,
            GOALS,
            RESEARCH,
            TRANSPORT_SYSTEM_BUILDER,
            GUESTS_OVERVIEW_STATS,
            GUESTS_OVERVIEW_THOUGHTS
        }

        public string title;
        public TabTag tabTag;

        /// <summary>
        /// On the first enable both OnEnable and Start run, so the subtitle is set twice;
        /// afterwards only OnEnable runs.
        /// </summary>
        void Start()
        {
            this.setWindowTitle();
        }

        void OnEnable()
        {
            this.setWindowTitle();
        }

        void setWindowTitle()
        {
            var windowFrame = GetComponentInParent<UIWindowFrame>();
            if (windowFrame != null)
            {
                windowFrame.setSubtitle(I18N.GetString(this.title));
            }
        }

        /// <summary>
        /// Yields the untranslated key, not the display text.
        /// </summary>
        public IEnumerable<object> extractString()
        {
            yield return this.title;
        }
    }
}

namespace Parkitect.UI
{
    using System.Collections.Generic;

    using UnityEngine;
    using UnityEngine.EventSystems;

    public class UITooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IExtractString
    {
        /// <summary>
        /// Any value other than None overrides text and context in getDisplayText.
        /// </summary>
        public GlobalStrings.GlobalText globalText;

        [Multiline][OnlyVisibleIf("globalText", GlobalStrings.GlobalText.None)] public string text;
        [OnlyVisibleIf("globalText", GlobalStrings.GlobalText.None)] public string context;

        /// <summary>
        /// Lets OnDisable hide the tooltip only when this component was the one being hovered.
        /// </summary>
        private bool hovered;

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.hovered = true;

            UITooltipController.Instance.showTooltip(this);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.hovered = false;

            UITooltipController.Instance.hideTooltip();
        }

        public void OnDisable()
        {
            if (this.hovered)
            {
                UITooltipController.Instance.hideTooltip();
            }
        }

        /// <summary>
        /// With a context it yields a two-element array of context and text, otherwise just text;
        /// globalText is never yielded.
        /// </summary>
        public IEnumerable<object> extractString()
        {
            if (!string.IsNullOrEmpty(this.context))
            {
                yield return new[] { this.context, this.text };
            }
            else
            {
                yield return this.text;
            }
        }

        /// <summary>
        /// Priority is globalText, then the context-qualified translation, then the plain
        /// translation of text.
        /// </summary>
        public string getDisplayText()
        {
            if (this.globalText != GlobalStrings.GlobalText.None)
                return GlobalStrings.getGlobalText(this.globalText);

            if (!string.IsNullOrEmpty(this.context))
                return I18N.GetParticularString(this.context, this.text);

            return I18N.GetString(this.text);
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    /// <summary>
    /// On enter it invokes the UnityEvent, whose listeners decide what to show; exit always asks
    /// the controller to hide.
    /// </summary>
    public class UITooltipComplex : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public UnityEvent triggerTooltipEvent = null;

        private bool hovered;

        public void OnPointerEnter(PointerEventData eventData)
        {
            // hovered is set only when an event exists, so OnDisable hides only what this
            // component triggered.
            if (this.triggerTooltipEvent != null)
            {
                this.hovered = true;
                this.triggerTooltipEvent.Invoke();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.hovered = false;
            UITooltipController.Instance.hideTooltip();
        }

        public void OnDisable()
        {
            if (this.hovered)
            {
                UITooltipController.Instance.hideTooltip();
            }
        }
    }
}

namespace Parkitect.UI
{
    using System.Collections;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;

    public class TooltipStyle
    {
        public Color textColor;
        public Color backgroundColor;
    }

    public class UITooltipController : MonoBehaviour
    {
        [SerializeField]
        private Image background = null;

        public delegate Transform InstantiateTooltipContent();

        /// <summary>
        /// Shared static styles. styleDefault takes the prefab's text and background colours in
        /// Awake and holds default colours until then. Each controller Awake overwrites both
        /// styles.
        /// </summary>
        public static readonly TooltipStyle styleDefault = new TooltipStyle();
        public static readonly TooltipStyle styleError = new TooltipStyle();

        /// <summary>
        /// Seconds of real time: the delay before first appearing, the base time kept open, and the
        /// pause before fading out.
        /// </summary>
        private const float delayAppear = 0.5f;
        private const float delayKeepOpen = 4;
        private const float delayDisappear = 0.15f;

        public static UITooltipController Instance;

        TextMeshProUGUI tooltipText;
        CanvasGroup canvasGroup;
        RectTransform rectTransform;
        RectTransform content;

        /// <summary>
        /// isActive runs from the end of the appear delay until fade-out completes. isShowing
        /// covers animateShow until the fade-in ends, and isHiding covers animateHide. A show
        /// request is ignored while isShowing, and a hide request while isHiding.
        /// </summary>
        bool isActive;
        bool isHiding;
        bool isShowing;

        Transform contentInstance;

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("There already is an existing UITooltipController instance!");
            }

            Instance = this;

            this.tooltipText = GetComponentInChildren<TextMeshProUGUI>();
            this.canvasGroup = this.GetComponent<CanvasGroup>();
            this.rectTransform = this.GetComponent<RectTransform>();
            // The first child is the measured box used for screen clamping and also the parent for
            // custom content.
            this.content = this.transform.GetChild(0).GetComponent<RectTransform>();

            // Starts hidden and transparent; the show methods activate it.
            this.gameObject.SetActive(false);
            this.canvasGroup.alpha = 0;

            styleDefault.textColor = this.tooltipText.color;
            styleDefault.backgroundColor = this.background.color;

            styleError.textColor = Color.white;
            styleError.backgroundColor = new Color(0.87f, 0.33f, 0.23f, 0.94f);
        }

        void Update()
        {
            if (!this.isActive)
                return;

            // position is the move needed to put the pivot 15 px right and 15 px below the mouse,
            // not an absolute position.
            Vector2 position = Input.mousePosition + new Vector3(15, -15, 0) - this.rectTransform.position;

            // Adjust Position to not be off screen
            Vector3[] contentCorners = new Vector3[4];
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so [1] gives
            // the left and top edges and [3] the right and bottom edges. Comparing them with
            // Screen.width and Screen.height treats them as pixels.
            this.content.GetWorldCorners(contentCorners);

            // Example: left edge at 100 and a move of -150 would land at -50, so the move becomes
            // -100 and the edge sits at 0. The right and top checks run last and win if the box is
            // larger than the screen.
            if (contentCorners[1].x + position.x < 0) position.x = 0 - contentCorners[1].x;
            if (contentCorners[3].y + position.y < 0) position.y = 0 - contentCorners[3].y;			
            if (contentCorners[3].x + position.x > Screen.width) position.x = Screen.width - contentCorners[3].x;
            if (contentCorners[1].y + position.y > Screen.height) position.y = Screen.height - contentCorners[1].y;

            this.rectTransform.position += new Vector3(position.x, position.y);

            this.rectTransform.ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Gathers every UITooltip on the same object, including rootTooltip, and skips disabled or
        /// empty ones. Entries are separated by a blank line and followed by a newline, giving
        /// "A\n\nB\n". If all are skipped, the empty string makes showTooltip return without
        /// showing anything.
        /// </summary>
        public void showTooltip(UITooltip rootTooltip)
        {
            System.Text.StringBuilder tooltipBuilder = new System.Text.StringBuilder();

            UITooltip[] tooltips = rootTooltip.GetComponents<UITooltip>();
            foreach (UITooltip uiTooltip in tooltips)
            {
                string tip = uiTooltip.getDisplayText();
                if (!uiTooltip.enabled || string.IsNullOrEmpty(tip))
                    continue;

                if (tooltipBuilder.Length > 0)
                    tooltipBuilder.AppendLine();

                tooltipBuilder.AppendLine(tip);
            }

            showTooltip(tooltipBuilder.ToString(), false);
        }

        /// <summary>
        /// The text is replaced at once, so an already visible tooltip shows new text immediately.
        /// The animation restarts only when not fading in. During fade-out or the keep-open wait
        /// isActive is still true, so the restart skips the appear delay and the keep-open timer
        /// starts over.
        /// </summary>
        public void showTooltip(string text, bool instantly = false, float keepOpenTime = delayKeepOpen)
        {
            if (string.IsNullOrEmpty(text))
                return;

            this.setContentType(true);
            this.tooltipText.text = TextUtility.replaceKeyTokens(text);
            this.setStyle(styleDefault);

            if (!this.isShowing)
            {
                this.isHiding = false;
                this.StopAllCoroutines();
                gameObject.SetActive(true);
                StartCoroutine(animateShow(instantly, keepOpenTime));
            }
        }

        /// <summary>
        /// While a fade-in is running, the instantiator is ignored and only the style is reset.
        /// Otherwise the content is built after the appear delay, in animateShow.
        /// </summary>
        public void showTooltip(InstantiateTooltipContent contentInstantiator, bool instantly = false, float keepOpenTime = delayKeepOpen)
        {
            if (contentInstantiator == null)
                return;

            this.setStyle(styleDefault);

            if (!this.isShowing)
            {
                this.isHiding = false;
                this.StopAllCoroutines();
                gameObject.SetActive(true);
                StartCoroutine(animateShow(instantly, keepOpenTime, contentInstantiator));
            }
        }

        /// <summary>
        /// Does nothing when already inactive or fading out; otherwise it cancels any show in
        /// progress.
        /// </summary>
        public void hideTooltip()
        {
            if (this.gameObject.activeSelf == false)
                return;

            if (!this.isHiding)
            {
                this.isShowing = false;
                this.StopAllCoroutines();
                StartCoroutine(animateHide());
            }
        }

        public void setStyle(TooltipStyle style)
        {
            this.tooltipText.color = style.textColor;
            this.background.color = style.backgroundColor;
        }

        /// <summary>
        /// The appear delay applies only when nothing is visible and instantly is false.
        /// </summary>
        IEnumerator animateShow(bool instantly, float keepOpenTime = delayKeepOpen, InstantiateTooltipContent contentInstantiator = null)
        {
            this.isShowing = true;

            if (!this.isActive && !instantly)
                yield return new WaitForSecondsRealtime(delayAppear);

            if (contentInstantiator != null)
            {
                this.setContentType(false);
                this.contentInstance = contentInstantiator();
                this.contentInstance.SetParent(this.content, false);
                // Custom content stays open twice as long.
                keepOpenTime *= 2f;
            }
            else
            {
                // heuristic: 35 chars per second
                keepOpenTime += this.tooltipText.text.Length / 35;
            }

            this.isActive = true;

            // The one-frame wait lets Update place the tooltip at the mouse before the fade
            // starts.
            yield return null;

            float t = 0;
            // t grows by three times the unscaled delta, so the fade takes about a third of a
            // second. Lerping with a growing t speeds up near the end, and alpha is snapped to 1
            // afterwards. The tooltip then hides itself after keepOpenTime.
            while (t < 1)
            {
                t += Time.unscaledDeltaTime * 3;
                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 1, t);
                yield return null;
            }

            this.canvasGroup.alpha = 1;
            this.isShowing = false;

            yield return new WaitForSecondsRealtime(keepOpenTime);
            this.hideTooltip();
        }

        /// <summary>
        /// Pauses delayDisappear, then fades at five times the unscaled delta (about 0.2 s). It
        /// deactivates and releases custom content only at the end, so a show that interrupts it
        /// keeps the object alive.
        /// </summary>
        IEnumerator animateHide()
        {
            this.isHiding = true;
            yield return new WaitForSecondsRealtime(delayDisappear);

            float t = 0;
            while (t < 1)
            {
                t += Time.unscaledDeltaTime * 5;
                this.canvasGroup.alpha = Mathf.Lerp(this.canvasGroup.alpha, 0, t);
                yield return null;
            }

            this.canvasGroup.alpha = 0;
            this.isActive = false;
            gameObject.SetActive(this.isActive);

            if (this.contentInstance != null)
            {
                this.contentInstance.gameObject.Recycle();
                this.contentInstance = null;
            }

            this.isHiding = false;
        }

        /// <summary>
        /// Any previous custom content is always discarded. The text label is shown only in text
        /// mode.
        /// </summary>
        void setContentType(bool text)
        {
            if (this.contentInstance != null)
            {
                this.contentInstance.gameObject.Recycle();
                this.contentInstance = null;
            }

            this.tooltipText.gameObject.SetActive(text);
        }
    }
}

namespace Parkitect.UI
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    using TMPro;

    /// <summary>
    /// Polls only while the pointer is over the text. Hovering a TextMeshPro link whose id starts
    /// with "tooltip:" shows the GlobalStrings.tooltips entry named by the rest of the id.
    /// </summary>
    public class UITooltipLinkedText : UIBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        TMP_Text text;
        Camera eventCamera;

        string hoveredTooltipID;
        bool hovered;

        protected override void Awake()
        {
            base.Awake();
            this.text = this.GetComponent<TMP_Text>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Kept for FindIntersectingLink. It is null on screen-space overlay canvases, which
            // that call accepts.
            this.eventCamera = eventData.enterEventCamera;
            this.hovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.hoveredTooltipID != null)
            {
                UITooltipController.Instance.hideTooltip();
            }

            this.hovered = false;
            this.hoveredTooltipID = null;
        }

        void Update()
        {
            if (!this.hovered)
            {
                return;
            }

            int hoveredLink = TMP_TextUtilities.FindIntersectingLink(this.text, Input.mousePosition, this.eventCamera);

            // FindIntersectingLink gives -1 when the mouse is over no link.
            if (hoveredLink >= 0)
            {
                TMP_LinkInfo linkInfo = this.text.textInfo.linkInfo[hoveredLink];

                string linkID = linkInfo.GetLinkID();
                // Staying on the same link shows nothing again. Links without the prefix are not
                // shown and leave hoveredTooltipID unchanged.
                if (linkID != this.hoveredTooltipID && linkID.StartsWith("tooltip:"))
                {
                    this.hoveredTooltipID = linkID;

                    // For example, "tooltip:foo" becomes the key "foo".
                    string tag = linkID.Remove(0, "tooltip:".Length);

                    UITooltipController.Instance.showTooltip(GlobalStrings.tooltips[tag]);
                }
            }
            else if (this.hoveredTooltipID != null)
            {
                // Leaving all links hides the tooltip once and clears the id, so re-entering the
                // same link shows it again.
                this.hoveredTooltipID = null;
                UITooltipController.Instance.hideTooltip();
            }
        }
    }
}
