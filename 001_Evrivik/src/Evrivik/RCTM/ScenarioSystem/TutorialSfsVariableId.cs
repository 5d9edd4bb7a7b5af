namespace Evrivik.RCTM.ScenarioSystem
{
	/// <summary>
	/// Tutorial sequence numbers that other systems wait for (see TutorialManager.IsSequenceCompleted).
	/// </summary>
	public static class TutorialSfsVariableId
	{
		/// <summary>
		/// The second part (B) of the first onboarding sequence, which follows 1001.
		/// </summary>
		public const int CUTSCENE_1B_firstOnboarding = 1002;
	}
}
