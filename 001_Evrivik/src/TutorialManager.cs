/*
 * Tracks which tutorial steps and sequences the player has finished, picks the tutorial step to
 * show when a trigger string arrives, and drives the tutorial view through those steps. A lazily
 * created singleton loads a table of step records keyed by (sequence, step) and a save record. It
 * then listens for game-state and tutorial events. A trigger string is looked up in the table and
 * either started at once or queued until the park is entered, and a coroutine replays queued
 * triggers one at a time while no sequence runs. Finishing a step records it, marks the sequence
 * complete once its highest step is recorded, schedules a save for the next frame, sends
 * analytics, and then either runs the next step or dispatches the trigger that starts a follow-up
 * sequence.
 */
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.DataManager;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Observer of GameStateEvent and TutorialEvent. The static currentSequence is nonzero while a
/// sequence runs, and most decisions about starting a step check it.
/// </summary>
public class TutorialManager : IEventObserver
{
	/// <summary>
	/// The start reward of the running tutorial sequence; 0 when it gives none.
	/// </summary>
	public static int batbucksReward;

	/// <summary>
	/// Localization key of the message shown when a save is requested before loading; the next
	/// string is the context passed along with it to CloseGame.
	/// </summary>
	private static readonly string error_save_before_load = "error_save_before_load";
	private static readonly string TutorialManager_SaveTutorial = "TutorialManager:SaveTutorial";

	/// <summary>
	/// Name of the database table that LoadTutorialDatabase reads.
	/// </summary>
	private static readonly string TutorialSequence = "TutorialSequence";
	/// <summary>
	/// Keys of the analytics event sent when a step is skipped.
	/// </summary>
	private static readonly string step = "step";
	private static readonly string sequence = "sequence";
	/// <summary>
	/// triggerId values that make GetNextStep jump ahead by more than one step.
	/// </summary>
	private static readonly string WaitTestCoaster = "WaitTestCoaster";
	private static readonly string SkipOptionalStepsWhenOwnAllColors = "SkipOptionalStepsWhenOwnAllColors";
	private static readonly string Sequence = "Sequence";

	/// <summary>
	/// Trigger strings for the coaster sequences; they are queued on park entry or dispatched when
	/// 8001 or 8002 completes.
	/// </summary>
	private static readonly string StationPlacement = "StationPlacement";
	private static readonly string Pack_Tutorial_07 = "Pack_Tutorial_07";

	/// <summary>
	/// Trigger strings of the first-run sequences; on park entry they are queued in the order
	/// HandleEvent adds them, and FinishStep dispatches them as each sequence completes.
	/// </summary>
	private static readonly string PathConnection = "PathConnection";
	private static readonly string PlaceMerryGoRound = "PlaceMerryGoRound";
	private static readonly string CoinCollection = "CoinCollection";
	private static readonly string ClaimPathMission = "ClaimPathMission";
	private static readonly string PeepsNeed = "PeepsNeed";
	private static readonly string ClaimCollectMission = "ClaimCollectMission";
	private static readonly string BathroomPlacement = "BathroomPlacement";
	private static readonly string FirstTutorialEnd = "FirstTutorialEnd";

	private static readonly string SetCoaster = "SetCoaster";

	private static readonly string HowToOpenAPack = "HowToOpenAPack";
	private static readonly string LastNodeSelected = "LastNodeSelected";
	private static readonly string NodeSelected = "NodeSelected";
	private static readonly string GameStart = "GameStart";
	private static readonly string FinishOpenPack = "FinishOpenPack";

	private static readonly string Pack_Tutorial_01 = "Pack_Tutorial_01";

	private static readonly string LevelUpForCoaster = "LevelUpForCoaster";

	private static readonly string Utilities_Collector = "Utilities_Collector";

	/// <summary>
	/// Trigger strings waiting for DelayTriggerSequence to replay. Entries are added on park entry
	/// and whenever a trigger arrives before the park is loaded.
	/// </summary>
	private List<string> delayTriggerSequence = new List<string>();
	/// <summary>
	/// Tags found in element 0 of an object[] TutorialEvent payload; each one updates a field or
	/// counter on TutorialView.
	/// </summary>
	private const string string_CoasterExitCoaster = "CoasterExitCoaster";
	private const string string_CoasterTrackIsClosed = "CoasterTrackIsClosed";
	private const string string_CoasterTooLongCoaster = "CoasterTooLongCoaster";
	private const string string_CoasterTestCoaster = "CoasterTestCoaster";
	private const string string_CoasterValidateCoaster = "CoasterValidateCoaster";
	private const string string_CoasterInsertMenu = "CoasterInsertMenu";
	private const string string_ChangeNodeHeight = "ChangeNodeHeight";
	private const string string_ChangeNodeAngle = "ChangeNodeAngle";
	private const string string_ChangeNodePosition = "ChangeNodePosition";
	private const string string_RotateCamera = "RotateCamera";
	private const string string_ZoomCamera = "ZoomCamera";
	private const string string_MoveCamera = "MoveCamera";
	private const string string_LastTapEntity = "LastTapEntity";
	private const string string_IsPlacementValid = "IsPlacementValid";
	private const string string_LastHoldEntity = "LastHoldEntity";
	private const string string_LastDestinationPosition = "LastDestinationPosition";

	/// <summary>
	/// Sequence id of the running tutorial, with 0 meaning none. RunStep sets it, and FinishStep
	/// resets it when the sequence completes or is skipped.
	/// </summary>
	public static int currentSequence;

	/// <summary>
	/// Sequence ids counted as complete. IsStepFinished treats every step of a listed sequence as
	/// done.
	/// </summary>
	public List<int> finishedTutorialSeq = new List<int>();
	/// <summary>
	/// Recorded (sequence, step) pairs. LoadTutorial rebuilds them from the save's parallel seq and
	/// step arrays.
	/// </summary>
	public List<KeyValuePair<int, int>> finishedTutorialSeqStep = new List<KeyValuePair<int, int>>();

	/// <summary>
	/// The step on screen now, or null. lastTuto keeps the last started step after currentTuto is
	/// cleared, and GetTutorialByTrigger uses it to accept only the step that directly follows.
	/// </summary>
	public TutorialSequenceData currentTuto = null;
	public TutorialSequenceData lastTuto = null;
	/// <summary>
	/// Set by the first ParkEntered event. Until then, triggers whose step is not in ParkHub
	/// context are queued instead of started.
	/// </summary>
	private bool parkLoaded;
	private static TutorialManager instance = null;
	public bool isLoaded;

	/// <summary>
	/// True while a LateSave coroutine is pending, so that several save requests in one frame
	/// collapse into a single write.
	/// </summary>
	private bool needLateSave = false;
	/// <summary>
	/// Step table keyed by (sequence, step), filled by LoadTutorialDatabase. GetTutorial reads it
	/// without a null check, so the table must be loaded before any step lookup.
	/// </summary>
	[NonSerialized]
	public static Dictionary<KeyValuePair<int, int>, TutorialSequenceData> tutorialDatabase = null;

	/// <summary>
	/// Handles kept so that Dispose can stop these coroutines.
	/// </summary>
	private IEnumerator delayTriggerSequenceCoroutine;
	private IEnumerator delayedRunStepCoroutine = null;

	/// <summary>
	/// Registers for both event types. The GameStateEvent registration is dropped again when the
	/// first ParkEntered event arrives.
	/// </summary>
	private TutorialManager()
	{
		EventSystem.Register(this, new Type[] { typeof(GameStateEvent) });
		EventSystem.Register(this, new Type[] { typeof(TutorialEvent) });
	}

	/// <summary>
	/// Builds the instance on first access. After Dispose clears it, the next access builds a fresh
	/// one that registers again and starts unloaded.
	/// </summary>
	public static TutorialManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new TutorialManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Stops the pending coroutines, unregisters from TutorialEvent and clears the static instance
	/// and isLoaded, so the next Instance access starts from scratch.
	/// </summary>
	public void Dispose()
	{
		if (delayTriggerSequenceCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(this.delayTriggerSequenceCoroutine);
		}
		if (delayedRunStepCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(this.delayedRunStepCoroutine);
		}
		EventSystem.Unregister(this, new Type[]
		{
			typeof(TutorialEvent)
		});
		instance = null;
		isLoaded = false;
	}

	/// <summary>
	/// Resets currentSequence to 0, then rebuilds the step table and reads the save. Does nothing
	/// once loaded.
	/// </summary>
	public void Load()
	{
		if (isLoaded)
			return;
		currentSequence = 0;
		LoadTutorialDatabase();
		LoadTutorial();
	}

	/// <summary>
	/// Calling before LoadTutorial closes the game with a localized error. Otherwise at most one
	/// LateSave is pending at a time: three FinishStep calls in the same frame give one write.
	/// </summary>
	public void SaveTutorial()
	{
		if (!isLoaded)
		{
			SystemManager.Instance.CloseGame(Localization.Instance.GetLocalizedString(error_save_before_load), TutorialManager_SaveTutorial);
			return;
		}
		if (!needLateSave)
		{
			needLateSave = true;
			CoroutineRunner.RunCoroutine(LateSave());
		}
	}

	/// <summary>
	/// Waits one frame, then writes the current lists. The flag is cleared before the write, so a
	/// request made after this point starts a new coroutine.
	/// </summary>
	private IEnumerator LateSave()
	{
		yield return null;
		if (needLateSave)
		{
			needLateSave = false;
			SaveData<TutorialManager, TutorialSaveData>.CreateSaveDataObject(this).Save();
		}
	}

	/// <summary>
	/// isLoaded is set before reading, so a missing save still counts as loaded. In that case the
	/// method returns early and the in-memory lists stay as they are.
	/// </summary>
	public void LoadTutorial()
	{
		if (isLoaded)
			return;
		isLoaded = true;
		TutorialSaveData tutorialSaveData = SaveData<TutorialManager, TutorialSaveData>.LoadSaveData(false, null);

		if (tutorialSaveData == null)
			return;
		bool isNewSaveData = true;

		// Records whether sequence 1 was already marked in memory before the list is replaced, so
		// that the mark survives the reload.
		bool findSequence1 = finishedTutorialSeq.Contains(1);
		finishedTutorialSeq.Clear();

		// When the save has no finishedTutorialSeq, isNewSaveData stays true and completed
		// sequences are derived from the step pairs below.
		if (tutorialSaveData.finishedTutorialSeq != null)
		{
			finishedTutorialSeq.AddRange(tutorialSaveData.finishedTutorialSeq);
			isNewSaveData = false;
		}
		if (findSequence1)
		{
			if (!finishedTutorialSeq.Contains(1))
				finishedTutorialSeq.Add(1);
		}

		finishedTutorialSeqStep = new List<KeyValuePair<int, int>>();
		// seq and step are parallel arrays: pair i is (seq[i], step[i]), so step must be at least
		// as long as seq.
		for (int i = 0, c = tutorialSaveData.seq.Length; i < c; i++)
		{
			finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(tutorialSaveData.seq[i], tutorialSaveData.step[i]));
		}

		if (isNewSaveData)
		{
			// Any sequence with at least one recorded step counts as complete here. For example,
			// pairs (1001,1), (1001,2) and (8,1) give [1001, 8].
			for (int i = 0, c = finishedTutorialSeqStep.Count; i < c; i++)
			{
				var seq = finishedTutorialSeqStep[i].Key;
				if (!finishedTutorialSeq.Contains(seq))
				{
					finishedTutorialSeq.Add(seq);
				}
			}
		}

		// Either 1 or 1008 marks the whole first-run group as complete through
		// ForceCompleteSequence1.
		if (finishedTutorialSeq.Contains(1) || finishedTutorialSeq.Contains(1008))
		{
			ForceCompleteSequence1();
		}
		// A recorded step 3 of 8003 is enough to mark 8003 complete.
		if (this.IsStepFinished(8003, 3) && !finishedTutorialSeq.Contains(8003))
		{
			finishedTutorialSeq.Add(8003);
		}
		//Complete Sequence for coaster if needed
		if (finishedTutorialSeq.Contains(8) || finishedTutorialSeq.Contains(8003))
		{
			// Completing 8 or 8003 fills in 8001, 8002, 80022 and 8003. Each is added only if
			// absent.
			if (!finishedTutorialSeq.Contains(8001))
			{
				finishedTutorialSeq.Add(8001);
			}
			if (!finishedTutorialSeq.Contains(8002))
			{
				finishedTutorialSeq.Add(8002);
			}
			if (!finishedTutorialSeq.Contains(80022))
			{
				finishedTutorialSeq.Add(80022);
			}
			if (!finishedTutorialSeq.Contains(8003))
			{
				finishedTutorialSeq.Add(8003);
			}
		}
	}

	/// <summary>
	/// Loads first if needed. Checks 1001, not 1.
	/// </summary>
	public static bool IsSequence1Completed()
	{
		Instance.Load();
		return Instance.IsSequenceCompleted(1001);
	}

	/// <summary>
	/// Adds the twelve ids 1, 1001–1008, 10032, 10042 and 10052, skipping any already present. It
	/// does not record steps or schedule a save.
	/// </summary>
	public static void ForceCompleteSequence1()
	{
		if (!Instance.finishedTutorialSeq.Contains(1))
			Instance.finishedTutorialSeq.Add(1);
		if (!Instance.finishedTutorialSeq.Contains(1001))
			Instance.finishedTutorialSeq.Add(1001);
		if (!Instance.finishedTutorialSeq.Contains(1002))
			Instance.finishedTutorialSeq.Add(1002);
		if (!Instance.finishedTutorialSeq.Contains(1003))
			Instance.finishedTutorialSeq.Add(1003);
		if (!Instance.finishedTutorialSeq.Contains(10032))
			Instance.finishedTutorialSeq.Add(10032);
		if (!Instance.finishedTutorialSeq.Contains(1004))
			Instance.finishedTutorialSeq.Add(1004);
		if (!Instance.finishedTutorialSeq.Contains(10042))
			Instance.finishedTutorialSeq.Add(10042);
		if (!Instance.finishedTutorialSeq.Contains(1005))
			Instance.finishedTutorialSeq.Add(1005);
		if (!Instance.finishedTutorialSeq.Contains(10052))
			Instance.finishedTutorialSeq.Add(10052);
		if (!Instance.finishedTutorialSeq.Contains(1006))
			Instance.finishedTutorialSeq.Add(1006);
		if (!Instance.finishedTutorialSeq.Contains(1007))
			Instance.finishedTutorialSeq.Add(1007);
		if (!Instance.finishedTutorialSeq.Contains(1008))
			Instance.finishedTutorialSeq.Add(1008);
	}

	/// <summary>
	/// Appends without checking for presence. Repeats do not change any result, because every
	/// reader uses Contains.
	/// </summary>
	public static void ForceCompleteSequence(int sequence)
	{
		Instance.finishedTutorialSeq.Add(sequence);
	}

	/// <summary>
	/// Reads the TutorialSequence rows for GameStatus.MainPark. Dictionary.Add throws on a repeated
	/// key, so each (sequence, step) pair must occur only once in the table.
	/// </summary>
	public static void LoadTutorialDatabase()
	{
		var list = GameDataManager.GetListFromDatabase<TutorialSequenceData>(TutorialSequence, true, GameStatus.MainPark);
		tutorialDatabase = new Dictionary<KeyValuePair<int, int>, TutorialSequenceData>();
		for (int i = 0, c = list.Count; i < c; i++)
		{
			var element = list[i];
			tutorialDatabase.Add(new KeyValuePair<int, int>(element.sequence, element.step), element);
		}
	}

	/// <summary>
	/// Returns null when the table has no row for the pair.
	/// </summary>
	public static TutorialSequenceData GetTutorial(int seq, int step)
	{
		TutorialSequenceData tuto;
		if (tutorialDatabase.TryGetValue(new KeyValuePair<int, int>(seq, step), out tuto))
		{
			return tuto;
		}
		return null;
	}

	/// <summary>
	/// A completed sequence counts every step as finished, even steps never recorded. Otherwise the
	/// recorded pairs are searched one by one.
	/// </summary>
	public bool IsStepFinished(int seq, int step)
	{
		if (finishedTutorialSeq.Contains(seq))
			return true;
		for (int i = 0, c = finishedTutorialSeqStep.Count; i < c; i++)
		{
			if (finishedTutorialSeqStep[i].Key == seq)
			{
				if (finishedTutorialSeqStep[i].Value == step)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Walks backward so that RemoveAt does not shift entries not yet visited. GetTutorialByTrigger
	/// calls it before restarting a sequence at step 1, so old step records no longer count.
	/// </summary>
	public void RemoveStep(int seq)
	{
		for (int i = finishedTutorialSeqStep.Count - 1; i >= 0; i--)
		{
			if (finishedTutorialSeqStep[i].Key == seq)
			{
				finishedTutorialSeqStep.RemoveAt(i);
			}
		}
	}

	public bool IsSequenceCompleted(int seq)
	{
		return finishedTutorialSeq.Contains(seq);
	}

	/// <summary>
	/// The sequence whose first step is started by sequenceTrigger; false when the table has none.
	/// </summary>
	public bool IsSequenceCompleted(string sequenceTrigger)
	{
		// Dictionary enumeration order is not defined, so if several step-1 rows share a trigger,
		// whichever is met first decides the result.
		if (tutorialDatabase != null)
		{
			foreach (var element in tutorialDatabase)
			{
				if (element.Value.step == 1 && element.Value.sequenceTrigger == sequenceTrigger)
				{
					return IsSequenceCompleted(element.Value.sequence);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns a row in one of two cases. First, a step-1 row when no sequence runs, the sequence
	/// is not complete, and the player meets triggerLevel (0 means no limit) or takes the 8001
	/// exception of level 4 or higher with Pack_Tutorial_07 owned. Second, a later row of the
	/// running sequence that is exactly lastTuto.step + 1 and not yet recorded. Example: with
	/// lastTuto at (1003,2), a trigger on row (1003,3) returns it, while a trigger on row (1003,4)
	/// is ignored.
	/// </summary>
	public static TutorialSequenceData GetTutorialByTrigger(string sequenceTrigger)
	{
		if (!string.IsNullOrEmpty(sequenceTrigger) && tutorialDatabase != null)
		{
			foreach (var element in tutorialDatabase)
			{
				if (element.Value.sequenceTrigger == sequenceTrigger)
				{
					if ((element.Value.step == 1 && !Instance.IsInSequence && !Instance.IsSequenceCompleted(element.Value.sequence)))
					{
						if (element.Value.triggerLevel == 0 || Account.Instance.PlayerLevel >= element.Value.triggerLevel ||
							(element.Value.sequence == 8001 && element.Value.step == 1 && Account.Instance.PlayerLevel >= 4 && CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07)))
						{
							// Clears the sequence's earlier step records so that progress through
							// the restarted sequence is judged from scratch.
							Instance.RemoveStep(element.Value.sequence);
							return element.Value;
						}
					}
					if ((element.Value.step > 1 && Instance.IsInSequence && !Instance.IsStepFinished(element.Value.sequence, element.Value.step))
						&& Instance.lastTuto != null && Instance.lastTuto.sequence == element.Value.sequence && Instance.lastTuto.step + 1 == element.Value.step)
					{
						return element.Value;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Chooses the step offset from triggerId: +3 for WaitTestCoaster, +2 for SkipNextWhenNeeded at
	/// level 20 or higher, +3 for SkipOptionalStepsWhenOwnAllColors when IsColorPackAllowed(false)
	/// is false, and +1 otherwise. For example, step (8,2) with WaitTestCoaster leads to (8,5). A
	/// step that has its own sequenceTrigger is not returned, because it starts from that trigger
	/// instead.
	/// </summary>
	public static TutorialSequenceData GetNextStep(TutorialSequenceData tuto)
	{
		TutorialSequenceData nextStep = null;
		if (tuto.triggerId == WaitTestCoaster)
		{
			nextStep = GetTutorial(tuto.sequence, tuto.step + 3);
		}
		else if (tuto.triggerId == "SkipNextWhenNeeded" && Account.Instance.PlayerLevel >= 20)
		{
			nextStep = GetTutorial(tuto.sequence, tuto.step + 2);
		}
		else if (tuto.triggerId == SkipOptionalStepsWhenOwnAllColors && !Shop.Instance.IsColorPackAllowed(false))
		{
			// This branch returns at once and skips the sequenceTrigger check below.
			return GetTutorial(tuto.sequence, tuto.step + 3);
		}
		else
		{
			nextStep = GetTutorial(tuto.sequence, tuto.step + 1);
		}

		if (nextStep != null)
		{
			if (nextStep.sequenceTrigger == null || nextStep.sequenceTrigger == string.Empty)
			{
				return nextStep;
			}
		}
		return null;
	}

	/// <summary>
	/// True only while a step is shown. IsInSequence stays true between steps of the same sequence.
	/// </summary>
	public bool IsInStep
	{
		get { return currentTuto != null; }
	}

	public bool IsInSequence
	{
		get { return currentSequence != 0; }
	}


	/// <summary>
	/// Handles a ParkEntered GameStateEvent once, then TutorialEvent data. An object[] payload
	/// updates TutorialView state, and a string payload is treated as a trigger. TutorialEvent data
	/// is ignored while visiting a friend's park.
	/// </summary>
	public void HandleEvent(IComparable gameEvent, object data)
	{
		if (gameEvent is GameStateEvent)
		{
			GameStateEvent gameStateEvent = (GameStateEvent)gameEvent;
			switch (gameStateEvent)
			{
				case GameStateEvent.ParkEntered:
					// Unregisters so that this setup runs only once per registration.
					EventSystem.Unregister(this, new Type[]
					{
						typeof(GameStateEvent)
					});
					parkLoaded = true;
					//Stop the generic sequence if done
					if (!IsSequenceCompleted(1008))
					{
						// Below level 4 the first-run triggers are queued in this order. Those
						// whose sequence is already complete get no row from GetTutorialByTrigger,
						// and TriggerSequence then returns at once.
						if (Account.Instance.PlayerLevel < 4)
						{
							delayTriggerSequence.Add(GameStart);
							delayTriggerSequence.Add(HowToOpenAPack);
							delayTriggerSequence.Add(FinishOpenPack);
							delayTriggerSequence.Add(PlaceMerryGoRound);
							delayTriggerSequence.Add(PathConnection);
							delayTriggerSequence.Add(ClaimPathMission);
							delayTriggerSequence.Add(CoinCollection);
							delayTriggerSequence.Add(ClaimCollectMission);
							delayTriggerSequence.Add(PeepsNeed);
							delayTriggerSequence.Add(BathroomPlacement);
							delayTriggerSequence.Add(FirstTutorialEnd);
						}
					}

					// The coaster triggers need the level of row (8001,1), or level 4 or higher
					// with Pack_Tutorial_07 owned, and a park with no BYO coasters. If the coaster
					// list is null, nothing is queued.
					TutorialSequenceData tutoStationPlacement = GetTutorial(8001, 1);
					if (tutoStationPlacement != null)
					{
						if ((Account.Instance.PlayerLevel >= tutoStationPlacement.triggerLevel
							|| (Account.Instance.PlayerLevel >= 4 && CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07))))
						{
							var coasters = ParkManager.currentPark.GetAllBYOCoasters();
							if (coasters != null && coasters.Count == 0)
							{
								if (!IsSequenceCompleted(8001))
								{
									delayTriggerSequence.Add(LevelUpForCoaster);
								}
								if (IsSequenceCompleted(8001) && !IsSequenceCompleted(8002))
								{
									delayTriggerSequence.Add(StationPlacement);
								}
							}
						}
					}
					// Starts the replay even if the queue is empty, and keeps the handle for
					// Dispose.
					delayTriggerSequenceCoroutine = DelayTriggerSequence();
					CoroutineRunner.RunCoroutine(delayTriggerSequenceCoroutine);
					break;
				default:
					break;
			}
		}

		if (!SystemManager.IsVisitingFriendPark())
		{
			if (gameEvent is TutorialEvent && data != null)
			{
				if (data is object[])
				{
					// Element 0 is the tag. Tags that carry a value expect element 1 to be a
					// Vector3, ParkEntity or bool, matching the field. Counter tags add one per
					// event.
					var str = ((object[])data)[0] as string;
					switch (str)
					{
						case string_LastDestinationPosition:
							TutorialView.LastDestinationPosition = (Vector3)((object[])data)[1];
							break;
						case string_LastHoldEntity:
							TutorialView.LastHoldEntity = (ParkEntity)((object[])data)[1];
							break;
						case string_IsPlacementValid:
							TutorialView.IsPlacementValid = (bool)((object[])data)[1];
							break;
						case string_LastTapEntity:
							TutorialView.LastTapEntity = (ParkEntity)((object[])data)[1];
							break;
						case string_MoveCamera:
							TutorialView.needMoveCamera++;
							break;
						case string_ZoomCamera:
							TutorialView.needZoomCamera++;
							break;
						case string_RotateCamera:
							TutorialView.needRotateCamera++;
							break;
						// Position, angle and height changes all raise coasterChangeCounter; angle
						// and height also raise their own counters.
						case string_ChangeNodePosition:
							TutorialView.coasterChangeCounter++;
							break;
						case string_ChangeNodeAngle:
							TutorialView.coasterChangeCounter++;
							TutorialView.coasterChangeNodeAngle++;
							break;
						case string_ChangeNodeHeight:
							TutorialView.coasterChangeCounter++;
							TutorialView.coasterChangeNodeHeight++;
							break;
						case string_CoasterInsertMenu:
							TutorialView.coasterInsertMenu++;
							break;
						case string_CoasterValidateCoaster:
							TutorialView.coasterValidateCoaster++;
							break;
						case string_CoasterTestCoaster:
							TutorialView.coasterTestCoaster++;
							break;
						case string_CoasterTooLongCoaster:
							TutorialView.coasterTooLongCoaster = (bool)((object[])data)[1];
							break;
						case string_CoasterTrackIsClosed:
							TutorialView.coasterTrackIsClosed = (bool)((object[])data)[1];
							break;
						case string_CoasterExitCoaster:
							TutorialView.coasterExitCoaster++;
							break;
					}
				}
				else
				{
					// Any payload that is not an object[] must be a string trigger.
					var trigger = (string)data;

					var tuto = GetTutorialByTrigger(trigger);
					if (tuto != null)
					{
						// Before park entry, only ParkHub-context steps start at once. Other
						// triggers are queued and looked up again when replayed.
						if (this.parkLoaded || tuto.gameContext == GameContextEnum.ParkHub)
						{
							TriggerSequence(tuto, trigger);
						}
						else
						{
							delayTriggerSequence.Add(trigger);
						}
					}
					// Check for popup ScenarioText after tutorial to avoid overlapping 
					if (trigger == "Scenario" && ScenarioManager.Instance.currentScenario != null && ScenarioManager.Instance.currentScenario.starting)
					{
						// The popup waits until the sequence just triggered has ended.
						CoroutineRunner.RunCoroutine(DelayTriggerScenarioSummaryPopup());
					}
				}
			}
		}
	}

	/// <summary>
	/// The first frame lets a sequence started by the same trigger set currentSequence. After that
	/// it waits until no sequence runs.
	/// </summary>
	private IEnumerator DelayTriggerScenarioSummaryPopup()
	{
		yield return null;
		while (Instance.IsInSequence)
			yield return null;
		OpenScenarioSummaryPopup();
	}

	/// <summary>
	/// Shows nothing when the scenario has no extended description id. The dialog title comes from
	/// the name id.
	/// </summary>
	public void OpenScenarioSummaryPopup()
	{
		if (ScenarioManager.Instance.currentScenario.LocExtendedDescID != null)
		{
			var loc = Localization.Instance;
			var dialog = new GameDialog(loc.GetLocalizedString(ScenarioManager.Instance.currentScenario.LocExtendedDescID));
			dialog.title = loc.GetLocalizedString(ScenarioManager.Instance.currentScenario.LocNameID);
			ViewManager.Instance.AddView(ViewEnum.GameDialog, dialog);
		}
	}

	/// <summary>
	/// Waits one second, then for four consecutive frames in which CanStartTuto is true; a false
	/// frame resets the count, so true, true, false, true starts over. Each queued trigger then
	/// waits until no sequence runs. The count is read once, so triggers appended during the replay
	/// are not replayed and are removed by the final Clear.
	/// </summary>
	public IEnumerator DelayTriggerSequence()
	{
		yield return new WaitForSeconds(1);

		//Wait till no popup are showed
		for (int i = 0; i < 4; )
		{
			yield return null;
			if (PlayerNotificationPopupManager.Instance.CanStartTuto())
			{
				++i;
			}
			else
			{
				i = 0;
			}
		}

		for (int i = 0, c = delayTriggerSequence.Count; i < c; i++)
		{
			//Wait if we are in a sequence
			while (IsInSequence)
				yield return null;

			var trigger = delayTriggerSequence[i];
			var tuto = GetTutorialByTrigger(trigger);
			TriggerSequence(tuto, trigger);
		}
		this.delayTriggerSequence.Clear();
		delayTriggerSequenceCoroutine = null;
	}

	/// <summary>
	/// Returns without action on a null row, a wrong game context, or editor mode for any sequence
	/// other than 27. The level rule matches GetTutorialByTrigger. When the new row directly
	/// follows the shown step, that step is finished first, and the new one runs only if no step is
	/// then shown. The node-selection flag is set even when no step starts.
	/// </summary>
	private void TriggerSequence(TutorialSequenceData tuto, string sequenceTrigger)
	{
		if (tuto == null)
			return;
		if (!IsValidContext(tuto.gameContext))
			return;
		if (tuto.sequence != 27 && ParkEditor.GetCurrentParkState() == ParkEditor.ParkState.EditorMode)
			return;

		if (tuto.triggerLevel == 0 || Account.Instance.PlayerLevel >= tuto.triggerLevel
			|| (tuto.sequence == 8001 && tuto.step == 1 && Account.Instance.PlayerLevel >= 4 && CardInventory.Instance.IsOwnedCardsOfPack(Pack_Tutorial_07)))
		{
			if (ParkEditor.GetCurrentParkState() != ParkEditor.ParkState.EditorMode || tuto.sequence == 27)
			{
				//Finish previous step
				if (currentTuto != null && currentTuto.step + 1 == tuto.step)
				{
					FinishStep();
				}

				if (currentTuto == null)
				{
					// Passing true for step 1 makes RunStepAfterAllSet wait until any running
					// sequence has ended.
					RunStepAfterAllSet(tuto, tuto.step == 1);
				}
			}
		}


		if (sequenceTrigger == NodeSelected)
		{
			TutorialView.lastNodeSelected = false;
		}
		else if (sequenceTrigger == LastNodeSelected)
		{
			TutorialView.lastNodeSelected = true;
		}
	}

	/// <summary>
	/// Contexts other than ParkHub, MainPark and Scenarios always give false.
	/// </summary>
	public static bool IsValidContext(GameContextEnum gameContext)
	{
		if (gameContext == GameContextEnum.ParkHub)
		{
			if (SystemManager.IsInParkHub())
			{
				return true;
			}
		}
		else if (gameContext == GameContextEnum.MainPark)
		{
			if (SystemManager.IsPlayingMainPark())
			{
				return true;
			}
		}
		else if (gameContext == GameContextEnum.Scenarios)
		{
			if (SystemManager.IsPlayingScenario())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True only while step 1 of sequence 1001 is shown.
	/// </summary>
	public bool IsBeginning()
	{
		return (currentTuto != null && currentTuto.sequence == 1001 && currentTuto.step == 1);
	}

	/// <summary>
	/// Outside a sequence this is always true. Inside one, it is true only while one of the listed
	/// views is active.
	/// </summary>
	public bool CanRedirectToShop()
	{
		return !IsInSequence || ViewManager.Instance.IsActiveView(ViewEnum.GTUTO02Popup)
			|| ViewManager.Instance.IsActiveView(ViewEnum.ShopView)
			|| ViewManager.Instance.IsActiveView(ViewEnum.CardPackView)
			|| ViewManager.Instance.IsActiveView(ViewEnum.PlayerNotificationPopup);
	}

	/// <summary>
	/// Does nothing for a completed sequence. A null row clears currentTuto but leaves lastTuto and
	/// currentSequence unchanged. A non-null row updates both, sends a start event when logOnStart
	/// is set, and opens TutorialView with the row.
	/// </summary>
	public void RunStep(TutorialSequenceData tuto)
	{
		if (tuto != null && Instance.IsSequenceCompleted(tuto.sequence))
			return;

		currentTuto = tuto;

		if (currentTuto != null)
		{
			lastTuto = tuto;
			currentSequence = currentTuto.sequence;

			if (!string.IsNullOrEmpty(currentTuto.logOnStart))
			{
				AnalyticsWrapper.SendEvent(AnalyticsConstants.TutoSequenceStartedEventName, new Dictionary<string, object>() {
					{ "tutoLogOnStart", currentTuto.logOnStart },
					{ "tutoStartPlayerLevel", Account.Instance.PlayerLevel }
				});
			}

			ViewManager.Instance.AddView(ViewEnum.TutorialView, currentTuto);
		}
	}

	/// <summary>
	/// Runs in a fixed order: record the step (and, on skip, every later step), test for
	/// completion, apply the paired-sequence rules, save, and reset currentSequence. It then sends
	/// analytics, refreshes the HUD, and either grants the skip rewards or runs the next step. Last
	/// come the follow-up triggers. Does nothing when no step is shown.
	/// </summary>
	public void FinishStep(bool skip = false)
	{
		if (currentTuto == null)
			return;
		var lastSeq = currentTuto;

		var seqCompleted = false;
		if (ViewManager.Instance.IsActiveView(ViewEnum.TutorialView))
		{
			// Marks the open view as no longer in view before the step is recorded.
			var currentView = UnityEngine.Object.FindObjectOfType<TutorialView>();
			if (currentView)
			{
				currentView.isInView = false;
			}
		}
		finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(currentTuto.sequence, currentTuto.step));

		if (skip)
		{
			foreach (var element in tutorialDatabase)
			{
				if (element.Key.Key == currentTuto.sequence)
				{
					if (element.Key.Value > currentTuto.step)
					{
						finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(element.Key.Key, element.Key.Value));
					}
				}
			}
		}

		// The sequence completes when its highest step in the table is recorded. For example, rows
		// (1004,1) to (1004,4) give lastStep 4, so recording (1004,4) completes 1004.
		var lastStep = 1;
		foreach (var element in tutorialDatabase)
		{
			if (element.Key.Key == currentTuto.sequence)
			{
				if (element.Key.Value > lastStep)
				{
					lastStep = element.Key.Value;
				}
			}
		}

		if (IsStepFinished(currentTuto.sequence, lastStep))
		{
			finishedTutorialSeq.Add(currentTuto.sequence);
			seqCompleted = true;
		}

		// Completing or skipping one sequence of a pair also marks its partner, and only the first
		// matching branch applies. Sequences 34, 36, 39, 43 and 45 mark their partner either way;
		// 35, 38, 42 and 44 mark it only when skipped.
		if (seqCompleted || skip)
		{
			if (currentTuto.sequence == 33 && !finishedTutorialSeq.Contains(34))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(34, 1));
				finishedTutorialSeq.Add(34);
			}
			else if (currentTuto.sequence == 34 && !finishedTutorialSeq.Contains(33))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(33, 1));
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(33, 2));
				finishedTutorialSeq.Add(33);
			}
			else if (currentTuto.sequence == 35 && !finishedTutorialSeq.Contains(36) && skip)
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(36, 1));
				finishedTutorialSeq.Add(36);
			}
			else if (currentTuto.sequence == 36 && !finishedTutorialSeq.Contains(35))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(35, 1));
				finishedTutorialSeq.Add(35);
			}
			else if (currentTuto.sequence == 38 && !finishedTutorialSeq.Contains(39) && skip)
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(39, 1));
				finishedTutorialSeq.Add(39);
			}
			else if (currentTuto.sequence == 39 && !finishedTutorialSeq.Contains(38))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(38, 1));
				finishedTutorialSeq.Add(38);
			}
			else if (currentTuto.sequence == 42 && !finishedTutorialSeq.Contains(43) && skip)
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(43, 1));
				finishedTutorialSeq.Add(43);
			}
			else if (currentTuto.sequence == 43 && !finishedTutorialSeq.Contains(42))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(42, 1));
				finishedTutorialSeq.Add(42);
			}
			else if (currentTuto.sequence == 44 && !finishedTutorialSeq.Contains(45) && skip)
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(45, 1));
				finishedTutorialSeq.Add(45);
			}
			else if (currentTuto.sequence == 45 && !finishedTutorialSeq.Contains(44))
			{
				finishedTutorialSeqStep.Add(new KeyValuePair<int, int>(44, 1));
				finishedTutorialSeq.Add(44);
			}

			if (currentTuto.sequence == 39)
			{
				//Update ParkEntitySelectionView
				ViewManager.Instance.UpdateView(ViewEnum.ParkEntitySelectionView, ParkEntitySelectionView.SelectionViewUpdateType.RefreshSelectionList);
			}
		}

		SaveTutorial();

		// The event string is Sequence followed by the id, for example Sequence1004. Its string
		// payload reaches HandleEvent and is looked up like any other trigger.
		if (parkLoaded || lastSeq.gameContext == GameContextEnum.ParkHub)
		{
			if (skip || IsSequenceCompleted(currentTuto.sequence))
			{
				//To update Pack0Popup
				Shop.Instance.UpdateProgressionPack(0);
				currentSequence = 0;
				EventSystem.Dispatch(TutorialEvent.Tutorial, Sequence + currentTuto.sequence.ToString());
			}
		}

		if (skip)
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.TutoSkipEventName, new Dictionary<string, object>() {
					{ sequence, currentTuto.sequence },
					{ step, currentTuto.step }
				});
			// On skip, a completion event is sent for the current step and every later step that
			// has logOnComplete.
			foreach (var element in tutorialDatabase)
			{
				if (element.Key.Key == currentTuto.sequence)
				{
					if (element.Key.Value >= currentTuto.step && !string.IsNullOrEmpty(element.Value.logOnComplete))
					{
						AnalyticsWrapper.SendEvent(AnalyticsConstants.TutoSequenceCompletedEventName, new Dictionary<string, object>() {
							{ "tutoLogOnComplete", element.Value.logOnComplete },
							{ "tutoCompletePlayerLevel", Account.Instance.PlayerLevel }
						});
					}
				}
			}
		}
		else if (!string.IsNullOrEmpty(currentTuto.logOnComplete))
		{
			AnalyticsWrapper.SendEvent(AnalyticsConstants.TutoSequenceCompletedEventName, new Dictionary<string, object>() {
				{ "tutoLogOnComplete", currentTuto.logOnComplete },
				{ "tutoCompletePlayerLevel", Account.Instance.PlayerLevel }
			});
		}

		if (currentTuto.sequence == 9 && IsSequenceCompleted(9))
		{
			ViewManager.Instance.UpdateView(ViewEnum.CrewTrainingView, null);
		}

		RefreshMainHud();

		// A skip ends the sequence without showing a next step, and then grants what the skipped
		// early steps of 1002, 8, 24 or 28 would have given.
		if (skip)
		{
			ViewManager.Instance.RemoveView(ViewEnum.TutorialView);

			if (currentTuto.sequence == 1002 && currentTuto.step < 2)
			{
				var cardPack = new CardPack();
				cardPack.Generate(CardPack.GetCardPackOfPackId(Pack_Tutorial_01));
				cardPack.OpenPack(true);
				CardInventory.Instance.StartOpenPackCeremony(cardPack, false);
				// Both reward timestamps take the current time from TimeManager, or
				// DateTime.MinValue when it returns none.
				DateTime? dateTime = TimeManager.Instance.GetDateTime();
				if (dateTime != null)
				{
					Account.Instance.LastDailyRewardDateTime = dateTime;
					Account.Instance.LastVideoRewardDateTime = dateTime;
				}
				else
				{
					Account.Instance.LastDailyRewardDateTime = DateTime.MinValue;
					Account.Instance.LastVideoRewardDateTime = DateTime.MinValue;
				}
			}
			else if (currentTuto.sequence == 8 && currentTuto.step < 5)
			{
				TutorialView.GivePackTutorial07();
			}
			else if (currentTuto.sequence == 24 && currentTuto.step < 2)
			{
				TutorialView.GivePackTutorial09();
			}
			else if (currentTuto.sequence == 28 && currentTuto.step < 3)
			{
				TutorialView.GivePackTutorialColor();
			}

			currentTuto = null;
		}
		else
		{
			// When GetNextStep returns null, RunStep(null) clears currentTuto, possibly a few
			// frames later if effects are playing.
			RunNextStep();
		}

		// Completing a sequence starts the next one in the chain: 1001 leads to HowToOpenAPack (on
		// skip only), 1003 to PlaceMerryGoRound, 10032 to PathConnection, 1004 to
		// ClaimPathMission, 10042 to CoinCollection, 1005 to ClaimCollectMission, 10052 to
		// PeepsNeed, 1006 to BathroomPlacement, 1007 to FirstTutorialEnd, 8001 to StationPlacement
		// and 8002 to SetCoaster. On skip, GenericDispatch is used, and 1003 through 10052 all go
		// to PeepsNeed.
		if (seqCompleted)
		{
			if (skip)
			{

				if (lastSeq.sequence == 8001 && IsSequenceCompleted(8001) && !IsSequenceCompleted(8002))
				{
					TutorialView.GivePackTutorial07();
					EventSystem.Dispatch(TutorialEvent.Tutorial, StationPlacement);
				}
				else if (lastSeq.sequence == 1007)
				{
					CoroutineRunner.RunCoroutine(GenericDispatch(FirstTutorialEnd, lastSeq));
				}
				else if (lastSeq.sequence == 1007 && IsSequenceCompleted(1007) && !IsSequenceCompleted(1008))
				{
					CoroutineRunner.RunCoroutine(GenericDispatch(FirstTutorialEnd, lastSeq));
				}
				else if (lastSeq.sequence == 1006 && IsSequenceCompleted(1006) && !IsSequenceCompleted(1007))
				{
					CoroutineRunner.RunCoroutine(GenericDispatch(BathroomPlacement, lastSeq));
				}
				else if ((lastSeq.sequence == 1005 && IsSequenceCompleted(1005) && !IsSequenceCompleted(10052)
					|| lastSeq.sequence == 1004 && IsSequenceCompleted(1004) && !IsSequenceCompleted(10042) ||
					lastSeq.sequence == 1003 && IsSequenceCompleted(1003) && !IsSequenceCompleted(10032)
					|| lastSeq.sequence == 10032 && IsSequenceCompleted(10032) && !IsSequenceCompleted(1004) ||
					lastSeq.sequence == 10042 && IsSequenceCompleted(10042) && !IsSequenceCompleted(1005) ||
					lastSeq.sequence == 10052 && IsSequenceCompleted(10052) && !IsSequenceCompleted(1006)))
				{
					CoroutineRunner.RunCoroutine(GenericDispatch(PeepsNeed, lastSeq));

				}
				else if (lastSeq.sequence == 1001 && IsSequenceCompleted(1001) && !IsSequenceCompleted(1002))
				{
					CoroutineRunner.RunCoroutine(GenericDispatch(HowToOpenAPack, lastSeq));
				}
			}
			else if (lastSeq.sequence == 8002 && IsSequenceCompleted(8002) && !IsSequenceCompleted(80022) && !IsSequenceCompleted(8003))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, SetCoaster);
			}
			else if (lastSeq.sequence == 8001 && IsSequenceCompleted(8001) && !IsSequenceCompleted(8002))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, StationPlacement);
			}
			else if (lastSeq.sequence == 1007 && IsSequenceCompleted(1007) && !IsSequenceCompleted(1008))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, FirstTutorialEnd);
			}
			else if (lastSeq.sequence == 1006 && IsSequenceCompleted(1006) && !IsSequenceCompleted(1007))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, BathroomPlacement);
			}
			else if (lastSeq.sequence == 1005 && IsSequenceCompleted(1005) && !IsSequenceCompleted(10052))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, ClaimCollectMission);
			}
			else if (lastSeq.sequence == 10052 && IsSequenceCompleted(10052) && !IsSequenceCompleted(1006))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, PeepsNeed);
			}
			else if (lastSeq.sequence == 1004 && IsSequenceCompleted(1004) && !IsSequenceCompleted(10042))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, ClaimPathMission);
			}
			else if (lastSeq.sequence == 10042 && IsSequenceCompleted(10042) && !IsSequenceCompleted(1005))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, CoinCollection);
			}
			else if (lastSeq.sequence == 1003 && IsSequenceCompleted(1003) && !IsSequenceCompleted(10032))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, PlaceMerryGoRound);
			}
			else if (lastSeq.sequence == 10032 && IsSequenceCompleted(10032) && !IsSequenceCompleted(1004))
			{
				EventSystem.Dispatch(TutorialEvent.Tutorial, PathConnection);
			}
		}

		// Completing 30 grants the collector coins, and completing 101 dispatches ScenarioHub one
		// frame later.
		if (seqCompleted && lastSeq.sequence == 30)
		{
			GiveCollectorCoins();
		}

		if (seqCompleted && lastSeq.sequence == 101)
		{
			CoroutineRunner.RunCoroutine(GenericDispatch("ScenarioHub", lastSeq));
		}
	}

	/// <summary>
	/// The amount equals the placing cost of the Utilities_Collector card. It is added to soft
	/// currency, and a gift recap is then shown for it.
	/// </summary>
	private void GiveCollectorCoins()
	{
		var cardItem = CardDatabase.GetCardByIdentificationName(Utilities_Collector);
		ulong coins = cardItem.GetPlacingCost(false);
		Wallet.Instance.AddSoftCurrency(coins, true);
		var recapCeremonyParameters = new CardInventory.RecapCeremonyParameters()
		{
			coins = coins
		};
		EventSystem.Dispatch(UIEvent.GiftRecapStarted, recapCeremonyParameters);
	}

	/// <summary>
	/// Marks every sequence listed in skipDependency complete at once, so skipDependency must not
	/// be null. It waits one frame before dispatching the trigger.
	/// </summary>
	private IEnumerator GenericDispatch(string dispatch, TutorialSequenceData lastStep)
	{
		for (var i = 0; i < lastStep.skipDependency.Length; i++)
		{
			var seqToComplete = lastStep.skipDependency[i];
			ForceCompleteSequence(seqToComplete);
		}
		yield return null;
		EventSystem.Dispatch(TutorialEvent.Tutorial, dispatch);
	}

	/// <summary>
	/// Reapplies the HUD's last command; does nothing when the stay-alive view does not exist.
	/// </summary>
	public static void RefreshMainHud()
	{
		MainHUDView currentView;
		currentView = ViewManager.Instance.GetStayAliveView<MainHUDView>(ViewEnum.MainHUDView);
		if (currentView)
		{
			currentView.SetMainHUDViewType(currentView.LastCommand, false);
		}
	}

	/// <summary>
	/// The old TutorialView is removed before the next step adds its own.
	/// </summary>
	private void RunNextStep()
	{
		ViewManager.Instance.RemoveView(ViewEnum.TutorialView);

		RunStepAfterAllSet(GetNextStep(currentTuto));
	}

	/// <summary>
	/// Defers the step while celebration effects play, or while another sequence runs if this step
	/// starts a new one. Otherwise it runs at once.
	/// </summary>
	public void RunStepAfterAllSet(TutorialSequenceData tuto, bool startNewSeq = false)
	{
		if (((startNewSeq && this.IsInSequence) || CelebrationManager.celebrationFXManager.IsPlayingVFX()))
		{
			delayedRunStepCoroutine = DelayedRunStep(tuto, startNewSeq);
			CoroutineRunner.RunCoroutine(this.delayedRunStepCoroutine);
		}
		else
		{
			RunStep(tuto);
		}
	}

	/// <summary>
	/// While the effects play, resets the grayed block of the open TutorialView on every frame. For
	/// a new sequence it then also waits until the running one has ended.
	/// </summary>
	private IEnumerator DelayedRunStep(TutorialSequenceData tuto, bool startNewSeq = false)
	{
		while (CelebrationManager.celebrationFXManager.IsPlayingVFX())
		{
			if (ViewManager.Instance.IsActiveView(ViewEnum.TutorialView))
				UnityEngine.Object.FindObjectOfType<TutorialView>().ResetBlockGrayed();
			yield return null;
		}

		while (startNewSeq && IsInSequence)
			yield return null;

		RunStep(tuto);
		this.delayedRunStepCoroutine = null;
	}
}
