/*
 * Renders an inventory item's preview into the entry and shows the loading texture until
 * onItemRendered receives the result. Items with custom colours are rendered without caching.
 */
namespace Parkitect.UI
{
    public class PersonInventoryItemEntry : UIItemEntry
    {
        protected override void renderItemEntry(bool cache)
        {
            if (rawImage == null) return;

            //don't cache for items with external color schemes
            if (item.GetComponent<CustomColorsAbstract>() != null)
            {
                cache = false;
            }

            rawImage.texture = ScriptableSingleton<UIAssetManager>.Instance.loadingTexture;

            PreviewRenderer.Instance.render(item.gameObject, onItemRendered, cache);
        }
    }
}
