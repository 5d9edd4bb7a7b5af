/*
 * Flattens the achievement manager's progress map into parallel lists. The same index across
 * achievementsId, values, isComplete, state and startTime describes one achievement, and three
 * more lists are taken from the manager as they are. CompileSaveData clears the lists first, so
 * compiling into a reused object does not append to old entries.
 */
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.DataManager;
using System.Collections.Generic;

public class AchievementSaveData : SaveData<AchievementManager, AchievementSaveData>
{
	public override string SAVE_PATH
	{
		get { return SaveManager.FILENAME_ACHIEVEMENTS; }
	}

	public override bool SaveToPlayfab
	{
		get { return true; }
	}

	public List<string> achievementsId = new List<string>();

	public List<float> value = new List<float>();

	public List<ulong> values = new List<ulong> ();

	public List<bool> isComplete = new List<bool>();

	public List<AchievementState> state = new List<AchievementState>();

	public List<string> startTime = new List<string>();

	public List<string> flyingObjectsTapped = new List<string>();

	public List<string> coasterBlueprintTypePlaced = new List<string>();

	public List<string> coasterBlueprintPlaced = new List<string>();

	protected override AchievementSaveData CompileSaveData(AchievementManager achievementsToSave)
	{
		achievementsId.Clear();
		value.Clear();
		values.Clear ();
		isComplete.Clear();
		state.Clear();
		startTime.Clear();
		flyingObjectsTapped.Clear();
		coasterBlueprintTypePlaced.Clear();
		coasterBlueprintPlaced.Clear();

		foreach (KeyValuePair<string, AchievementProgress> achKeyValuePair in achievementsToSave.Achievements)
		{
			AchievementProgress ach = achKeyValuePair.Value;
			achievementsId.Add(ach.AchievementId);
			values.Add (ach.Value);
			isComplete.Add(ach.IsComplete);
			state.Add(ach.State);
			// A missing start time is stored as an empty string, so startTime keeps the same
			// length as the other parallel lists.
			string time = ach.StartTime.HasValue ? JsonUtilityX.DateTime2String(ach.StartTime) : string.Empty;
			startTime.Add(time);
		}

		// These assignments replace the lists cleared above rather than adding to them.
		flyingObjectsTapped = achievementsToSave.FlyingObjectsTapped;
		coasterBlueprintTypePlaced = achievementsToSave.CoasterBlueprintTypePlaced;
		coasterBlueprintPlaced = achievementsToSave.CoasterBlueprintPlaced;

		return this;
	}
}
