/*
 * Runs a whack-a-mole minigame while the minigame is in progress. Update spawns a mole into a
 * random free hole once the current spawn delay has passed, as long as fewer than
 * scoreData.moleCount moles are on screen, and it also scrolls two layers of clouds. Each mole's
 * type is drawn from a shuffled bag built from the current bracket's proportions. MiniGamesEvents
 * tell this class when a mole is tapped or finishes its animation, and it then drops that mole
 * from the on-screen list. A tap on a mole with a positive score shortens the spawn delay and the
 * mole duration, but never below their minimums.
 */
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class WhackAMole : MonoBehaviour, IEventObserver
{
    private const float foregroundCloudSpeed = 40.0f;
    private const float backgroundCloudSpeed = 30.0f;
    private const float resetOffset = 6000.0f;

    public enum MoleType
    {
        Good,
        Bad,
        Gold
    }

    [SerializeField] MoleObject[] moles;
    [SerializeField] RectTransform[] cloud1;
    [SerializeField] RectTransform[] cloud2;

    WhackAMoleGameplayData gameplayData;
    WhackAMoleScoreData scoreData;

    List<MoleObject> onScreenMoles = new List<MoleObject>();
    List<int> moleOrder = new List<int>();

    float currentSpawnDelay;
    float currentMoleDuration;
    float nextTime;

    #region MONOBEHAVIOUR

    void Start()
    {
        // Multi-touch stays off while this object exists and is turned back on in OnDestroy.
        InputSystem.MultiTouchEnabled = false;

        gameplayData = MiniGamesDatabase.GetWhackAMoleGameplayData;
        scoreData = MiniGamesDatabase.GetWhackAMoleScoreData(MiniGamesManager.Instance.CurrentMiniGameBracket);

        // Difficulty starts at the database base values, and UpdateGameplayData lowers only these
        // fields, leaving gameplayData unchanged.
        currentSpawnDelay = gameplayData.moleDelay;
        currentMoleDuration = gameplayData.moleDuration;
    }

    void OnDestroy()
    {
        InputSystem.MultiTouchEnabled = true;
    }

    #endregion //MONOBEHAVIOUR

    #region EVENTS_HANDLER

    void OnEnable() { EventSystem.Register(this, typeof(MiniGamesEvents)); }
    void OnDisable() { EventSystem.Unregister(this, typeof(MiniGamesEvents)); }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is MiniGamesEvents)
        {
            switch ((MiniGamesEvents)gameEvent)
            {
                case MiniGamesEvents.OnMoleTapped:
                    if (data is MoleObject)
                    {
                        var mole = (MoleObject)data;
                        RemoveMole(mole);

                        // Only moles with a positive score speed up the game; a tapped mole with a
                        // score of zero or less is removed without changing the difficulty.
                        if (mole.Score > 0)
                            UpdateGameplayData();
                    }
                    break;

                case MiniGamesEvents.OnMoleAnimationFinished:
                    if (data is MoleObject)
                    {
                        var mole = (MoleObject)data;
                        RemoveMole(mole);
                    }
                    break;

                case MiniGamesEvents.ScoreBracketUpdated:
                    // Refreshes the cap on moles shown at once, but the bag in GetNextMole keeps
                    // the old proportions until it runs out.
                    scoreData = MiniGamesDatabase.GetWhackAMoleScoreData(MiniGamesManager.Instance.CurrentMiniGameBracket);
                    break;
            }
        }
    }
    #endregion //EVENTS_HANDLER

    #region CLOUDS

    void Update()
    {
        if (MiniGamesManager.Instance.IsMiniGameInProgress)
        {
            // If no free hole is found, nextTime is not advanced, so a new spawn is tried on the
            // next frame.
            if (Time.time >= nextTime && onScreenMoles.Count < scoreData.moleCount)
            {
                int hole = GetRandomHole();
                if (hole >= 0)
                {
                    int type = GetNextMole();
                    var mole = moles[hole];

                    mole.SetMoleType((MoleType)type);
                    onScreenMoles.Add(mole);
                    mole.ShowMole(currentMoleDuration);

                    nextTime = Time.time + currentSpawnDelay;
                }
            }

            // cloud2 is indexed with cloud1's length, so both arrays must be the same size. Once a
            // cloud's local x passes 0 it jumps back 6000 units; for example, x = 0.5 becomes
            // -5999.5.
            for (int i = 0, l = cloud1.Length; i < l; i++)
            {
                cloud1[i].Translate(foregroundCloudSpeed * Time.deltaTime, 0, 0);
                if (cloud1[i].localPosition.x > 0)
                    cloud1[i].localPosition -= resetOffset * Vector3.right;

                cloud2[i].Translate(backgroundCloudSpeed * Time.deltaTime, 0, 0);
                if (cloud2[i].localPosition.x > 0)
                    cloud2[i].localPosition -= resetOffset * Vector3.right;
            }
        }
    }

    #endregion //CLOUDS

    #region LOGIC

    void RemoveMole(MoleObject mole)
    {
        // Remove does nothing if the mole is not in the list, so a mole reported both as tapped
        // and as finished is removed only once.
        onScreenMoles.Remove(mole);
    }

    void UpdateGameplayData()
    {
        // Example: with a delay of 1.0, a decrease of 0.1 and a minimum of 0.5, the delay reaches
        // 0.5 after five scoring taps and then stays there.
        currentSpawnDelay -= gameplayData.delayDecreaseAmount;
        currentMoleDuration -= gameplayData.moleDurationDecreaseAmount;

        if (currentMoleDuration < gameplayData.moleMinDuration)
            currentMoleDuration = gameplayData.moleMinDuration;

        if (currentSpawnDelay < gameplayData.moleMinDelay)
            currentSpawnDelay = gameplayData.moleMinDelay;
    }

    /// <summary>
    /// Picks up to three random holes and returns -1 if every pick was busy; the same hole can be
    /// picked more than once.
    /// </summary>
    int GetRandomHole()
    {
        int result = -1;
        for (int i = 3; result < 0 && i > 0; i--)
        {
            result = RandomNumberGenerator.Instance.Range(0, moles.Length);

            if (moles[result].IsHoleBusy)
                result = -1;
        }

        return result;
    }

    /// <summary>
    /// Refills the bag with proportions[i] copies of index i, shuffles it, then hands out entries
    /// from the front. For example, {3,1,1} gives 0,0,0,1,2 in random order, which Update casts to
    /// Good, Bad and Gold, and the sixth call rebuilds the bag.
    /// </summary>
    int GetNextMole()
    {
        int result = 0;

        if (moleOrder.Count == 0)
        {
            int bracket = MiniGamesManager.Instance.CurrentMiniGameBracket;

            var proportions = MiniGamesDatabase.GetWhackAMoleScoreData(bracket).mole;
            for (int i = 0, length = proportions.Length; i < length; i++)
                for (int j = 0, count = proportions[i]; j < count; j++)
                    moleOrder.Add(i);

            ListTool.Shuffle(moleOrder);
        }

        result = moleOrder[0];
        moleOrder.RemoveAt(0);

        return result;
    }

    #endregion //LOGIC
}
