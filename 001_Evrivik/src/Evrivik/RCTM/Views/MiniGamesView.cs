/*
 * Runs one timed mini-game session inside a view. On transition in it hides the main camera and
 * moves focus off the HUD. It loads the mini-game prefab from Resources by the current game type
 * and places friend and previous-high-score markers along the score bar. It then starts a
 * countdown coroutine that marks the game in progress once it finishes. While the game is in
 * progress, Update ticks a whole-second timer and stops the game at zero. UpdateView receives
 * either an int score change or an object array that opens the staged result panel. That panel
 * waits for any touch end, signalled through a shared flag, then grants rewards and removes the
 * view. Score, brackets and the progress flag live in MiniGamesManager and are shared with the
 * running game.
 */
namespace Evrivik.RCTM.Views
{
    using Copper.Module.ViewManagerSystem;
    using Copper.Utils;
    using Database;
    using DG.Tweening;
    using GeneratedEnums;
    using GameState;
    using L10N;
    using MemoryManagement;
    using Sound;
    using Social;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Utils;
    using Events;
    using UnityEngine;
    using UnityEngine.UI;
    using Evrivik.RCTM.L10N;
    using Evrivik.RCTM.Utils;

    public class MiniGamesView : BaseView
    {
        /// <summary>
        /// Joined with the current mini-game type's name to form a Resources path, so type Hammer
        /// loads "MiniGames/Hammer".
        /// </summary>
        static readonly string MiniGamesFolder = "MiniGames/";

        /// <summary>
        /// The three digits are shown as they are, while the Go text is a localization key that is
        /// resolved when shown.
        /// </summary>
        static readonly string CounterThree = "3";
        static readonly string CounterTwo = "2";
        static readonly string CounterOne = "1";
        static readonly string CounterGo = "view__minigame__go";

        /// <summary>
        /// Localization keys; the resolved text is followed by a space and the number.
        /// </summary>
        static readonly string ScoreResult = "view__minigame__result_panel_score";
        static readonly string PreviousScoreResult = "view__minigame__result_panel_highscore";

        static readonly string string_x = "x";

        /// <summary>
        /// Static, so every instance shares these and every yield in the coroutines below reuses
        /// the same objects.
        /// </summary>
        static readonly WaitForSeconds waitForSecond = new WaitForSeconds(1f);
        static readonly WaitForSeconds waitFor2Seconds = new WaitForSeconds(2f);
        static readonly WaitForSeconds waitFor3Seconds = new WaitForSeconds(3f);

        /// <summary>
        /// Indexed by the integer value of the current mini-game type, so the order must match that
        /// type's values; a value of 5 or more would throw.
        /// </summary>
        static readonly string[] shortGoals = {
            "view__minigame__shortGoal_whack",
            "view__minigame__shortGoal_hammer",
            "view__minigame__shortGoal_arcade",
            "view__minigame__shortGoal_fortune",
            "view__minigame__shortGoal_watergun"
        };



        [SerializeField]
        Text scoreText;
        [SerializeField]
        Image scoreImage;
        /// <summary>
        /// One light per bracket: UpdateScore enables lights[bracket - 1] when a higher bracket is
        /// reached.
        /// </summary>
        [SerializeField]
        Image[] lights;
        /// <summary>
        /// ShowScorePanel reveals the first CurrentWinningBracket entries, so this needs at least
        /// as many entries as the highest bracket.
        /// </summary>
        [SerializeField]
        CurrencyImageSwapper[] rewards;

        [Space]
        [SerializeField]
        Text timerText;
        [SerializeField]
        Image timerImage;

        [Space]
        [SerializeField]
        RectTransform previousScore;

        [Space]
        [SerializeField]
        RectTransform friendsParent;
        /// <summary>
        /// friends, friendsGroup, friendsIcon and friendsDefaultIcon are parallel arrays; the loops
        /// run to friends.Length, so the others must be at least that long.
        /// </summary>
        [SerializeField]
        RectTransform[] friends;
        [SerializeField]
        GameObject[] friendsGroup;
        [SerializeField]
        Image[] friendsIcon;
        [SerializeField]
        Image[] friendsDefaultIcon;

        [Space]
        [SerializeField]
        Text overlayStartText;
        [SerializeField]
        GameObject overlayStartImage;

        [Space]
        [Header("Overlay Objects")]
        [SerializeField]
        Text overlayEndScoreText;
        [SerializeField]
        Text overlayEndPreviousHighScoreText;
        [SerializeField]
        Text overlayEndHighScoreText;
        [SerializeField]
        Text overlayEndRewardText;
        [SerializeField]
        Text overlayEndNoRewardText;
        [SerializeField]
        Text overlayEndTapText;
        /// <summary>
        /// Root of the result panel; reward prefabs are instantiated under it.
        /// </summary>
        [SerializeField]
        GameObject overlayEndImage;
        [SerializeField]
        Image godRayImage;
        /// <summary>
        /// Only its world position is used, as the origin passed to GiveMiniGameReward.
        /// </summary>
        [SerializeField]
        GameObject overlayFXContainer;

        [Space]
        [SerializeField]
        RectTransform miniGameContent;

        [Header("Prefabs")]
        [SerializeField]
        MiniGamesViewReward rewardPrefab;

        MiniGamesManager miniGamesManager;

        /// <summary>
        /// totalTime is the session length in seconds; changingTime is counted down by Update and
        /// shown in timerText.
        /// </summary>
        int totalTime;
        int changingTime;

        PopAnim overlayPopAnim;

        /// <summary>
        /// Set true by ShowScorePanel at its last stage and cleared by any touch end; the coroutine
        /// polls it every frame.
        /// </summary>
        bool waitForClickCallback;

        /// <summary>
        /// Starts at 0, so the first decrement happens on the first in-progress frame: a 30-second
        /// game shows 29 at once, then one less each second.
        /// </summary>
        float nextTime;


        public override void TransitionIn(ViewTransitionComplete onInComplete)
        {
            ViewManager.Instance.GetStayAliveView<MainHUDView>((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MainHUDView).ViewLostFocus();

            SoundManager.Instance.StopBGMusic();

            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.MiniGameState);
            
            CameraUtils.MainCamera.gameObject.SetActive(false);

            ParkManager.currentParkManager.UnselectCurrentParkEntity();

            // Must be assigned before InitializeView and before Update runs, since both
            // dereference it.
            miniGamesManager = MiniGamesManager.Instance;

            // Both world and UI touch ends release the result panel's tap wait; TransitionOut
            // removes both subscriptions.
            InputSystem.onSingleTouchEnded += OnSingleTouchEndedHandler;
            InputSystem.onUiSingleTouchEnded += OnSingleTouchEndedHandler;

            // Initialization runs before the countdown starts because the coroutine replays
            // overlayPopAnim, which InitializeView fetches.
            InitializeView();

            StartCoroutine(StartMiniGame());

            base.TransitionIn(onInComplete);
        }

        /// <summary>
        /// Undoes TransitionIn: restores the camera, sends the quit-state event, drops the touch
        /// handlers and switches back to the park music.
        /// </summary>
        public override void TransitionOut(ViewTransitionComplete onOutComplete)
        {
            SoundManager.Instance.StopBGMusic();

            CameraUtils.MainCamera.gameObject.SetActive(true);

            EventSystem.Dispatch<GameStateEvent>(GameStateEvent.QuitMiniGameState);

            InputSystem.onSingleTouchEnded -= OnSingleTouchEndedHandler;
            InputSystem.onUiSingleTouchEnded -= OnSingleTouchEndedHandler;

            SoundManager.Instance.SetAllowMultipleConcurrentSoundsPlayingToDefaultValue();

            SoundManager.Instance.PlayBGMusic(SoundManager.Instance.SoundBank.MainParkBGM);

            // Started on CoroutineRunner rather than on this view, so it still runs after the view
            // goes away.
            CoroutineRunner.RunCoroutine(CleanMemory());

            base.TransitionOut(onOutComplete);
        }
        
        /// <summary>
        /// Waits one frame before calling MemoryCleaner.
        /// </summary>
        IEnumerator CleanMemory()
        {
            yield return null;
            
            MemoryCleaner.CleanMemory();
        }

        /// <summary>
        /// An int is a score change for UpdateScore. An object[] must hold at least two elements:
        /// [0] the previous high score (0 if not an int) and [1] the reward dictionary (empty if
        /// not that type). Any other data is ignored.
        /// </summary>
        public override void UpdateView(object data)
        {
            if (data is Int32)
            {
                UpdateScore((Int32)data);
            }
            else if (data is object[])
            {
                object[] dataArray = (object[])data;

                int previousScore = 0;

                if (dataArray[0] is Int32)
                {
                    previousScore = (Int32)dataArray[0];
                }

                Dictionary<CurrencyTypeEnum, int> rewardDict = new Dictionary<CurrencyTypeEnum, int>();

                if (dataArray[1] is Dictionary<CurrencyTypeEnum, int>)
                {
                    rewardDict = (Dictionary<CurrencyTypeEnum, int>)dataArray[1];
                }
                
                // Runs on CoroutineRunner; the coroutine itself removes this view when it ends.
                CoroutineRunner.RunCoroutine(ShowScorePanel(previousScore, rewardDict));
            }
        }

        /// <summary>
        /// Counts down once per second, but only while the manager reports the game in progress.
        /// </summary>
        void Update()
        {
            if (miniGamesManager.IsMiniGameInProgress && Time.time >= nextTime)
            {
                changingTime--;

                // At zero the count is clamped and the game is stopped; every type except Hammer
                // is also finalized here.
                if (changingTime <= 0)
                {
                    changingTime = 0;

                    miniGamesManager.StopMiniGame();

                    if (miniGamesManager.CurrentMiniGame != MiniGamesManager.MiniGameType.Hammer)
                    {
                        miniGamesManager.FinalizeMiniGame();
                    }
                }

                timerText.text = changingTime.ToString();

                // The time-up sound plays once, when the display reaches 3.
                if (changingTime == 3)
                {
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CommonTimeUp);
                }

                // The next tick is scheduled one second after this frame rather than after the
                // previous target, so frame delays add up over the session.
                nextTime = Time.time + 1;
            }
        }



        void InitializeView()
        {
            var minigameGO = Resources.Load<GameObject>(MiniGamesFolder + miniGamesManager.CurrentMiniGame);

            // If no prefab exists at that path, the view still runs with no game content.
            if (minigameGO != null)
            {
                minigameGO = Instantiate(minigameGO);
                minigameGO.transform.SetParent(miniGameContent, false);
            }            

            totalTime = miniGamesManager.GetMiniGameTime();
            changingTime = totalTime;
            timerText.text = totalTime.ToString();
            // The fill starts empty; StartMiniGame fills it over totalTime once play begins.
            timerImage.fillAmount = 0;

            scoreText.text = miniGamesManager.CurrentMiniGameScore.ToString();
            scoreImage.fillAmount = 0;

            overlayStartImage.SetActive(true);

            overlayStartText.text = Localization.Instance.GetLocalizedString(shortGoals[(int)miniGamesManager.CurrentMiniGame]);
            // This PopAnim is replayed for each countdown step.
            overlayPopAnim = overlayStartText.GetComponent<PopAnim>();

            InitializeFriends();
        }

        /// <summary>
        /// With Facebook connected, keeps friends who have a score for this game, sorts them
        /// highest first and places the top friends.Length markers at a height matching each
        /// clamped score. Empty slots get a random height in their quarter band and are hidden.
        /// Both paths end by placing the previous-score marker.
        /// </summary>
        void InitializeFriends()
        {
            if (SocialPlatformsManager.Instance.IsFacebookConnected())
            {
                int miniGameIndex = (int)miniGamesManager.CurrentMiniGame;

                List<FriendInfo> newFriendList = SocialPlatformsManager.Instance.GetFriendsList();
                List<FriendInfo> gameFriendList = new List<FriendInfo>();

                foreach (var item in newFriendList)
                {
                    // A friend qualifies only if their score list has an entry at this game's
                    // index.
                    if (item.MiniGamesScore != null && item.MiniGamesScore.Count > miniGameIndex)
                    {
                        gameFriendList.Add(item);
                    }
                }

                if (gameFriendList.Count > 0)
                {
                    gameFriendList.Sort((x, y) => y.MiniGamesScore[miniGameIndex].CompareTo(x.MiniGamesScore[miniGameIndex]));

                    float height = friendsParent.GetHeight();
                    // Each empty slot i gets a random height within its quarter band: with height
                    // 400, slot 1 lands between 100 and 200.
                    float spaceDiv = height / 4f;
                    float randomHeight = 0f;

                    for (int i = 0, count = friends.Length; i < count; i++)
                    {
                        if (gameFriendList.Count > i)
                        {
                            int score = gameFriendList[i].MiniGamesScore[miniGameIndex];

                            // Scores above the maximum are clamped so the marker goes no higher
                            // than the maximum score's position.
                            if (score > miniGamesManager.GetMiniGameMaxScore())
                            {
                                score = miniGamesManager.GetMiniGameMaxScore();
                            }

                            int startBracket = miniGamesManager.GetMiniGameBracket(score);

                            // The height is the parent height times the fill fraction the manager
                            // returns for the score within its bracket.
                            randomHeight = height * miniGamesManager.GetFillAmountPercentage(startBracket, score);

                            Vector3 pos = friends[i].anchoredPosition3D;
                            friends[i].anchoredPosition3D = new Vector3(pos.x, randomHeight, pos.z);

                            friendsDefaultIcon[i].enabled = false;
                            friendsIcon[i].sprite = gameFriendList[i].GetProfilePictureSprite();
                            friendsGroup[i].SetActive(true);
                        }
                        else
                        {
                            randomHeight = RandomNumberGenerator.Instance.Range(spaceDiv * i, spaceDiv * (i + 1));

                            Vector3 pos = friends[i].anchoredPosition3D;
                            friends[i].anchoredPosition3D = new Vector3(pos.x, randomHeight, pos.z);

                            friendsDefaultIcon[i].enabled = true;
                            friendsGroup[i].SetActive(false);
                        }

                        // Each slot becomes the first sibling in turn, so later slots draw behind
                        // earlier ones and the top-ranked friend renders on top.
                        friends[i].SetAsFirstSibling();
                    }
                }
                else
                {
                    InitializeDefaultFriends();
                }
            }
            else
            {
                InitializeDefaultFriends();
            }

            InitializePreviousScore();
        }

        /// <summary>
        /// Used when Facebook is not connected or no friend has a score: every slot is hidden with
        /// the default icon enabled, at a random height in its quarter band.
        /// </summary>
        void InitializeDefaultFriends()
        {
            float height = friendsParent.GetHeight();
            float spaceDiv = height / 4f;
            float randomHeight = 0f;

            for (int i = 0, count = friends.Length; i < count; i++)
            {
                randomHeight = RandomNumberGenerator.Instance.Range(spaceDiv * i, spaceDiv * (i + 1));

                Vector3 pos = friends[i].anchoredPosition3D;
                friends[i].anchoredPosition3D = new Vector3(pos.x, randomHeight, pos.z);

                friendsDefaultIcon[i].enabled = true;
                friendsGroup[i].SetActive(false);
            }
        }

        void InitializePreviousScore()
        {
            int previousHighScore = miniGamesManager.GetMiniGameDataPerType(miniGamesManager.CurrentMiniGame).currentHighScore;

            // A high score of 0 counts as no previous score, so the marker is hidden.
            if (previousHighScore == 0)
            {
                previousScore.gameObject.SetActive(false);
            }
            else
            {
                float height = friendsParent.GetHeight();

                if (previousHighScore > miniGamesManager.GetMiniGameMaxScore())
                {
                    previousHighScore = miniGamesManager.GetMiniGameMaxScore();
                }

                int startBracket = miniGamesManager.GetMiniGameBracket(previousHighScore);

                float randomHeight = height * miniGamesManager.GetFillAmountPercentage(startBracket, previousHighScore);

                Vector3 pos = previousScore.anchoredPosition3D;
                previousScore.anchoredPosition3D = new Vector3(pos.x, randomHeight, pos.z);
            }
        }

        
        /// <summary>
        /// Removing the view triggers TransitionOut, which restores the camera, input and music.
        /// </summary>
        public void UI_CloseView()
        {
            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MiniGameView);
        }

        /// <summary>
        /// Shows the goal text for three seconds, then 3, 2, 1 and Go one second apart, then hides
        /// the overlay and starts play.
        /// </summary>
        IEnumerator StartMiniGame()
        {
            yield return waitFor3Seconds;

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CommonCountDown);

            overlayStartText.text = CounterThree;
            overlayPopAnim.Replay();
            yield return waitForSecond;

            overlayStartText.text = CounterTwo;
            overlayPopAnim.Replay();
            yield return waitForSecond;

            overlayStartText.text = CounterOne;
            overlayPopAnim.Replay();
            yield return waitForSecond;

            overlayStartText.text = Localization.Instance.GetLocalizedString(CounterGo);
            overlayPopAnim.Replay();
            yield return waitForSecond;

            overlayStartImage.SetActive(false);

            // This flag enables Update's countdown and lets UpdateScore accept points.
            miniGamesManager.IsMiniGameInProgress = true;

            EventSystem.Dispatch<MiniGamesEvents>(MiniGamesEvents.OnMiniGameStarted);

            SoundManager.Instance.PlayBGMusic(miniGamesManager.GetMiniGameBackgroundMusic());



            float startValue = 0f;
            float endValue = 1f;

            float timeElapsed = 0f;

            // Fills the timer image linearly: with totalTime 30, the fill is 0.5 after 15 seconds.
            // This runs separately from Update's whole-second count, and with totalTime 0 the loop
            // is skipped.
            while (timeElapsed < totalTime)
            {
                timeElapsed += Time.deltaTime;

                float newXp = Mathf.Lerp(startValue, endValue, timeElapsed / totalTime);

                timerImage.fillAmount = newXp;

                yield return null;
            }
        }

        /// <summary>
        /// Reveals the results in timed stages: bracket rewards, score, high-score comparison,
        /// reward list, then a tap prompt. After a tap it stops the effects, grants the rewards and
        /// closes the view.
        /// </summary>
        IEnumerator ShowScorePanel(int previousScore, Dictionary<CurrencyTypeEnum, int> rewardDict)
        {
            overlayEndScoreText.gameObject.SetActive(false);
            overlayEndPreviousHighScoreText.gameObject.SetActive(false);
            overlayEndHighScoreText.gameObject.SetActive(false);
            overlayEndNoRewardText.gameObject.SetActive(false);
            overlayEndTapText.gameObject.SetActive(false);

            overlayEndImage.SetActive(true);

            godRayImage.enabled = true;
            // The god rays turn 360 degrees every 60 seconds and loop forever until t.Kill below.
            Tweener t = godRayImage.transform.DORotate(new Vector3(0f, 0f, 360f), 60f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);



            yield return waitForSecond;



            List<MiniGameRewardsData> miniGameRewardsList = MiniGamesDatabase.GetMiniGameRewardsData();

            // Reveals one reward icon per bracket reached, one per second, with each type taken by
            // index from the rewards data list.
            for (int i = 0, count = miniGamesManager.CurrentWinningBracket; i < count; i++)
            {
                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

                rewards[i].gameObject.SetActive(true);

                rewards[i].Initialize(miniGameRewardsList[i].rewardType);

                yield return waitForSecond;
            }

            overlayEndScoreText.text = Localization.Instance.GetLocalizedString(ScoreResult) + " " + miniGamesManager.CurrentMiniGameScore;
            overlayEndScoreText.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CasinoReward);

            yield return waitFor2Seconds;



            // A previous score of 0 skips the comparison. With a previous score of 80, a score of
            // 95 shows the new-high text, while a score of 80 shows the previous score because the
            // check is strictly greater.
            if (previousScore > 0)
            {
                if (miniGamesManager.CurrentMiniGameScore > previousScore)
                {
                    CelebrationManager.celebrationFXManager.PlayConfetti();

                    overlayEndHighScoreText.gameObject.SetActive(true);
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.LevelUp);
                }
                else
                {
                    overlayEndPreviousHighScoreText.text = Localization.Instance.GetLocalizedString(PreviousScoreResult) + " " + previousScore;
                    overlayEndPreviousHighScoreText.gameObject.SetActive(true);
                    SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);
                }

                yield return waitFor2Seconds;
            }



            // Confetti and a reward entry for each currency in the dictionary; an empty dictionary
            // shows the no-reward text instead.
            if (rewardDict.Count > 0)
            {
                CelebrationManager.celebrationFXManager.PlayConfetti();

                foreach (var reward in rewardDict)
                {
                    MiniGamesViewReward newReward = Instantiate(rewardPrefab, overlayEndImage.transform);

                    newReward.Initialize(reward.Key, reward.Value);

                    // Instantiate appends the reward as the last child, and this moves it one
                    // place earlier, just before the child that was last.
                    newReward.transform.SetSiblingIndex(newReward.transform.GetSiblingIndex() - 1);
                }                
            }
            else
            {
                overlayEndNoRewardText.gameObject.SetActive(true);
            }

            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

            yield return waitFor2Seconds;



            overlayEndTapText.gameObject.SetActive(true);
            SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.StatsPopIn);

            // Holds the panel until OnSingleTouchEndedHandler clears the flag.
            waitForClickCallback = true;

            while (waitForClickCallback)
            {
                yield return null;
            }

            CelebrationManager.celebrationFXManager.StopConfetti();
            
            CelebrationManager.celebrationFXManager.ClearConfetti();

            t.Kill(false);

            // Rewards are granted only after the tap, with effects starting at the FX container's
            // position.
            miniGamesManager.GiveMiniGameReward(rewardDict, overlayFXContainer.transform.position);

            ViewManager.Instance.RemoveView((int)Evrivik.RCTM.GeneratedEnums.ViewEnum.MiniGameView);
        }

        /// <summary>
        /// Ignored while no game is in progress, which covers the countdown and the time after the
        /// game stops. Otherwise it adds the change and floors the total at 0, so 5 plus -8 gives
        /// 0.
        /// </summary>
        void UpdateScore(int score)
        {
            if (!miniGamesManager.IsMiniGameInProgress)
            {
                return;
            }

            miniGamesManager.CurrentMiniGameScore += score;

            if (miniGamesManager.CurrentMiniGameScore < 0)
            {
                miniGamesManager.CurrentMiniGameScore = 0;
            }

            scoreText.text = miniGamesManager.CurrentMiniGameScore.ToString();
            scoreImage.fillAmount = miniGamesManager.GetScoreFillAmount();

            // Only the newly reached bracket's light turns on: going from winning bracket 1 to
            // bracket 3 enables lights[2] but not lights[1].
            if (miniGamesManager.CurrentWinningBracket < miniGamesManager.CurrentMiniGameBracket)
            {
                miniGamesManager.CurrentWinningBracket = miniGamesManager.CurrentMiniGameBracket;

                lights[miniGamesManager.CurrentWinningBracket - 1].enabled = true;

                SoundManager.Instance.PlaySoundFX(SoundManager.Instance.SoundBank.CommonNewBracket);
            }
        }

        /// <summary>
        /// The touch position is ignored; any touch end releases the wait.
        /// </summary>
        void OnSingleTouchEndedHandler(Vector2 currentPosition)
        {
            waitForClickCallback = false;
        }
    }
}
