/*
 * Holds references to audio clips as a ScriptableObject asset, so clips are assigned in the Unity
 * editor and read by code through the sound manager, as both easter-egg scripts do with
 * SoundManager.Instance.SoundBank.Shotgun. The class has no logic: every member is a public
 * AudioClip field or AudioClip array, and the Header attributes only label sections in the
 * Inspector. A field left unassigned in the asset is null at runtime, and nothing here checks for
 * that.
 */
using UnityEngine;

namespace Evrivik.RCTM.Sound {
	// Represents sound database
    public class SoundBank : ScriptableObject {
        /// <summary>
        /// Headers affect only Inspector layout, so moving fields between sections changes nothing
        /// at runtime; renaming a field, however, drops the clip already assigned to it in saved
        /// assets, because Unity serializes by field name.
        /// </summary>
        [Header ("Background Music")]
		public AudioClip MainParkBGM;
        public AudioClip ParkHubBGM;
        public AudioClip ScenarioParkBGM;
        public AudioClip WaterParkBGM;
        public AudioClip VltineBGM;

        [Header("MiniGames Music")]
        public AudioClip ArcadeBGM;
        public AudioClip HammerBGM;
        public AudioClip WaterGunBGM;
        public AudioClip FortuneTellerBGM;
        public AudioClip WhackAMoleBGM;

        [Header("PARK Sounds")]
        public AudioClip WindAmbience;
        public AudioClip ParkCrowdAmbience;
        /// <summary>
        /// Each of these arrays holds several clips for one kind of sound; an asset may leave an
        /// array empty, so code indexing into it must check Length first.
        /// </summary>
        public AudioClip[] UnhappyPeep;
        public AudioClip[] HappyPeep;
        public AudioClip TrainStation;
        public AudioClip PlaneFlying;
        public AudioClip Helicopter;


        [Header("HUD Sounds")]
        public AudioClip ButtonClick;
        public AudioClip Negation;

        public AudioClip PopupOpen;
        public AudioClip PopupClose;

        public AudioClip MenuOpen;
        public AudioClip MenuClose;

        public AudioClip XpCollect;

        /// <summary>
        /// Short and long variants are separate clips; which one plays is decided entirely by the
        /// caller.
        /// </summary>
        public AudioClip CoinsCollect;
        public AudioClip CoinsCollectLong;

        public AudioClip TicketCollect;
        public AudioClip TicketCollectLong;

        public AudioClip FameCollect;
        public AudioClip FameCollectLong;

        public AudioClip ProgressBar;
        public AudioClip CardSlide;
        public AudioClip ListScroll;
        public AudioClip TabSelect;

        public AudioClip HeartCollect;
        public AudioClip CameraShutter;

        public AudioClip CoasterResult;


        [Header("SPECIAL Sounds")]
        public AudioClip LevelUp;
        public AudioClip LevelUpFireworks;

        public AudioClip CardUpgrade;
        public AudioClip CardUpgradeFireworks;

        public AudioClip StatsPopIn;
        public AudioClip NumberIncrement;

        public AudioClip PackOpening;
        /// <summary>
        /// Eight separate fields rather than an array keyed by rarity, so callers map a rarity to a
        /// field themselves and a new rarity needs new fields here.
        /// </summary>
        public AudioClip FlippedCardCommon;
        public AudioClip FlippedCardRare;
        public AudioClip FlippedCardEpic;
        public AudioClip FlippedCardLegendary;
        public AudioClip FlippedCardCommonNew;
        public AudioClip FlippedCardRareNew;
        public AudioClip FlippedCardEpicNew;
        public AudioClip FlippedCardLegendaryNew;

        public AudioClip CardTap;
        public AudioClip MissionNotif;
        public AudioClip ClaimReward;
        public AudioClip AchievementNotif;

        [Header("RIDE Sounds")]
        public AudioClip Select;
        public AudioClip Lift;
        public AudioClip Drop;
        public AudioClip Rotate;
        public AudioClip Delete;
        public AudioClip Opening;
        public AudioClip Repair;

        public AudioClip Broken3D;
        public AudioClip ChaChing3D;
        public AudioClip ToiletFlush3D;
        public AudioClip WaterParkDrop;
        public AudioClip WaterParkDelete;


        [Header("COASTER Sounds")]
        public AudioClip Scream;
        public AudioClip ChainLift;

        public AudioClip MetallicFriction;
        public AudioClip WoodenFriction;

        public AudioClip NodeDrag;
        public AudioClip CoasterSnap;
        public AudioClip NodeSelect;
        public AudioClip NodeRemove;
        public AudioClip WaterChainLift;

        public AudioClip LogflumeScream;
        public AudioClip AquatubeScream;

        public AudioClip LogflumeFriction;
        public AudioClip AquatubeFriction;

        public AudioClip WaterCoasterSplash;
        

        [Header("TERRAFORMING Sounds")]
        public AudioClip PathPlacing;
        public AudioClip GrassPlacing;
        public AudioClip InvalidPlacing;
        public AudioClip NewLand;

        public AudioClip WaterParkPathPlacing;
        public AudioClip WaterParkSandPlacing;


        [Header("EASTER EGG Sounds")]
        public AudioClip CarHorn01;
        public AudioClip CarHorn02;
        public AudioClip CarHorn03;
        /// <summary>
        /// Used as the tap sound by BirdEasterEgg and as the fallback by FlyingEasterEgg when that
        /// component has no clip of its own.
        /// </summary>
        public AudioClip Shotgun;

        [Header("LANDMARK Sounds")]
        public AudioClip CasinoNewWheel;
        public AudioClip CasinoReward;
        public AudioClip CasinoSpinning;

        [Header("MINIGAME Sounds")]
        public AudioClip CommonCountDown;
        public AudioClip CommonNewBracket;
        public AudioClip CommonTimeUp;

        public AudioClip FortuneTellerDeal;

        public AudioClip ArcadeShoot;
        public AudioClip ArcadeStun;
        public AudioClip ArcadeDestroy;

        public AudioClip HammerBadTiming;
        public AudioClip HammerGoodTiming;
        public AudioClip HammerGreatTiming;
        public AudioClip HammerHammerBell;
        public AudioClip HammerNormalTiming;

        public AudioClip WaterGun_Hit;
        public AudioClip WaterGun_Squirt;

        public AudioClip WhackAMoleHitGood;
        public AudioClip WhackAMoleHitGold;
        public AudioClip WhackAMoleHitBad;
        public AudioClip WhackAMoleShowGood;
        public AudioClip WhackAMoleShowGold;
        public AudioClip WhackAMoleShowBad;


	}
}
