/*
 * Keeps a list of content providers and routes files from them into the matching game managers:
 * blueprints, savegames, scenarios or mods. It also remembers each item it adds, so that the item
 * can later be found by provider id and unregistered. The manager is a lazily created
 * MonoBehaviour singleton that survives scene loads, and it registers the Steam Workshop provider
 * when it starts if Steam is up. Every add path registers content as external, attaches the
 * provider, and can post a "New content" notification.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Parkitect.UI;

public class ContentProviderManager : MonoBehaviour
{
	private static ContentProviderManager __instance;

	/// <summary>
	/// Providers kept in the order they were registered, with no duplicates.
	/// </summary>
	private List<IContentProvider> contentProviders = new List<IContentProvider>();
	/// <summary>
	/// Every content object returned by addGameContent, searched by getGameContentForId and trimmed
	/// by removeGameContent.
	/// </summary>
	private List<AbstractGameContent> addedGameContent = new List<AbstractGameContent>();
	
	/// <summary>
	/// Instances come only from AddComponent in Instance.
	/// </summary>
	private ContentProviderManager() {}

	public static ContentProviderManager Instance
	{
		get
		{
			// Unity's overloaded null check also treats a destroyed component as null, so a
			// destroyed manager is replaced by a fresh GameObject. DontDestroyOnLoad keeps that
			// object alive across scene changes.
			if (__instance == null)
			{
				GameObject go = new GameObject("ContentProviderManager");
				__instance = go.AddComponent<ContentProviderManager>();
				DontDestroyOnLoad(go);
			}

			return __instance;
		}
	}

	void Start()
	{
		if ( SteamManager.Initialized )
		{
			registerContentProvider( new SteamWorkshopContentProvider() );
		}
	}

	public void registerContentProvider( IContentProvider contentProvider )
	{
		// Duplicates are found with List.Contains, so registering the same provider twice has no
		// effect.
		if ( this.contentProviders.Contains( contentProvider ) )
		{
			return;
		}
		
		this.contentProviders.Add( contentProvider );
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<IContentProvider> getContentProviders()
	{
		return this.contentProviders.AsReadOnly();
	}
	
	public int getContentProvidersCount()
	{
		return this.contentProviders.Count;
	}

	/// <summary>
	/// Dispatches on the file extension in the order shown, and the match is case-sensitive.
	/// Example: "level.park" goes to addSavegame, "a.scenario" to addScenario, and "x.PNG" matches
	/// nothing and returns null. Only a non-null result is recorded for later lookup and removal.
	/// </summary>
	public AbstractGameContent addGameContent( IContentProvider contentProvider, string path, bool installNotifications = false)
	{
		AbstractGameContent gameContent = null;
		if (path.EndsWith(".png"))
		{
			gameContent = addBlueprint(contentProvider, path, installNotifications);
		}
		else if (path.EndsWith(".txt") || path.EndsWith(".park"))
		{
			gameContent = addSavegame(contentProvider, path, installNotifications);
		}
		else if (path.EndsWith(".scenario"))
		{
			gameContent = addScenario(contentProvider, path, installNotifications);
		}
		else if (path.EndsWith(".dll") || path.EndsWith(".assetProject"))
		{
			gameContent = addMod(contentProvider, path, installNotifications);
		}

		if ( gameContent != null )
		{
			addedGameContent.Add( gameContent );
		}
		
		return gameContent;
	}

	/// <summary>
	/// Linear search that returns the first item whose id for this provider equals id, or null if
	/// none does. The id is asked per provider, so the same number can mean different items for
	/// different providers.
	/// </summary>
	public AbstractGameContent getGameContentForId(IContentProvider contentProvider, ulong id)
	{
		foreach ( AbstractGameContent agc in addedGameContent )
		{
			if ( agc.getId( contentProvider ) != id )
			{
				continue;
			}

			return agc;
		}

		return null;
	}
	
	/// <summary>
	/// All four add methods follow one pattern: register the path as external, attach the provider,
	/// and optionally notify. If no notification bar exists, the method returns early, but the
	/// content stays registered and attached.
	/// </summary>
	private BlueprintFile addBlueprint(IContentProvider contentProvider, string path, bool installNotifications = false)
	{
		BlueprintFile blueprintFile = BlueprintManager.Instance.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
		if (blueprintFile != null)
		{
			blueprintFile.addContentProvider( contentProvider );
			
			if (installNotifications)
			{
				NotificationBar notificationBar = NotificationBar.Instance;
				if (object.ReferenceEquals(notificationBar, null))
					return blueprintFile;

				notificationBar.addNotification(new global::Parkitect.UI.Notification(I18N.GetString("New content"), I18N.GetString("Updated blueprint: {0}", blueprintFile.blueprintHeader.name), global::Parkitect.UI.Notification.Type.CONTENT_MANAGER));
			}
		}

		return blueprintFile;
	}

	private SavegameFile addSavegame(IContentProvider contentProvider, string path, bool installNotifications = false)
	{
		SavegameFile savegameFile = SavegameManager.Savegames.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
		if (savegameFile != null)
		{
			savegameFile.addContentProvider( contentProvider );
			
			if (installNotifications)
			{
				NotificationBar notificationBar = NotificationBar.Instance;
				if (object.ReferenceEquals(notificationBar, null))
					return savegameFile;

				notificationBar.addNotification(new global::Parkitect.UI.Notification(I18N.GetString("New content"), I18N.GetString("Updated park: {0}", savegameFile.savegameHeader.name), global::Parkitect.UI.Notification.Type.CONTENT_MANAGER));
			}
		}

		return savegameFile;
	}

	/// <summary>
	/// Scenarios are SavegameFile objects too, but they are registered with the Scenarios manager.
	/// Removal later picks the right manager from the file's type.
	/// </summary>
	private SavegameFile addScenario(IContentProvider contentProvider, string path, bool installNotifications = false)
	{
		SavegameFile scenarioFile = SavegameManager.Scenarios.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
		if (scenarioFile != null)
		{
			scenarioFile.addContentProvider( contentProvider );
			
			if (installNotifications)
			{
				NotificationBar notificationBar = NotificationBar.Instance;
				if (object.ReferenceEquals(notificationBar, null))
					return scenarioFile;

				notificationBar.addNotification(new global::Parkitect.UI.Notification(I18N.GetString("New content"), I18N.GetString("Updated scenario: {0}", scenarioFile.savegameHeader.name), global::Parkitect.UI.Notification.Type.CONTENT_MANAGER));
			}
		}

		return scenarioFile;
	}

	private ModManager.ModEntry addMod(IContentProvider contentProvider, string path, bool installNotifications = false)
	{
		ModManager.ModEntry modEntry = ModManager.Instance.registerMod(path, AbstractGameContent.ContentSource.EXTERNAL);

		if (modEntry != null)
		{
			modEntry.addContentProvider( contentProvider );
			
			if (installNotifications)
			{
				NotificationBar notificationBar = NotificationBar.Instance;
				if (object.ReferenceEquals(notificationBar, null))
					return modEntry;

				notificationBar.addNotification(new global::Parkitect.UI.Notification(I18N.GetString("New content"), I18N.GetString("Updated mod: {0}", modEntry.mod.Name), global::Parkitect.UI.Notification.Type.CONTENT_MANAGER));
			}
		}

		return modEntry;
	}
	
	/// <summary>
	/// Does nothing if no recorded item matches. Otherwise it unregisters the item from whichever
	/// manager owns its concrete type and then stops tracking it.
	/// </summary>
	public void removeGameContent(IContentProvider contentProvider, ulong id)
	{
		AbstractGameContent gameContent = getGameContentForId( contentProvider, id );
		if ( gameContent != null )
		{
			if ( gameContent is BlueprintFile )
			{
				BlueprintManager.Instance.unregisterFile( gameContent as BlueprintFile );
			}
			else if ( gameContent is SavegameFile )
			{
				SavegameFile savegameFile = gameContent as SavegameFile;
				// Chooses the savegame or scenario manager from the file's type, so the file is
				// removed from the list it was added to.
				SavegameManager.getManager( savegameFile.type ).unregisterFile( savegameFile );
			}
			else if ( gameContent is ModManager.ModEntry )
			{
				ModManager.Instance.removeMod( gameContent as ModManager.ModEntry );
			}

			addedGameContent.Remove( gameContent );
		}
	}
}
