/*
 * Shares, tracks and removes Steam Workshop items for the game's content system through the
 * IContentProvider interface. Each Steam operation is wrapped in a nested action object that the
 * provider stores in activeActions and runs at once via startAction. Asynchronous Steam results
 * arrive later through CallResult or Callback handlers, and a finished transaction removes itself
 * and reports through the handler it was given. On construction the provider starts three
 * listeners for installs, subscriptions and unsubscriptions, then registers the installed files of
 * every already subscribed item. Uploads either create a new Workshop item first or update one
 * whose id the content already carries, staging files in a temporary folder before submitting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using NiceIO;
using Parkitect.UI;
using Steamworks;
using UnityEngine;

public class SteamWorkshopContentProvider : IContentProvider
{
    /// <summary>
    /// Key under which registerPublishedFileId stores an item's PublishedFileId_t in each content's
    /// provider data; UnsubscribeItemTransaction reads it back with the same key.
    /// </summary>
    public const string contentProviderDataPublishedFileID = "SteamWorkshopContentProvider_publishedFileID";
    
    /// <summary>
    /// Base for each asynchronous Steam operation: subclasses start work in execute, and
    /// transactions call onFinished to drop themselves from the provider's activeActions list.
    /// </summary>
    private abstract class SteamWorkshopContentProviderAction
    {
        protected SteamWorkshopContentProvider steamContentProvider;
        
        public abstract void execute();
        
        public SteamWorkshopContentProviderAction(SteamWorkshopContentProvider steamContentProvider)
        {
            this.steamContentProvider = steamContentProvider;
        }
        
        /// <summary>
        /// Removes this action from the owning provider. The listener subclasses never call it, so
        /// they stay in activeActions for the provider's lifetime.
        /// </summary>
        protected void onFinished()
        {
            steamContentProvider.removeAction(this);
        }
    }
    
    /// <summary>
    /// Upload path: execute either goes straight to upload for content that already has an id, or
    /// asks Steam to create an item and continues in OnCreateItemResult. upload stages files and
    /// submits, and OnSubmitItemResult cleans up, reports and adds mod dependencies.
    /// </summary>
    private class UploadItemTransaction : SteamWorkshopContentProviderAction
    {
        private CallResult<CreateItemResult_t> CreateItemResult;
        private CallResult<SubmitItemUpdateResult_t> SubmitItemUpdateResult;
        /// <summary>
        /// Holds one pending CallResult per mod dependency request, so each stays referenced while
        /// Steam answers.
        /// </summary>
        private List<CallResult<AddUGCDependencyResult_t>> AddDependencyResults;
        
        private ContentProviderItem contentProviderItem;
        private ContentProviderTransactionFinishedHandler onUploadResult;
        private PublishedFileId_t fileID;
        /// <summary>
        /// Set by upload and read by getProgress; until upload runs it holds the default handle.
        /// </summary>
        private UGCUpdateHandle_t ugcUpdateHandle;
        private NPath tempFolderPath;
        
        
        public UploadItemTransaction(SteamWorkshopContentProvider steamContentProvider, ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler onUploadResult)
            : base(steamContentProvider)
        {
            this.contentProviderItem = contentProviderItem;
            this.onUploadResult = onUploadResult;

            // Without Steam, the CallResults below are not created and the caller is told of the
            // failure at once.
            if (!SteamManager.Initialized) {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }
            
            CreateItemResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
            SubmitItemUpdateResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemResult);
        }

        /// <summary>
        /// Removes this transaction from activeActions, then reports the outcome to the caller.
        /// </summary>
        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
            onUploadResult(steamContentProvider, contentProviderItem.gameContent, success, resultMessage);
        }

        public override void execute()
        {
            if (!SteamManager.Initialized) {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }
            
            if (contentProviderItem.gameContent.hasId(this.steamContentProvider)) {
                // The content already has a Workshop ID, so is being updated.
                ulong id = this.contentProviderItem.gameContent.getId(this.steamContentProvider);
                fileID = new PublishedFileId_t(id);
                upload(true);
            } else {
                // The content hasn't been uploaded to Workshop before, let's create it.
                SteamAPICall_t handle = SteamUGC.CreateItem(steamContentProvider.appID, EWorkshopFileType.k_EWorkshopFileTypeCommunity);
                // The result arrives later in OnCreateItemResult, through the CallResult created
                // in the constructor.
                CreateItemResult.Set(handle);
            }
        }

        private void OnCreateItemResult(CreateItemResult_t callback, bool bIOFailure)
        {
            // Known failure codes map to specific messages; any other code is shown with its enum
            // value in the generic message.
            if (callback.m_eResult != EResult.k_EResultOK) {
                Debug.LogError("Error when trying to upload an item to Steam Workshop: " + callback.m_eResult);
                
                if (callback.m_eResult == EResult.k_EResultInsufficientPrivilege) {
                    onFinished(false, I18N.GetString("You have insufficient privileges for uploading files to Steam Workshop."));
                } else if (callback.m_eResult == EResult.k_EResultAccessDenied) {
                    onFinished(false, I18N.GetString("You are currently not allowed to access Steam Workshop."));
                } else if (callback.m_eResult == EResult.k_EResultTimeout) {
                    onFinished(false, I18N.GetString("Upload operation timed out.\nPlease try again later."));
                } else if (callback.m_eResult == EResult.k_EResultNotLoggedOn) {
                    onFinished(false, I18N.GetString("You need to log into Steam first."));
                } else {
                    onFinished(false, I18N.GetString("Failed to upload item - Steam returned error {0}.", callback.m_eResult));
                }
            } else {
                // The new id is written into the content's provider data and passed to onShare
                // before uploading, so the content already carries the id while the first submit
                // is still pending.
                fileID = callback.m_nPublishedFileId;
                contentProviderItem.gameContent.getContentProviderData(this.steamContentProvider).set("ContentProviderData_fileID", fileID.m_PublishedFileId);
                contentProviderItem.gameContent.onShare(this.steamContentProvider, fileID.m_PublishedFileId);
            
                upload(false);
            }
        }

        /// <summary>
        /// isUpdate is true when the item already existed. In that case title, description and
        /// visibility are left untouched on Steam, while preview, content and tags are sent again.
        /// </summary>
        private void upload(bool isUpdate)
        {
            NPath gameContentFilePath = new NPath(contentProviderItem.gameContent.path);

            // The temporary folder name includes the Workshop id, for example
            // Parkitect_Workshop_upload_12345 for item 12345. The content file is copied into its
            // content subfolder, which becomes the item's content, and the PNG preview sits beside
            // that subfolder.
            tempFolderPath = NPath.CreateTempDirectory("Parkitect_Workshop_upload_" + fileID);
            NPath contentFolderPath = tempFolderPath.Combine("content");
            NPath imagePath = tempFolderPath.Combine(gameContentFilePath.FileNameWithoutExtension + ".png");
            NPath newContentFilePath = contentFolderPath.Combine(gameContentFilePath.FileName);
            
            try {
                tempFolderPath.CreateDirectory();
                contentFolderPath.CreateDirectory();
                
                var previewImage = contentProviderItem.gameContent.getPreviewImage();
                // A null preview image gives null bytes, so no PNG is written; SetItemPreview
                // below is skipped by the same null check.
                byte[] pngBytes = previewImage?.EncodeToPNG();
                if (pngBytes != null) {
                    System.IO.File.WriteAllBytes(imagePath, pngBytes);
                }
                
                gameContentFilePath.Copy(newContentFilePath);
            } catch (Exception e) {
                Debug.LogError(e);
                onFinished(false, I18N.GetString("Failed accessing data on disk."));
                return;
            }
            
            // All Set and tag calls below only configure this handle; nothing is sent until
            // SubmitItemUpdate.
            ugcUpdateHandle = SteamUGC.StartItemUpdate(steamContentProvider.appID, fileID);
            if (!isUpdate) {
                SteamUGC.SetItemTitle(ugcUpdateHandle, contentProviderItem.gameContent.getName());
            }
            
            if (contentProviderItem.gameContent.getPreviewImage() != null) {
                SteamUGC.SetItemPreview(ugcUpdateHandle, imagePath);
            }
            
            SteamUGC.SetItemContent(ugcUpdateHandle, contentFolderPath);
            
            if (!string.IsNullOrEmpty(contentProviderItem.description) && !isUpdate) {
                SteamUGC.SetItemDescription(ugcUpdateHandle, contentProviderItem.description);
            }

            if (!isUpdate) {
                SteamUGC.SetItemVisibility(ugcUpdateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);
            }

            // User tags are copied into a new list, so the automatic tags below are appended
            // without changing contentProviderItem.tags.
            IList<string> tags = new List<string>();
            if (contentProviderItem.tags != null)
            foreach (string tag in contentProviderItem.tags) tags.Add(tag);

            if (contentProviderItem.gameContent is BlueprintFile) {
                BlueprintFile blueprintFile = (BlueprintFile) contentProviderItem.gameContent;
                
                // A blueprint with neither flat nor tracked rides is tagged as scenery only and
                // gets no ride or rating tags. Otherwise, each tracked ride type that resolves to
                // a TrackedRide prefab adds its unlocalized name plus either Transport or Roller
                // Coaster.
                if (!blueprintFile.blueprintHeader.containsFlatRides() && !blueprintFile.blueprintHeader.containsTrackedRides()) {
                    tags.Add("Scenery Objects Only");
                } else {
                    if (blueprintFile.blueprintHeader.containsDeco()) {
                        tags.Add("Includes Rides");
                    }
                    
                    IEnumerable<string> rideNames = blueprintFile.blueprintHeader.getTrackedRideTypes();
                    foreach (string rideName in rideNames) {
                        SerializedMonoBehaviour prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(rideName);
                        if (prefab != null && prefab is TrackedRide) {
                            TrackedRide trackedRide = (TrackedRide) prefab;
                            tags.Add(trackedRide.getUnlocalizedName());

                            if (trackedRide is TransportRide) {
                                tags.Add("Transport");
                            } else {
                                tags.Add("Roller Coaster");
                            }
                        }
                    }

                    // Ratings come from the entry with the highest excitement and are written with
                    // the invariant culture, so an excitement of 4.5 is sent as 4.5 on every
                    // locale rather than 4,5.
                    EIN ein = blueprintFile.blueprintHeader.getEINWithHighestExcitement();
                    SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, "excitement", ein.excitement.ToString(CultureInfo.InvariantCulture));
                    SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, "intensity", ein.intensity.ToString(CultureInfo.InvariantCulture));
                    SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, "nausea", ein.nausea.ToString(CultureInfo.InvariantCulture));
                }

                // Cost tags are added for every blueprint, whether or not it contains rides.
                SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, "cost", blueprintFile.blueprintHeader.approximateCost.ToString(CultureInfo.InvariantCulture));
                SteamUGC.AddItemKeyValueTag(ugcUpdateHandle, "costWithoutDeco", blueprintFile.blueprintHeader.approximateCostWithoutDeco.ToString(CultureInfo.InvariantCulture));
            } else if (contentProviderItem.gameContent is SavegameFile) {
                SavegameFile savegameFile = (SavegameFile) contentProviderItem.gameContent;

                // Savegame types other than SAVEGAME and SCENARIO add no type tag.
                if (savegameFile.type == SavegameFile.SavegameType.SAVEGAME) {
                    tags.Add("Park");
                } else if (savegameFile.type == SavegameFile.SavegameType.SCENARIO) {
                    tags.Add("Scenario");
                }
            } else if (contentProviderItem.gameContent is ModManager.ModEntry) {
                tags.Add("Mod");
            }

            // Only savegames and blueprints carry a FileHeader here, so only they get a Uses Mods
            // or No Mods tag.
            if (contentProviderItem.gameContent is SavegameFile || contentProviderItem.gameContent is BlueprintFile) {
                FileHeader header = null;
                if (contentProviderItem.gameContent is SavegameFile) {
                    header = (contentProviderItem.gameContent as SavegameFile).savegameHeader;
                } else if (contentProviderItem.gameContent is BlueprintFile) {
                    header = (contentProviderItem.gameContent as BlueprintFile).blueprintHeader;
                }

                if (header != null) {
                    if (header.containsMods()) {
                        tags.Add("Uses Mods");
                    } else {
                        tags.Add("No Mods");
                    }
                }
            }

            SteamUGC.SetItemTags(ugcUpdateHandle, tags);
            
            // The submit note becomes the change note for this submission and distinguishes a
            // first upload from an update.
            string submitNote = "Uploaded from Parkitect";
            if (isUpdate) {
                submitNote = "Updated from Parkitect";
            }
            SteamAPICall_t handle = SteamUGC.SubmitItemUpdate(ugcUpdateHandle, submitNote);
            // The outcome arrives in OnSubmitItemResult; meanwhile getProgress can poll
            // ugcUpdateHandle.
            SubmitItemUpdateResult.Set(handle);
        }

        private void OnSubmitItemResult (SubmitItemUpdateResult_t callback, bool bIOFailure)
        {
            // The staging folder is deleted whatever the result, before the result code is
            // examined.
            if (tempFolderPath != null) {
                tempFolderPath.DeleteIfExists();
            }
            
            if (callback.m_eResult != EResult.k_EResultOK) {
                Debug.LogError ("Error when trying to upload an item to Steam Workshop: " + callback.m_eResult);
                onFinished(false, I18N.GetString("Failed to upload item - Steam returned error {0}.", callback.m_eResult));
            } else {
                string resultMessage = I18N.GetString("Upload successful.");
                // Success is reported even while the legal agreement is still pending; the message
                // just gains a note that the item stays hidden until then.
                if (callback.m_bUserNeedsToAcceptWorkshopLegalAgreement) {
                    resultMessage += "\n\n" + I18N.GetString("You need to agree to the Steam Workshop Legal Agreement before it becomes visible to other players.");
                }
                
                onFinished(true, resultMessage);

                // Opens the item's Workshop page in the Steam overlay after the caller has been
                // notified.
                SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + fileID);
                
                if (contentProviderItem.gameContent is SavegameFile || contentProviderItem.gameContent is BlueprintFile) {
                    FileHeader header = null;
                    if (contentProviderItem.gameContent is SavegameFile) {
                        header = (contentProviderItem.gameContent as SavegameFile).savegameHeader;
                    } else if (contentProviderItem.gameContent is BlueprintFile) {
                        header = (contentProviderItem.gameContent as BlueprintFile).blueprintHeader;
                    }
                    
                    // Dependencies are added only after a successful submit. Each contained mod
                    // that has a steam_workshop entry in its contentProviderIds becomes a
                    // dependency of this item, and mods without one are skipped.
                    if (header.containsMods()) {
                        AddDependencyResults = new List<CallResult<AddUGCDependencyResult_t>>();
                        
                        foreach (FileHeader.ActiveModEntry modEntry in header.getContainedMods()) {
                            if (!modEntry.contentProviderIds.ContainsKey(steamContentProvider.getProviderIdentifier())) continue;
                            
                            ulong modPublishedFileId = modEntry.contentProviderIds[steamContentProvider.getProviderIdentifier()];
                            CallResult<AddUGCDependencyResult_t> AddDependencyResult = CallResult<AddUGCDependencyResult_t>.Create(OnAddDependencyResult);
                            SteamAPICall_t call = SteamUGC.AddDependency(fileID, new PublishedFileId_t(modPublishedFileId));
                            AddDependencyResult.Set(call);
                            AddDependencyResults.Add(AddDependencyResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dependency results are not examined; the upload has already been reported as finished.
        /// </summary>
        private void OnAddDependencyResult(AddUGCDependencyResult_t callback, bool bIOFailure)
        {
        }

        /// <summary>
        /// Returns submit progress as a fraction, for example 512 of 2048 bytes gives 0.25. A zero
        /// total returns 0 instead of dividing by zero.
        /// </summary>
        public float getProgress()
        {
            ulong processed, total;
            SteamUGC.GetItemUpdateProgress(ugcUpdateHandle, out processed, out total);
            if (total <= 0) {
                return 0;
            }
            
            return (float) processed / total;
        }
    }

    /// <summary>
    /// Registers the files of any item of this app that Steam reports as installed, with install
    /// notifications turned on.
    /// </summary>
    private class ListenForItemUpdates : SteamWorkshopContentProviderAction
    {
        public Callback<ItemInstalled_t> ItemInstalled;
        
        public ListenForItemUpdates(SteamWorkshopContentProvider steamContentProvider)
            : base(steamContentProvider)
        {
        }
        
        public override void execute()
        {
            if (!SteamManager.Initialized) return;
            ItemInstalled = Callback<ItemInstalled_t>.Create(OnItemInstalled);
        }
        
        private void OnItemInstalled(ItemInstalled_t callback)
        {
            // Events for other apps' items are ignored.
            if (callback.m_unAppID != steamContentProvider.appID) return;            
            steamContentProvider.registerPublishedFileId(callback.m_nPublishedFileId, true);
        }
    }
    
    /// <summary>
    /// Registers newly subscribed items of this app the same way, so content is picked up on either
    /// a subscription or an install event.
    /// </summary>
    private class ListenForItemSubscriptions : SteamWorkshopContentProviderAction
    {
        public Callback<RemoteStoragePublishedFileSubscribed_t> ItemSubscribed;
        
        public ListenForItemSubscriptions(SteamWorkshopContentProvider steamContentProvider)
            : base(steamContentProvider)
        {
        }
        
        public override void execute()
        {
            if (!SteamManager.Initialized) return;
            ItemSubscribed = Callback<RemoteStoragePublishedFileSubscribed_t>.Create(OnItemSubscribed);
        }
        
        private void OnItemSubscribed(RemoteStoragePublishedFileSubscribed_t callback)
        {
            if (callback.m_nAppID != steamContentProvider.appID) return;
            steamContentProvider.registerPublishedFileId(callback.m_nPublishedFileId, true);
        }
    }
    
    /// <summary>
    /// Removes the content registered for an item when Steam reports an unsubscription for this
    /// app.
    /// </summary>
    private class ListenForItemUnsubscriptions : SteamWorkshopContentProviderAction
    {
        public Callback<RemoteStoragePublishedFileUnsubscribed_t> ItemUnsubscribed;
        
        public ListenForItemUnsubscriptions(SteamWorkshopContentProvider steamContentProvider)
            : base(steamContentProvider)
        {
        }
        
        public override void execute()
        {
            if (!SteamManager.Initialized) return;
            
            ItemUnsubscribed = Callback<RemoteStoragePublishedFileUnsubscribed_t>.Create(OnItemUnsubscribed);
        }
        
        private void OnItemUnsubscribed(RemoteStoragePublishedFileUnsubscribed_t callback)
        {
            if (callback.m_nAppID != steamContentProvider.appID) return;            
            steamContentProvider.unregisterPublishedFileId(callback.m_nPublishedFileId);
        }
    }
    
    /// <summary>
    /// Unsubscribes from the item whose id is stored under contentProviderDataPublishedFileID. This
    /// transaction does not remove the content itself; only OnItemUnsubscribed calls
    /// unregisterPublishedFileId.
    /// </summary>
    private class UnsubscribeItemTransaction : SteamWorkshopContentProviderAction
    {
        private CallResult<RemoteStorageUnsubscribePublishedFileResult_t> RemoteStorageUnsubscribePublishedFileResult;
        
        private AbstractGameContent gameContent;
        private PublishedFileId_t fileID;
        private ContentProviderTransactionFinishedHandler onUnsubscribeResult;
        
        public UnsubscribeItemTransaction(SteamWorkshopContentProvider steamContentProvider, AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler onUnsubscribeResult)
            : base(steamContentProvider)
        {
            this.gameContent = gameContent;
            this.onUnsubscribeResult = onUnsubscribeResult;
            
            RemoteStorageUnsubscribePublishedFileResult = CallResult<RemoteStorageUnsubscribePublishedFileResult_t>.Create(OnRemoteStorageUnsubscribePublishedFileResult);
        }
        
        public override void execute()
        {
            if (!SteamManager.Initialized) {
                onFinished(false, I18N.GetString("Failed accessing Steam API."));
                return;
            }

            fileID = gameContent.getContentProviderData(this.steamContentProvider).get<PublishedFileId_t>(contentProviderDataPublishedFileID);
            // A default-constructed id means no Workshop id was stored for this content, so no
            // Steam call is made.
            if (fileID == new PublishedFileId_t()) {
                onFinished(false, I18N.GetString("Failed unsubscribing."));
                return;
            }
            
            SteamAPICall_t handle = SteamUGC.UnsubscribeItem(fileID);       
            RemoteStorageUnsubscribePublishedFileResult.Set(handle);
        }
        
        private void onFinished(bool success, string resultMessage)
        {
            onFinished();
            onUnsubscribeResult(steamContentProvider, gameContent, success, resultMessage);
        }
        
        private void OnRemoteStorageUnsubscribePublishedFileResult(RemoteStorageUnsubscribePublishedFileResult_t callback, bool bIOFailure)
        {
            if (callback.m_eResult != EResult.k_EResultOK) {
                Debug.LogError("Error when trying to unsubscribe from an item on Steam Workshop: " + callback.m_eResult);
                onFinished(false, I18N.GetString("Failed unsubscribing."));
            } else {
                onFinished(true, I18N.GetString("Successfully unsubscribed."));
            }
        }
    }
    
    /// <summary>
    /// Stays default when Steam was not initialized at construction, since the constructor returns
    /// before reading it.
    /// </summary>
    private AppId_t appID;
    
    /// <summary>
    /// Keeps every started action referenced along with its pending callbacks. Transactions leave
    /// the list when they finish; listeners never do.
    /// </summary>
    private List<SteamWorkshopContentProviderAction> activeActions = new List<SteamWorkshopContentProviderAction>();

    public SteamWorkshopContentProvider()
    {
        if (!SteamManager.Initialized) return;

        appID = SteamUtils.GetAppID();

        // Listeners are started before the existing subscriptions are registered.
        startAction(new ListenForItemUpdates(this));
        startAction(new ListenForItemSubscriptions(this));
        startAction(new ListenForItemUnsubscriptions(this));


        // The array is sized by the count Steam reports, but only the number of ids actually
        // filled in is registered, so a smaller returned count is handled.
        uint numSubscribedItems = SteamUGC.GetNumSubscribedItems();
        PublishedFileId_t[] fileIds = new PublishedFileId_t[numSubscribedItems];
        uint fileIdsCount = SteamUGC.GetSubscribedItems(fileIds, numSubscribedItems);

        for (uint i = 0; i < fileIdsCount; i++) {
            registerPublishedFileId(fileIds[i]);
        }
    }

    /// <summary>
    /// Starts the upload right away and returns a receiver that polls the transaction's
    /// getProgress.
    /// </summary>
    public ContentProviderProgressReceiver store(ContentProviderItem contentProviderItem, ContentProviderTransactionFinishedHandler storeFinishedHandler)
    {
        UploadItemTransaction uploadItemTransaction = new UploadItemTransaction(this, contentProviderItem, storeFinishedHandler);
        startAction(uploadItemTransaction);
        return new ContentProviderProgressReceiver(uploadItemTransaction.getProgress);
    }

    public void unsubscribe(AbstractGameContent gameContent, ContentProviderTransactionFinishedHandler unsubscribeFinishedHandler)
    {
        startAction(new UnsubscribeItemTransaction(this, gameContent, unsubscribeFinishedHandler));
    }

    /// <summary>
    /// Content can be shown online only when it carries an id from this provider.
    /// </summary>
    public bool canShow(ContentProviderItem contentProviderItem)
    {
        return contentProviderItem.gameContent.hasId(this);
    }

    public void showOnline(ContentProviderItem contentProviderItem)
    {
        // Opens the item's public Workshop page for that id in the Steam overlay.
        SteamFriends.ActivateGameOverlayToWebPage("http://steamcommunity.com/sharedfiles/filedetails/?id=" + contentProviderItem.gameContent.getId(this));
    }

    /// <summary>
    /// Instantiates a fresh copy of the Steam-specific panel on each call.
    /// </summary>
    public RectTransform getProviderSpecificInfoPanel()
    {
        return UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.steamWorkshopProviderSpecificContentGO).GetComponent<RectTransform>();
    }

    public string getProviderName()
    {
        return "Steam Workshop";
    }

    public Texture2D getProviderIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.steamWorkshopProviderIcon;
    }

    public string getProviderIdentifier()
    {
        return "steam_workshop";
    }
    
    /// <summary>
    /// The action is added before it executes, so one that finishes synchronously inside execute
    /// can still remove itself.
    /// </summary>
    private void startAction(SteamWorkshopContentProviderAction action)
    {
        activeActions.Add(action);
        action.execute();
    }
    
    private void removeAction(SteamWorkshopContentProviderAction action)
    {
        activeActions.Remove(action);
    }
    
    /// <summary>
    /// Asks Steam where the item is installed (a folder path of up to 1024 characters) and offers
    /// every file under it, recursively, to ContentProviderManager. Each file it accepts gets the
    /// item's id stored under contentProviderDataPublishedFileID. An item not yet installed
    /// registers nothing here and is registered again when ItemInstalled_t arrives.
    /// </summary>
    private void registerPublishedFileId(PublishedFileId_t fileID, bool installNotifications = false)
    {
        ulong punSizeOnDisk;
        string pchFolder; uint punTimeStamp;
        bool success = SteamUGC.GetItemInstallInfo(fileID, out punSizeOnDisk, out pchFolder, 1024, out punTimeStamp);
        
        if (success) {
            NPath installationFolder = new NPath(pchFolder);
            foreach (NPath filePath in installationFolder.Files(true)) {
                AbstractGameContent gameContent = ContentProviderManager.Instance.addGameContent(this, filePath.ToString(), installNotifications);
                if (gameContent != null) {
                    gameContent.getContentProviderData(this).set(contentProviderDataPublishedFileID, fileID);
                }
            }
        }
    }
    
    /// <summary>
    /// Removal is keyed by the raw ulong id for the whole item, not per file.
    /// </summary>
    private void unregisterPublishedFileId(PublishedFileId_t fileID)
    {
        ContentProviderManager.Instance.removeGameContent(this, fileID.m_PublishedFileId);
    }
}
