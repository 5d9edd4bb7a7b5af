/*
 * Copies the challenge manager's current and previous challenge ids, failure count, ending time
 * and state into fields that can be serialized, and saves them to PlayFab under the challenge
 * filename.
 */
using Evrivik.RCTM.DataManager;

public class ChallengeSaveData : SaveData<ChallengeManager, ChallengeSaveData>
{
	public override string SAVE_PATH
	{
		get { return SaveManager.FILENAME_CHALLENGE; }
	}

	public override bool SaveToPlayfab
	{
		get { return true; }
	}

	public string currentChallengeId;

	public string previousChallengeId;

	public string previousTutoChallengeId;

    public string previousRegularChallengeId;

    public int failedRegularChallenge;

    public string currentChallengeEnding;

	public int currentChallengeState;

	protected override ChallengeSaveData CompileSaveData(ChallengeManager challengeToSave)
	{
		currentChallengeId = challengeToSave.CurrentChallengeId;
		previousChallengeId = challengeToSave.PreviousChallengeId;
        previousTutoChallengeId = challengeToSave.PreviousTutoChallengeId;
        previousRegularChallengeId = challengeToSave.PreviousRegularChallengeId;
        failedRegularChallenge = challengeToSave.FailedRegularChallenge;
		// The ending time is stored as text, and the next line stores the state as the enum's
		// integer value, so both fit plain fields that can be serialized.
		currentChallengeEnding = JsonUtilityX.DateTime2String(challengeToSave.CurrentChallengeEnding);
		currentChallengeState = (int)challengeToSave.CurrentChallengeState;

		return this;
	}
}
