/*
 * Lists one category of game content at a time: blueprints, savegames, scenarios or mods. Each
 * load method first recycles the current rows. It then gathers the category's items, wraps each in
 * a ContentProviderItem, spawns a pooled ContentManagerItemEntry for it and parents that entry
 * under the list. The entries list records what was spawned and is what the next load clears.
 * Blueprints are shown when the window wakes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace Parkitect.UI
{
    /*
     * This class handles the menu for managing the games content e.g. Mods, Blueprints, Savegames etc.
     */

    public class ContentManagerWindow : UIWindow
    {
        [SerializeField] private RectTransform contentList;

        /// <summary>
        /// Holds every row spawned by the last load; removeAllItemEntries empties it before each
        /// new load.
        /// </summary>
        private List<ContentManagerItemEntry> entries = new List<ContentManagerItemEntry>();

        /// <summary>
        /// The entry pool is created before loadBlueprints runs, because that load spawns its rows
        /// from the pool.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // create pool
            ObjectPoolExtensions.CreatePool(UIAssetManager.Instance.contentManagerItemEntryGO);

            // initially load blueprints
            loadBlueprints();
        }

        /// <summary>
        /// A row can be destroyed in Unity's sense while still listed; Unity's overloaded null
        /// check skips it before Recycle is called.
        /// </summary>
        protected void removeAllItemEntries()
        {
            foreach (ContentManagerItemEntry entry in entries)
            {
                if (entry != null)
                {
                    entry.Recycle();
                }
            }

            entries.Clear();
        }

        public void loadBlueprints()
        {
            removeAllItemEntries();

            var availableBlueprints = BlueprintManager.Instance.getAllBlueprints();

            // LINQ OrderBy is stable, so blueprints with equal header names keep the order the
            // manager returned them in.
            var orderedBlueprints =
                availableBlueprints.OrderBy(file => file.blueprintHeader.name);
            
            foreach (BlueprintFile file in orderedBlueprints)
            {
                // filter out objects that don't know where they are from.
                if (file.contentSource == AbstractGameContent.ContentSource.UNSPECIFIED)
                {
                    continue;
                }
                
                // Spawned from the pool created in Awake, so rows recycled by an earlier load are
                // reused here.
                ContentManagerItemEntry entry =
                    UIAssetManager.Instance.contentManagerItemEntryGO.Spawn<ContentManagerItemEntry>();

                ContentProviderItem contentProviderItem = new ContentProviderItem(file);
                entry.setItem(contentProviderItem);
                // Passing false keeps no world position, letting the row take its place in the
                // list's layout.
                entry.transform.SetParent(contentList, false);
                entries.Add(entry);
            }
        }

        public void loadSavegames()
        {
            removeAllItemEntries();

            // The cache is refreshed before getFiles is read, so this listing reflects the cache's
            // current state.
            SavegameManager.Savegames.updateCache();

            var orderedSavegames =
                SavegameManager.Savegames.getFiles().OrderBy(file => file.savegameHeader.name);

            foreach (SavegameFile file in orderedSavegames)
            {
                // filter out objects that don't know where they are from.
                if (file.contentSource == AbstractGameContent.ContentSource.UNSPECIFIED)
                {
                    continue;
                }
                
                ContentManagerItemEntry entry =
                    UIAssetManager.Instance.contentManagerItemEntryGO.Spawn<ContentManagerItemEntry>();

                ContentProviderItem contentProviderItem = new ContentProviderItem(file);
                entry.setItem(contentProviderItem);
                entry.transform.SetParent(contentList, false);
                entries.Add(entry);
            }
        }
        
        public void loadScenarios()
        {
            removeAllItemEntries();

            // Scenarios use their own cache, refreshed the same way as savegames before listing.
            SavegameManager.Scenarios.updateCache();

            var orderedScenarios =
                SavegameManager.Scenarios.getFiles().OrderBy(file => file.savegameHeader.name);

            foreach (SavegameFile file in orderedScenarios)
            {
                // filter out objects that don't know where they are from.
                if (file.contentSource == AbstractGameContent.ContentSource.UNSPECIFIED)
                {
                    continue;
                }
                
                ContentManagerItemEntry entry =
                    UIAssetManager.Instance.contentManagerItemEntryGO.Spawn<ContentManagerItemEntry>();

                ContentProviderItem contentProviderItem = new ContentProviderItem(file);
                entry.setItem(contentProviderItem);
                entry.transform.SetParent(contentList, false);
                entries.Add(entry);
            }
        }

        public void loadMods()
        {
            removeAllItemEntries();

            ReadOnlyCollection<ModManager.ModEntry> modEntries = ModManager.Instance.getModEntries();
            // Unlike the other categories, mods are neither filtered by content source nor sorted,
            // and keep the manager's order.
            foreach (ModManager.ModEntry modEntry in modEntries)
            {
                ContentManagerItemEntry entry =
                    UIAssetManager.Instance.contentManagerItemEntryGO.Spawn<ContentManagerItemEntry>();

                ContentProviderItem contentProviderItem = new ContentProviderItem(modEntry);
                entry.setItem(contentProviderItem);
                entry.transform.SetParent(contentList, false);
                entries.Add(entry);
            }
        }
    }
}
