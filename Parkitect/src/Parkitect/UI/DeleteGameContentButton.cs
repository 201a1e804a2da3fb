/*
 * Deletes a piece of game content after the player confirms in a bubble. While deletion runs, the
 * icon is swapped for a working indicator and the button is disabled. Success raises OnDeleted;
 * failure shows the message in an error-colored bubble and restores the button. setGameContent
 * resets this state so that a reused button starts idle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    /**
     * Button to delete a game content. Hold it to delete the content.
     */
    public class DeleteGameContentButton : MonoBehaviour
    {
        [SerializeField] private Image defaultIcon;
        [SerializeField] private ProgressIcon progressIcon;

        // specific information for this entry
        private AbstractGameContent gameContent;

        private RectTransform rectTransform;
        private Button button;


        public delegate void OnDeletedHandler();

        public event OnDeletedHandler OnDeleted;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            button = GetComponent<Button>();
        }

        public void setGameContent(AbstractGameContent gameContent)
        {
            this.gameContent = gameContent;

            // Built-in content hides the button, although the owning row may change this
            // visibility afterwards.
            gameObject.SetActive(gameContent.contentSource != AbstractGameContent.ContentSource.BUILT_IN);

            defaultIcon.gameObject.SetActive(true);
            button.interactable = true;
            progressIcon.setState(ProgressIcon.State.NONE);
        }

        public void onDelete()
        {
            ConfirmationBubble.launch(rectTransform, () =>
            {
                defaultIcon.gameObject.SetActive(false);
                button.interactable = false;
                progressIcon.setState(ProgressIcon.State.WORKING);

                // onDeleted is handed to the content as its completion callback, so the button
                // stays disabled until the content reports back.
                gameContent.delete(onDeleted);
            });
        }

        private void onDeleted(bool successful, string resultMessage)
        {
            if (successful)
            {
                // If nothing is subscribed, a successful delete leaves the button disabled with
                // the working indicator showing.
                if (OnDeleted != null)
                {
                    OnDeleted.Invoke();
                }
            }
            else
            {
                MessageBubble messageBubble = MessageBubble.launch(rectTransform, resultMessage);
                progressIcon.setState(ProgressIcon.State.NONE);
                messageBubble.setBackgroundColor(UIAssetManager.Instance.colorMessageBubbleBackgroundError);

                defaultIcon.gameObject.SetActive(true);
                button.interactable = true;
            }
        }
    }
}
