/*
 * Couples a game content object with a free-text description and a list of tags.
 */
using UnityEngine;

public class ContentProviderItem
{
    public ContentProviderItem(AbstractGameContent gameContent)
    {
        this.gameContent = gameContent;
    }

    public AbstractGameContent gameContent { get; private set; }
    
    public string description;
    public string[] tags;
}
