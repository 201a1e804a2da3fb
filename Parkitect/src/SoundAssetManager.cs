/*
 * Holds the game's shared audio references on one singleton asset: the ride jukebox, mixer and
 * snapshots, mixer groups, one-shot AudioSource prefabs and many named sound events. onStartGame
 * creates pools from the two one-shot sources. extractString reports each jukebox song title under
 * a Music label.
 */
using System.Collections.Generic;
using Caldavo;
using UnityEngine;
using UnityEngine.Audio;

public class SoundAssetManager : ScriptableSingleton<SoundAssetManager>, IExtractString
{
	public void onStartGame()
	{
		// Creates pools from the two one-shot AudioSource prefabs, footsteps first and then world
		// effects.
		this.footstepOneShotSoundGO.CreatePool<AudioSource>();
		this.worldSfxOneShotSoundGO.CreatePool<AudioSource>();
	}

	public IEnumerable<object> extractString()
	{
		// Yields one two-element array per song, such as {"Music", title}; custom songs appear
		// only once they have been loaded into the jukebox.
		foreach (Jukebox.IPlayableSong playableSong in this.rideJukebox.getSongs())
		{
			yield return new string[]
			{
				"Music",
				playableSong.songTitle
			};
		}
		yield break;
	}

	/// <summary>
	/// The jukebox whose songs extractString walks.
	/// </summary>
	public Jukebox rideJukebox;

	public AudioMixer masterMixer;

	public AudioMixerSnapshot defaultMixSnapshot;

	public AudioMixerSnapshot undergroundMixSnapshot;

	/// <summary>
	/// Mixer groups for ride music, voices, background music, world effects, UI and ambience; the
	/// Jukebox holds its own ride music group field separately.
	/// </summary>
	public MMixerGroup rideMusicMixerGroup;

	public MMixerGroup voicesMixerGroup;

	public MMixerGroup backgroundMusicMixerGroup;

	public MMixerGroup worldSoundEffectsMixerGroup;

	public MMixerGroup uiSoundsMixerGroup;

	public MMixerGroup ambianceMixerGroup;

	/// <summary>
	/// The AudioSource prefabs that onStartGame pools.
	/// </summary>
	public AudioSource footstepOneShotSoundGO;

	public AudioSource worldSfxOneShotSoundGO;

	/// <summary>
	/// Sound events set on the asset, loosely grouped by area: building, people, staff, rides,
	/// weather, UI, ambience and the campaign map.
	/// </summary>
	public CaldavoEvent buildError;

	public CaldavoEvent mapTurn;

	public CaldavoEvent backgroundMusic;

	public CaldavoEvent backgroundMusicSplashScreen;

	public CaldavoEvent backgroundMusicCampaignMap;

	public CaldavoEvent backgroundMusicCampaignMapSpooky;

	public CaldavoEvent backgroundMusicCampaignMapWinter;

	public CaldavoEvent backgroundMusicTrophyUnlock;

	public CaldavoEvent introMusicTrophyUnlock;

	public CaldavoEvent buildTerraform;

	public CaldavoEvent buildTerraformLast;

	public CaldavoEvent buildTrackBankingAngleChange;

	public CaldavoEvent addZoneStart;

	public CaldavoEvent removeZoneStart;

	public CaldavoEvent addZoneEnd;

	public CaldavoEvent removeZoneEnd;

	public CaldavoEvent buildWater;

	public CaldavoEvent buildPathTunnel;

	public CaldavoEvent personFootstep;

	public CaldavoEvent personFootstepPuke;

	public CaldavoEvent personVomit;

	public CaldavoEvent personRideScream;

	public CaldavoEvent personRideScreamGroup;

	public CaldavoEvent personGhost;

	public CaldavoEvent personWaterDrown;

	public CaldavoEvent personWaterSplashEnter;

	public CaldavoEvent personWaterSplashEmerge;

	public CaldavoEvent personWaterSplashTread;

	public CaldavoEvent guestSpendMoney;

	public CaldavoEvent guestTakePhoto;

	public CaldavoEvent securityHeyMale;

	public CaldavoEvent securityHeyFemale;

	public CaldavoEvent securityWhistle;

	public CaldavoEvent entertainerWave;

	public CaldavoEvent haulerDeliverCrate;

	public CaldavoEvent janitorSweeping;

	public CaldavoEvent rideImpactLight;

	public CaldavoEvent rideImpactMed;

	public CaldavoEvent rideImpactHard;

	public CaldavoEvent rideGateOpen;

	public CaldavoEvent rideGateClose;

	public CaldavoEvent rideHydraulicLaunch;

	public CaldavoEvent rideLSMLaunch;

	public CaldavoEvent vandalismRepairSound;

	public CaldavoEvent lightning;

	public CaldavoEvent thunder;

	public CaldavoEvent cancelSound;

	public CaldavoEvent confirmSound;

	public CaldavoEvent uiWindowAppear;

	public CaldavoEvent uiWindowDisappear;

	public CaldavoEvent uiWindowCollapse;

	public CaldavoEvent uiWindowExpand;

	public CaldavoEvent uiSpinnerLower;

	public CaldavoEvent uiSpinnerRaise;

	public CaldavoEvent uiTab;

	public CaldavoEvent uiSpeed1;

	public CaldavoEvent uiSpeed2;

	public CaldavoEvent uiSpeed3;

	public CaldavoEvent uiSpeedPause;

	public CaldavoEvent uiRideClose;

	public CaldavoEvent uiRideTest;

	public CaldavoEvent uiRideOpen;

	public CaldavoEvent uiWorkerIconsIn;

	public CaldavoEvent uiWorkerIconsOut;

	public CaldavoEvent uiHire;

	public CaldavoEvent uiMenuButtonHover;

	public CaldavoEvent uiSelect;

	public CaldavoEvent uiDeselect;

	public CaldavoEvent ambientRain;

	public CaldavoEvent ambientSun;

	public CaldavoEvent ambientCrowd;

	public CaldavoEvent campaignTrophyAway;

	public CaldavoEvent campaignTrophyLand;

	public CaldavoEvent campaignCloudMovement;

	public CaldavoEvent campaignNewPath;

	public CaldavoEvent campaignMapHover;

	public CaldavoEvent campaignScenarioCompleteFanfare;

	/// <summary>
	/// Events listed under a Default sounds header in the inspector.
	/// </summary>
	[Header("Default sounds")]
	public CaldavoEvent rideLapbarUp;

	public CaldavoEvent rideLapbarDown;

	public CaldavoEvent rideStart;

	public CaldavoEvent rideStop;

	public CaldavoEvent rideDestroy;

	public CaldavoEvent towerBuildSection;

	public CaldavoEvent towerDestroySection;

	public CaldavoEvent trackedRideBrakeRelease;

	public CaldavoEvent trackedRideAir;
}
