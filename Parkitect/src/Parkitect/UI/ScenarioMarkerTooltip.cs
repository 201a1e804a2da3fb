/*
 * Shows a tooltip for one campaign scenario marker. It displays the name, description, earned
 * tokens, a Continue button when matching savegames exist, and a slideshow of screenshots that pan
 * and cross-fade. setScenarioMarker must be called before Start and show, because all of them read
 * scenarioMarker. Each LateUpdate moves the tooltip to the marker's screen position. show picks a
 * pivot and arrow so the box stays on screen, then fades in; kill fades out and destroys the
 * object. Two image slots alternate, each panning for 8 s. A new one begins 0.5 s before the
 * previous pan ends, overlapping it with a fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ScenarioMarkerTooltip : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI scenarioNameText;

        [SerializeField]
        private TextMeshProUGUI scenarioDescriptionText;

        [SerializeField]
        private RectTransform scenarioImageContainer;

        [SerializeField]
        private Image[] scenarioImages;

        [SerializeField]
        private Transform arrowTop;

        [SerializeField]
        private Transform arrowBottom;

        [SerializeField]
        private Transform arrowRight;

        [SerializeField]
        private Button continueButton;

        [SerializeField]
        private Image[] tokens;

        /// <summary>
        /// A fade lasts 0.5 s and a pan lasts 8 s, so the slot switches every 7.5 s.
        /// </summary>
        private const float fadeDuration = 0.5f;
        private const float panDuration  = 8;
        private const float panRange     = 0.5f;

        public ScenarioMarker scenarioMarker { get; private set; }

        private RectTransform rectTransform;
        private CanvasGroup   canvasGroup;
        /// <summary>
        /// Index into scenarioMarker.screenshots of the screenshot shown most recently. Each fade
        /// moves it forward.
        /// </summary>
        private int           visibleScreenshotIndex = 0;

        /// <summary>
        /// Lets the very first screenshot appear at full alpha instead of fading in.
        /// </summary>
        private bool firstScreenshot = true;

        private Vector3[] worldCorners = new Vector3[ 4 ];

        void Awake()
        {
            rectTransform = GetComponent <RectTransform>();
            canvasGroup   = GetComponent <CanvasGroup>();
        }

        public void setScenarioMarker( ScenarioMarker scenarioMarker )
        {
            this.scenarioMarker = scenarioMarker;

            scenarioNameText.text        = scenarioMarker.scenarioFile.getName();
            scenarioDescriptionText.text = scenarioMarker.scenarioFile.getDescription();

            // The token count is 0 if the scenario is not completed, 1 if it is completed, and 2
            // if it is also fully completed.
            int tokensAwarded = 0;
            if ( scenarioMarker.isCompleted() )
            {
                tokensAwarded++;

                if ( CampaignProgress.Instance.isScenarioFullyCompleted( scenarioMarker.scenarioGUID ) )
                {
                    tokensAwarded++;
                }
            }

            if ( scenarioMarker.scenarioGUID == ScriptableSingleton < AssetManager >.Instance.tutorialGUID )
            {
                // The tutorial shows no tokens at all.
                for ( int i = tokens.Length - 1; i >= 0; i-- )
                {
                    tokens[ i ].gameObject.SetActive( false );
                }
            }
            else
            {
                // Tokens from tokensAwarded up to the end are greyed out and their Animator is
                // stopped. For example, with 3 token images and 1 awarded, indices 2 and 1 go
                // inactive and index 0 keeps its look.
                for ( int i = tokens.Length - 1; i >= tokensAwarded; i-- )
                {
                    tokens[ i ].sprite = ScriptableSingleton < UIAssetManager >.Instance.tokenInactive;
                    tokens[ i ].GetComponent <Animator>().enabled = false;
                }
            }

            continueButton.gameObject.SetActive( false );

            // Continue is shown if at least one savegame belongs to this scenario.
            foreach ( SavegameFile savegameFile in SavegameManager.Savegames.getFiles() )
            {
                if ( isScenarioSavegame( savegameFile ) )
                {
                    continueButton.gameObject.SetActive( true );

                    break;
                }
            }
        }

        void Start()
        {
            if ( scenarioMarker.screenshots.Length > 0 )
            {
                // Each image is made square and 1.5 times the container's larger side, so it
                // overfills the container and has room to pan. For example, a 200×100 container
                // gives 300×300 images.
                float maxImageSize       = Mathf.Max( scenarioImageContainer.sizeDelta.x, scenarioImageContainer.sizeDelta.y ) * 1.5f;
                Vector2 screenshotSize = new Vector2( maxImageSize, maxImageSize );

                foreach ( Image image in scenarioImages )
                {
                    image.rectTransform.sizeDelta = screenshotSize;
                    image.sprite                     = scenarioMarker.screenshots[ 0 ];
                    image.GetComponent <CanvasGroup>().alpha = 0;
                }

                StartCoroutine( imageAnim() );
            }
        }

        void LateUpdate()
        {
            updatePosition();
        }

        private void updatePosition()
        {
            rectTransform.position = Camera.main.WorldToScreenPoint( scenarioMarker.transform.position );

            rectTransform.GetWorldCorners( worldCorners );

            rectTransform.ForceUpdateRectTransforms();
        }

        private IEnumerator imageAnim()
        {
            int activeImageIndex = 0;

            // Switches between image slots 0 and 1, so scenarioImages needs at least two entries.
            // The wait is 7.5 s, so the next slot starts before the current 8 s pan has finished.
            while ( true )
            {
                StartCoroutine( imageAnim( activeImageIndex ) );

                yield return new WaitForSecondsRealtime( panDuration - fadeDuration );

                activeImageIndex = 1 - activeImageIndex;
            }
        }


        private IEnumerator imageAnim( int activeImageIndex )
        {
            // Half of the image's overhang in each axis. For the 300×300 image in a 200×100
            // container, this is ±50 in x and ±100 in y. Panning between random points in that
            // range keeps the container covered.
            float lerpRangeX = ( scenarioImages[ activeImageIndex ].rectTransform.sizeDelta.x - scenarioImageContainer.sizeDelta.x ) / 2;
            float lerpRangeY = ( scenarioImages[ activeImageIndex ].rectTransform.sizeDelta.y - scenarioImageContainer.sizeDelta.y ) / 2;

            StartCoroutine( imageFadeAnim( activeImageIndex ) );

            Vector3 lerpFrom = new Vector3( UnityEngine.Random.Range( -lerpRangeX, lerpRangeX ), UnityEngine.Random.Range( -lerpRangeY, lerpRangeY ), 0 );
            Vector3 lerpTo   = new Vector3( UnityEngine.Random.Range( -lerpRangeX, lerpRangeX ), UnityEngine.Random.Range( -lerpRangeY, lerpRangeY ), 0 );

            float t = 0;
            while ( t < 1f )
            {
                t = Mathf.Clamp01( t + Time.unscaledDeltaTime / panDuration );

                scenarioImages[ activeImageIndex ].rectTransform.localPosition = Vector3.Lerp( lerpFrom, lerpTo, t );

                yield return null;
            }
        }

        private IEnumerator imageFadeAnim( int activeImageIndex, float fadeTo = 1f )
        {
            // Adding a random 1 to Length−1 steps modulo Length always picks a different
            // screenshot. For example, with 3 screenshots and index 0, the next is 1 or 2.
            visibleScreenshotIndex = ( visibleScreenshotIndex + UnityEngine.Random.Range( 1, scenarioMarker.screenshots.Length ) ) % scenarioMarker.screenshots.Length;

            scenarioImages[ activeImageIndex ].sprite = scenarioMarker.screenshots[ visibleScreenshotIndex ];

            CanvasGroup canvasGroup = scenarioImages[ activeImageIndex ].GetComponent <CanvasGroup>();
            canvasGroup.alpha = 0;

            // Moving this slot to the last sibling draws it above the other slot while it fades
            // in.
            scenarioImages[ activeImageIndex ].rectTransform.SetAsLastSibling();

            if ( !firstScreenshot )
            {
                float t = 0;
                while ( t < 1f )
                {
                    t                  = Mathf.Clamp01( t + Time.unscaledDeltaTime / fadeDuration );
                    // With the default fadeTo of 1, alpha rises from 0 to 1 over 0.5 s of unscaled
                    // time.
                    canvasGroup.alpha = Mathf.Lerp( 1f - fadeTo, fadeTo, t );
                    yield return null;
                }
            }
            else
            {
                canvasGroup.alpha = fadeTo;
                firstScreenshot   = false;
            }
        }

        public void show()
        {
            updatePosition();

            rectTransform.ForceUpdateRectTransforms();
            LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );

            Vector3[] worldCorners = new Vector3[ 4 ];
            rectTransform.GetWorldCorners( worldCorners );

            arrowBottom.gameObject.SetActive( false );
            arrowTop.gameObject.SetActive( false );
            arrowRight.gameObject.SetActive( false );

            // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so index 1
            // is the top edge. If the box sticks out above the screen, the pivot's y is mirrored,
            // for example from 0 to 1, which flips the box to the other side of the marker.
            if ( worldCorners[ 1 ].y > Screen.height ) //first try positioning it at the top
            {
                Vector2 pivot = rectTransform.pivot;

                pivot.y             = 1f - pivot.y;
                rectTransform.pivot = pivot;

                LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );
                rectTransform.GetWorldCorners( worldCorners );

                // If the flipped box now falls below the bottom edge, it is moved to one side
                // instead: a pivot x of 1.1 places it just to the left of the marker, centred
                // vertically, with the right arrow shown.
                if ( worldCorners[ 0 ].y < 0 ) //if it still doesnt fit go sideways
                {
                    pivot.x             = 1.1f;
                    pivot.y             = 0.5f;
                    rectTransform.pivot = pivot;

                    arrowRight.gameObject.SetActive( true );
                }
                else
                {
                    arrowTop.gameObject.SetActive( true );
                }
            }
            else
            {
                // The default placement shows the bottom arrow.
                arrowBottom.gameObject.SetActive( true );
            }

            StartCoroutine( animateShow() );
        }

        private IEnumerator animateShow()
        {
            ScriptableSingleton < SoundAssetManager >.Instance.campaignMapHover.play2D();

            const float animateDuration = 0.25f;

            float t = 0;
            while ( t < 1f )
            {
                t                  = Mathf.Clamp01( t + Time.unscaledDeltaTime / animateDuration );
                canvasGroup.alpha = t;

                yield return null;
            }
        }

        public void kill()
        {
            StartCoroutine( animateKill() );
        }

        /// <summary>
        /// Fades alpha from 1 to 0 over 0.25 s, then destroys the tooltip object.
        /// </summary>
        private IEnumerator animateKill()
        {
            const float animateDuration = 0.25f;

            float t = 0;
            while ( t < 1f )
            {
                t                  = Mathf.Clamp01( t + Time.unscaledDeltaTime / animateDuration );
                canvasGroup.alpha = 1f - t;

                yield return null;
            }

            Destroy( gameObject );
        }

        public void onStart()
        {
            Loader.Instance.loadSavegame( scenarioMarker.scenarioFile.path, GameController.GameMode.NO_OVERRIDE, null, false, true );
        }

        public void onContinue()
        {
            SavegameFile lastMatchingSavegameFile = null;

            // The loop stops at the second match. One match loads at once; two or more open a load
            // window filtered to this scenario's savegames.
            bool onlyOneMatch = true;

            foreach ( SavegameFile savegameFile in SavegameManager.Savegames.getFiles() )
            {
                if ( isScenarioSavegame( savegameFile ) )
                {
                    if ( lastMatchingSavegameFile != null )
                    {
                        onlyOneMatch = false;

                        break;
                    }

                    lastMatchingSavegameFile = savegameFile;
                }
            }

            if ( onlyOneMatch )
            {
                loadSavegame( lastMatchingSavegameFile );
            }
            else
            {
                var loadGameWindow = UIWindowsController.Instance.spawnWindowFromPrefab <LoadGameWindow>( ScriptableSingleton < UIAssetManager >.Instance.loadGameWindowGO );
                loadGameWindow.windowFrame.centerToScreen();

                loadGameWindow.savegamePicker.showFileFilter = isScenarioSavegame;

                loadGameWindow.savegamePicker.setSavegameManager( SavegameManager.Savegames );
                loadGameWindow.OnLoad += loadSavegame;
            }
        }

        private bool isScenarioSavegame( SavegameFile savegameFile )
        {
            // Each ?. step guards against a missing header, scenario or guid, so those files count
            // as not matching.
            return savegameFile?.savegameHeader?.scenario?.guid != null && savegameFile.savegameHeader.scenario.guid.Equals( scenarioMarker.scenarioGUID );
        }

        private void loadSavegame( SavegameFile savegameFile )
        {
            Loader.Instance.loadSavegame( savegameFile.path, GameController.GameMode.NO_OVERRIDE, null, savegameFile.contentSource != AbstractGameContent.ContentSource.BUILT_IN );
        }
    }
}
