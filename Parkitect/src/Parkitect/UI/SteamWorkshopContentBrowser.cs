/*
 * Lists Workshop entries that carry the challenge tag, ordered by the Workshop's vote ranking.
 * Awake binds the list panel and its row prefab, and Start sends the query. Each result set
 * unloads the previews of the previous one and rebuilds the rows, and the results still shown have
 * their previews unloaded when the browser is destroyed.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class SteamWorkshopContentBrowser : UIBehaviour
    {
        public RectTransform content;

        private UIListPanel listPanel;

        private BlueprintBuilderEntry selectedBlueprintBuilderEntry;

        /// <summary>
        /// The results currently displayed, kept so their preview images can be unloaded later.
        /// </summary>
        private List<ContentProviderQueryResult> cleanedUpResults = new List<ContentProviderQueryResult>();

        protected override void Awake()
        {
            base.Awake();
            listPanel = content.GetComponent<UIListPanel>();
            listPanel.setEntryUIGO(ScriptableSingleton<UIAssetManager>.Instance.contentProviderQueryResultEntryGO);
        }

        protected override void Start()
        {
            base.Start();
            updateBlueprintsList();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            cleanUpResults();
        }

        private void updateBlueprintsList()
        {
            // The result comes back asynchronously through onQueryResult.
            SteamWorkshopUserGeneratedContentBrowser.Instance.query(onQueryResult, "June 2019 Challenge", Steamworks.EUGCQuery.k_EUGCQuery_RankedByVote);
        }

        private void cleanUpResults()
        {
            foreach ( ContentProviderQueryResult cpqr in cleanedUpResults )
            {
                cpqr.unloadPreviewImage();
            }
        }
        
        private void onQueryResult( List<ContentProviderQueryResult> queryResults )
        {
            // Previews from the previous result set are unloaded before the rows are rebuilt.
            cleanUpResults();
            
            listPanel.clear();

            foreach ( ContentProviderQueryResult queryResult in queryResults )
            {
                listPanel.addEntry( queryResult );
            }
            
            // Stores the new results so the next refresh or OnDestroy unloads their previews.
            this.cleanedUpResults = queryResults;
        }
    }
}
