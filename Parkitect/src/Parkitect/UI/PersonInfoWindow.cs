/*
 * Base class for info windows about a person. On setup it titles the window with the person's
 * name, adds rename and favorite controls to the title bar, subscribes to name and favorite
 * changes, passes the person to every child tab and spawns a highlighter under the person. On
 * close it removes those subscriptions and recycles the highlighter. While open, a countdown in
 * real seconds makes the person think a special thought at random intervals.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class PersonInfoWindow<P> : ObjectInfoWindow<P> where P : Person
    {
        /// <summary>
        /// Pooled marker parented to the person; it is recycled whenever it is replaced or the
        /// window closes.
        /// </summary>
        GameObject highlightedObject;
        /// <summary>
        /// Seconds left until the next special thought, in unscaled time.
        /// </summary>
        float specialThoughtCountdown;

        Toggle favoriteToggle;

        protected override void onWindowClose(UIWindowFrame window)
        {
            base.onWindowClose(window);

            // While quitting, the person's events and the highlighter are left alone.
            if (GameController.Instance.isQuittingGame)
                return;

            getObject().OnIsFavoriteChanged -= onFavoriteChanged;
            getObject().OnNameChanged -= updateWindowTitle;

            if (highlightedObject != null)
            {
                highlightedObject.Recycle();
                highlightedObject = null;
            }
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            updateWindowTitle(getObject());

            var renameButton = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
            renameButton.onClick.AddListener(rename);
            windowFrame.addTitlebarButtonLeft(renameButton.gameObject);

            favoriteToggle = Instantiate(UIAssetManager.Instance.titlebarFavoriteToggleGO);
            favoriteToggle.isOn = getObject().isFavorite;
            favoriteToggle.onValueChanged.AddListener(changeFavorite);
            windowFrame.addTitlebarButtonLeft(favoriteToggle.gameObject);

            getObject().OnIsFavoriteChanged += onFavoriteChanged;
            getObject().OnNameChanged += updateWindowTitle;

            // Passing true includes inactive tabs, so tabs that are hidden now already have the
            // person when shown.
            foreach (var objectInfoTab in GetComponentsInChildren<ObjectInfoTab<Person>>(true))
            {
                objectInfoTab.setObject(getObject());
            }

            instantiateSelectedPersonHighlighter();

            resetSpecialThoughtCountdown();
        }

        void instantiateSelectedPersonHighlighter()
        {
            // Recycles any existing highlighter first, so repeated setup never leaves two.
            if (highlightedObject != null)
            {
                highlightedObject.Recycle();
                highlightedObject = null;
            }

            highlightedObject = UIAssetManager.Instance.personHighlighterGO.Spawn();
            highlightedObject.transform.parent = getObject().transform;
            // Lifted 0.01 above the person's origin and given no rotation relative to the person.
            highlightedObject.transform.localPosition = new Vector3(0, 0.01f, 0);
            highlightedObject.transform.localRotation = Quaternion.identity;

            //theming the highlighter with the 3rd colour
            var myCS = getObject().GetComponent<CustomColors>();
            // Requires at least three colors before index 2 is read; otherwise the highlighter
            // keeps its prefab color.
            if (myCS != null && myCS.getColors().Length > 2)
            {
                highlightedObject.GetComponentInChildren<SpriteRenderer>().color = myCS.getColors()[2];
            }
        }

        void updateWindowTitle(Person person)
        {
            windowFrame.setTitle(person.getNameForUI());
        }

        void rename()
        {
            // The rename window starts filled with the current forename, nickname and surname; its
            // confirmation is passed to onNameChanged.
            var personRenameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<PersonRenameWindow>(
                UIAssetManager.Instance.personRenameWindowGO);

            personRenameWindow.setName(getObject().forename, getObject().nickname, getObject().surname);
            personRenameWindow.OnConfirmed += onNameChanged;
        }

        /// <summary>
        /// Also refreshes the title, so the title can reflect favorite status as well as the name.
        /// </summary>
        void onFavoriteChanged(Person person)
        {
            favoriteToggle.isOn = person.isFavorite;
            updateWindowTitle(person);
        }

        void changeFavorite(bool enabled)
        {
            getObject().setIsFavorite(enabled);
        }

        public void onNameChanged(string firstName, string nickname, string lastName)
        {
            getObject().setName(firstName, nickname, lastName);
        }

        void resetSpecialThoughtCountdown()
        {
            // The integer overload returns 30 to 159 inclusive, so thoughts come between 30 and
            // 159 seconds apart.
            specialThoughtCountdown = UnityEngine.Random.Range(30, 160);
        }

        protected virtual void Update()
        {
            // Unscaled time keeps the interval in real seconds whatever the game speed.
            specialThoughtCountdown -= Time.unscaledDeltaTime;

            if (specialThoughtCountdown < 0)
            {
                resetSpecialThoughtCountdown();
                getObject().thinkSpecialThought();
            }
        }
    }
}
