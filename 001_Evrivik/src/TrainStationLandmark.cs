/*
 * Runs the train station landmark. While its marketing campaign is sent, two trains cycle between
 * tunnel and station heights with looping 3D sounds, and a group of 20 peeps walks around the
 * station. Events from the EventSystem drive everything: game state changes, UI flows and campaign
 * events resume or pause the train coroutine, the sounds and the peep container. The
 * shouldSendTrains flag is shared by the handlers and by the animation loop, which checks it once
 * per cycle. Peeps are built on the first resume, and Update moves them and hides them once the
 * campaign has ended and all have stopped walking.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.MemoryManagement;

public class TrainStationLandmark : LandmarkBuilding, IEventObserver
{
    [SerializeField] private GameObject trainA;
    [SerializeField] private GameObject trainB;
    [SerializeField] private float trainAInStationYPos;
    [SerializeField] private float trainAInTunnelYPos;
    [SerializeField] private float trainBInStationYPos;
    [SerializeField] private float trainBInTunnelYPos;

    /// <summary>
    /// Root object that holds the spawned peeps; it is created without a parent, so OnDestroy
    /// destroys it separately.
    /// </summary>
    private GameObject peepContainer;
    
    private const int NumberOfPeeps = 20;
    /// <summary>
    /// Duration of each train move in seconds; it is shorter than the 2.5 second waits, so each
    /// move finishes before the next one starts.
    /// </summary>
    private const float trainMoveTime = 2.25f; 
    
    private List<PeepTrainStationComponent> peeps = new List<PeepTrainStationComponent>();

    private AudioSource trainASound;
    private AudioSource trainBSound;
    /// <summary>
    /// Cached waits, reused by every cycle of the train coroutine instead of allocating new ones.
    /// </summary>
    private readonly WaitForSeconds waitFor_2_5_SecondsInstance = new WaitForSeconds(2.5f);
    private readonly WaitForSeconds waitFor_5_SecondsInstance = new WaitForSeconds(5f);
    /// <summary>
    /// Enumerator of the running train loop, kept so the loop can be stopped on park exit or on
    /// restart.
    /// </summary>
    private IEnumerator trainAnimation;

    /// <summary>
    /// Read by the train loop at the start of each cycle; clearing it ends the loop after its
    /// current cycle.
    /// </summary>
    private bool shouldSendTrains;
    private bool arePeepsInitialized;
    private bool isTrainStationCampaignActive;
    /// <summary>
    /// Count of idle peeps, rebuilt each frame in Update while the campaign is inactive.
    /// </summary>
    private int peepsNotWalking;
    private bool isParkEntered;

    private PeepsThoughtsDisplayManager thoughtDisplayManager;
    private PeepThoughtEventArgs.ThoughtType thoughtToShow = PeepThoughtEventArgs.ThoughtType.None;

    private Tween trainATween;
    private Tween trainBTween;

    public GameObject PeepContainer { get => peepContainer; }

    public override void Start()
    {
        base.Start();

        // The same three event types are unregistered in OnDestroy.
        EventSystem.Register(this, new System.Type[] {
            typeof(GameStateEvent),
            typeof(UIEvent),
            typeof(CampaignBoostEvents)
        });

        // Each train gets its own looping sound attached to it; a missing train gets no sound.
        if (trainA != null) 
        {
            trainASound = SetTrainSound(trainA);
        }

        if (trainB != null) 
        {
            trainBSound = SetTrainSound(trainB);
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        EventSystem.Unregister(this, new System.Type[] {
            typeof(GameStateEvent),
            typeof(UIEvent),
            typeof(CampaignBoostEvents)
        });

        // Tweens are killed so they stop moving the train transforms after this object is gone.
        if (trainATween != null)
        {
            trainATween.Kill();
            trainATween = null;
        }

        if (trainBTween != null)
        {
            trainBTween.Kill();
            trainBTween = null;
        }

        if (peepContainer == null)
        {
            return;
        }
        
        Destroy(peepContainer);
    }
    
    public void HandleEvent(System.IComparable gameEvent, object data)
    {
        if (gameEvent is GameStateEvent)
        {
            switch ((GameStateEvent)gameEvent)
            {
                // Trains are placed by player level before the park is shown.
                case GameStateEvent.ParkBeingEntered:
                    PositionTrainsAccordingToPlayerLevel();
                    break;
                case GameStateEvent.ParkEntered:
                    isParkEntered = true;
                    // Restarts the campaign on every park entry while it is sent, except in a
                    // friend's park. This object is registered for CampaignBoostEvents, so it
                    // receives the dispatched event and resumes the trains.
                    if (MarketingCampaignsManager.Instance.IsTrainStationSent && !SystemManager.IsVisitingFriendPark())
                    {
                        EventSystem.Dispatch(CampaignBoostEvents.OnTrainStationCampaignStarted, null);
                    }
                    break;
                case GameStateEvent.ParkExited:
                    // Clearing the flag and stopping the coroutine halts the loop at once; tweens
                    // that have already started are not killed here.
                    shouldSendTrains = false;
                    if (trainAnimation != null)
                    {
                        Copper.Utils.CoroutineRunner.StopCoroutine(trainAnimation);
                    }
                    ActivatePeepsContainer(false);
                    isParkEntered = false;
                    break;
                // A mini-game counts as a plain pause, so the peeps are hidden right away.
                case GameStateEvent.MiniGameState:
                    PauseTrainMovement();
                    break;
                case GameStateEvent.QuitMiniGameState:
                    ResumeTrainMovement();
                    break;
            }
        }
        else if (gameEvent is UIEvent)
        {
            switch ((UIEvent)gameEvent)
            {
                case UIEvent.AddLevelEvent:
                case UIEvent.SetLevelEvent:
                    PositionTrainsAccordingToPlayerLevel();
                    break;
                // After these UI flows, the flag and the sounds are restored from the campaign
                // state; no coroutine is started here.
                case UIEvent.OpenPackEnded:
                case UIEvent.PurchaseRecapEnded:
                case UIEvent.VideoAdPlacementExited:
                case UIEvent.OpenTradingFairPackEnded:
                    shouldSendTrains = MarketingCampaignsManager.Instance.IsTrainStationSent;
                    if (shouldSendTrains)
                    {
                        StopTrainSound(false);
                    }
                    break;
            }
        }
        else if (gameEvent is CampaignBoostEvents)
        {
            switch ((CampaignBoostEvents)gameEvent)
            {
                case CampaignBoostEvents.OnTrainStationCampaignStarted:
                case CampaignBoostEvents.OnTrainShouldResume:
                    // Only a campaign start counts as a new campaign, which resets the peeps; a
                    // resume keeps their state.
                    ResumeTrainMovement((CampaignBoostEvents)gameEvent == CampaignBoostEvents.OnTrainStationCampaignStarted ? true : false);
                    break;
                case CampaignBoostEvents.OnTrainStationCampaignStopped:
                case CampaignBoostEvents.OnTrainShouldPause:
                    // Only a campaign stop marks the campaign inactive; a pause hides the peeps at
                    // once.
                    PauseTrainMovement((CampaignBoostEvents)gameEvent == CampaignBoostEvents.OnTrainStationCampaignStopped ? true : false);
                    break;
            }
        }
    }

    /// <summary>
    /// Starts a new train coroutine on each call, stopping any earlier loop and its tweens first.
    /// </summary>
    private void ResumeTrainMovement(bool newCampaign = false)
    {
        // Nothing happens unless the campaign is sent.
        shouldSendTrains = MarketingCampaignsManager.Instance.IsTrainStationSent;
        if (shouldSendTrains)
        {
            if (trainAnimation != null)
            {
                Copper.Utils.CoroutineRunner.StopCoroutine(trainAnimation);
            }
            trainATween?.Kill();
            trainBTween?.Kill();
            // The new loop starts from its first step, moving train A to the tunnel, wherever the
            // trains were left.
            trainAnimation = AnimateTrainsOnCampaignStarted();
            Copper.Utils.CoroutineRunner.RunCoroutine(trainAnimation);
            StopTrainSound(false);
            // Builds the peeps on the first call only; later calls return at once.
            InitializePeeps();

            if (newCampaign)
            {
                isTrainStationCampaignActive = true;
                foreach (var peep in peeps)
                {
                    peep.ResetPeepComponent();
                }
            }

            ActivatePeepsContainer(true);
        }
    }

    private void PauseTrainMovement(bool stoppedCampaign = false)
    {
        if (shouldSendTrains)
        {
            // Sound is stopped only if trains were running. Clearing the flag lets a running loop
            // finish its current cycle and then exit.
            StopTrainSound(true);
        }
        shouldSendTrains = false;
        if (stoppedCampaign)
        {
            // The container stays visible so that Update can hide it once every peep has stopped
            // walking.
            isTrainStationCampaignActive = false;
        }
        else
        {
            ActivatePeepsContainer(false);
        }
    }

    private void PositionTrainsAccordingToPlayerLevel()
    {
        // Below the unlock level both trains sit in the tunnel. Otherwise train A waits in the
        // station and train B in the tunnel, which is the state the animation loop expects at the
        // start of a cycle.
        if (Account.Instance.PlayerLevel < MarketingCampaignsManager.Instance.GetLevelToUnlockTrainStation)
        {
            if (trainA != null)
            {
                Vector3 pos = trainA.transform.localPosition;
                trainA.transform.localPosition = new Vector3(pos.x, trainAInTunnelYPos, pos.z);
            }

            if (trainB != null)
            {
                Vector3 pos = trainB.transform.localPosition;
                trainB.transform.localPosition = new Vector3(pos.x, trainBInTunnelYPos, pos.z);
            }
        }
        else
        {
            if (trainA != null)
            {
                Vector3 pos = trainA.transform.localPosition;
                trainA.transform.localPosition = new Vector3(pos.x, trainAInStationYPos, pos.z);
            }

            if (trainB != null)
            {
                Vector3 pos = trainB.transform.localPosition;
                trainB.transform.localPosition = new Vector3(pos.x, trainBInTunnelYPos, pos.z);
            }
        }
    }

    public IEnumerator AnimateTrainsOnCampaignStarted()
    {
        // One cycle lasts 15 seconds. Train A leaves for the tunnel; 2.5 s later train B comes in
        // and stays 5 s; then B leaves, and 2.5 s later A returns and stays 5 s. The flag is
        // checked only between cycles.
        while (shouldSendTrains)
        {
            if (trainA != null)
            {
                trainATween = trainA.transform.DOLocalMoveY(trainAInTunnelYPos, trainMoveTime).SetEase(Ease.InSine);
            }
            yield return waitFor_2_5_SecondsInstance;

            if (trainB != null)
            {
                trainBTween = trainB.transform.DOLocalMoveY(trainBInStationYPos, trainMoveTime).SetEase(Ease.OutSine);
            }
            yield return waitFor_5_SecondsInstance;

            if (trainB != null) 
            {
                trainBTween = trainB.transform.DOLocalMoveY(trainBInTunnelYPos, trainMoveTime).SetEase(Ease.InSine);
            }
            yield return waitFor_2_5_SecondsInstance;

            if (trainA != null) 
            {
                trainATween = trainA.transform.DOLocalMoveY(trainAInStationYPos, trainMoveTime).SetEase(Ease.OutSine);
            }
            yield return waitFor_5_SecondsInstance;
        }
    }

    private AudioSource SetTrainSound(GameObject train)
    {
        // The sound is fully 3D, fades linearly to silence at 100 units, loops and has no Doppler
        // shift; it does not play until StopTrainSound(false) is called.
        AudioSource newTrainSound = SoundManager.Instance.AddSfxObject(true);
        newTrainSound.transform.SetParent(train.transform);
        newTrainSound.transform.localPosition = Vector3.zero;
        newTrainSound.spatialBlend = 1;
        newTrainSound.rolloffMode = AudioRolloffMode.Linear;
        newTrainSound.maxDistance = 100;
        newTrainSound.dopplerLevel = 0;
        newTrainSound.loop = true;
        newTrainSound.volume = 1;
        newTrainSound.clip = SoundManager.Instance.SoundBank.TrainStation;
        return newTrainSound;
    }

    /// <summary>
    /// A true argument stops both sounds and false starts both; missing sounds are skipped.
    /// </summary>
    private void StopTrainSound(bool shouldStop)
    {
        if (shouldStop)
        {
            if (trainASound != null)
            {
                trainASound.Stop();
            }
            if (trainBSound != null)
            {
                trainBSound.Stop();
            }
        }
        else
        {
            if (trainASound != null)
            {
                trainASound.Play();
            }
            if (trainBSound != null)
            {
                trainBSound.Play();
            }
        }
    }

    private void InitializePeeps()
    {
        if (arePeepsInitialized)
        {
            return;
        }

        // The container starts hidden at the origin and is shown by ResumeTrainMovement.
        peepContainer = new GameObject("peepTrainContainer");
        peepContainer.transform.position = Vector3.zero;
        ActivatePeepsContainer(false);

        thoughtDisplayManager = PeepsThoughtsDisplayManager.Instance;

        // Age is drawn over the number of PeepAge values. Each age then picks a random prefab from
        // its list with Unity's Random, whose integer upper bound is exclusive.
        int numOfAgeEnums = System.Enum.GetValues(typeof(PeepCategory.PeepAge)).Length;
        DemoPeepVariations demoPeepsCollection = ParkManager.currentPark.PeepSpawner.peepVariations;
        GameObject peepObject = null;
        float peepHeight = 0.0f;

        do
        {
            int peepAgeValue = RandomNumberGenerator.Instance.Range(0, numOfAgeEnums);
            switch ((PeepCategory.PeepAge)peepAgeValue)
            {
                case PeepCategory.PeepAge.Kid:
                    peepObject = demoPeepsCollection.peepKids[Random.Range(0, demoPeepsCollection.peepKids.Count)];
                    // Kids get a height of 3 and teens and adults 5; the height is stored on the
                    // peep's component.
                    peepHeight = 3f;
                    break;
                case PeepCategory.PeepAge.Teen:
                    peepObject = demoPeepsCollection.peepTeens[Random.Range(0, demoPeepsCollection.peepTeens.Count)];
                    peepHeight = 5f;
                    break;
                case PeepCategory.PeepAge.Adult:
                    peepObject = demoPeepsCollection.peepAdults[Random.Range(0, demoPeepsCollection.peepAdults.Count)];
                    peepHeight = 5f;
                    break;
            }

            GameObject peep = Instantiate(peepObject, Vector3.zero, Quaternion.identity);
            peep.transform.SetParent(peepContainer.transform, true);

            PeepTrainStationComponent peepComponent = peep.AddComponent<PeepTrainStationComponent>();
            peepComponent.SetupComponent();
            peepComponent.PeepHeight = peepHeight;

            // The check counts container children and runs after each add, so the loop stops once
            // 20 peeps are parented there.
            peeps.Add(peepComponent);

        } while (peepContainer.transform.childCount < NumberOfPeeps);

        arePeepsInitialized = true;
    }

    private void Update()
    {
        // Runs only after park entry, once the peeps exist and while their container is shown.
        if (isParkEntered && arePeepsInitialized && peepContainer.activeSelf)
        {
            peepsNotWalking = 0;
            foreach (var peep in peeps)
            {
                // Every peep moves each frame; idle peeps are counted only after the campaign has
                // ended.
                peep.FollowPath(isTrainStationCampaignActive);
                if (!isTrainStationCampaignActive && !peep.IsWalking)
                {
                    peepsNotWalking++;
                }
            }
            
            // The thought manager decides each frame whether a train thought fires; if one does,
            // it is shown on a single random peep.
            thoughtToShow = thoughtDisplayManager.GetPeepTrainTriggerThought();

            if (thoughtToShow != PeepThoughtEventArgs.ThoughtType.None)
            {
                PeepThoughtEventArgs peepThoughtEvent = new PeepThoughtEventArgs();
                peepThoughtEvent.type = thoughtToShow;

                PeepTrainStationComponent targetPeep = peeps[RandomNumberGenerator.Instance.Range(0, peeps.Count)];
                PeepsThoughtsDisplayManager.Instance.CreatePeepTrainThoughtBubble(targetPeep, peepThoughtEvent);
            }

            // Once the campaign is over and every peep has stopped, the container is hidden until
            // the next resume.
            if (!isTrainStationCampaignActive && peepsNotWalking >= peeps.Count)
            {
                ActivatePeepsContainer(false);
            }
        }
    }

    private void ActivatePeepsContainer(bool isActive)
    {
        // The container exists only after InitializePeeps, so earlier calls do nothing.
        if (peepContainer != null)
        {
            peepContainer.SetActive(isActive);
        }
    }
}
