using Evrivik.RCTM.Debugging;
using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// The game's quality settings (not the engine's UnityEngine.QualitySettings, which the game's
/// global class hides): how often screen markers move, post-processing and shadows, and the
/// quality experiments that time the heavy flows (loading, ceremonies, editors) from Begin to End.
/// </summary>
public class QualitySettings
{
	public const string LOADING_TIME_EXPERIMENT = "LoadingTime";
	public const string LOADING_SCENARIO_TIME_EXPERIMENT = "LoadingScenarioTime";
	public const string PARK_VISIT_EXPERIMENT = "ParkVisit";
	public const string BUILD_MENU_EXPERIMENT = "BuildMenu";
	public const string CARDPACK_OPENING_EXPERIMENT = "CardPackOpening";
	public const string CARD_UPGRADE_CEREMONY_EXPERIMENT = "CardUpgradeCeremony";
	public const string CLAIM_ACHIEVEMENT_EXPERIMENT = "ClaimAchievement";
	public const string COASTER_EDITOR_EXPERIMENT = "CoasterEditor";
	public const string HEATMAP_EXPERIMENT = "Heatmap";
	public const string REMOVE_ALL_BUILDINGS_EXPERIMENT = "RemoveAllBuildings";

	/// <summary>
	/// Screen markers move on one frame out of FRAMES_TO_SKIP + 1.
	/// </summary>
	private const int FRAMES_TO_SKIP = 1;

	private static QualitySettings instance;

	private bool shadowsEnabled;

	private string currentExperiment;
	private float experimentStartTime;
	private int experimentStartFrame;

	public static QualitySettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new QualitySettings();
			}
			return instance;
		}
	}

	public void Init()
	{
		shadowsEnabled = true;
		currentExperiment = null;
	}

	public int GetFramesToSkip()
	{
		return FRAMES_TO_SKIP;
	}

	public void EnablePostProcessing(Camera camera)
	{
		SetPostProcessing(camera, true);
	}

	public void ForcePostProcessingOff(Camera camera)
	{
		SetPostProcessing(camera, false);
	}

	private static void SetPostProcessing(Camera camera, bool enable)
	{
		if (camera == null)
		{
			return;
		}

		PostProcessingBehaviour postProcessing = camera.GetComponent<PostProcessingBehaviour>();
		if (postProcessing != null)
		{
			postProcessing.enabled = enable;
		}
	}

	public void EnableShadows(bool enable)
	{
		shadowsEnabled = enable;
	}

	/// <summary>
	/// Starts timing a flow. An experiment still running is ended first.
	/// </summary>
	public void BeginExperiment(string experiment)
	{
		EndExperiment();
		currentExperiment = experiment;
		experimentStartTime = Time.realtimeSinceStartup;
		experimentStartFrame = Time.frameCount;
	}

	/// <summary>
	/// Ends the running experiment and logs its time and frames; does nothing when none runs.
	/// </summary>
	public void EndExperiment()
	{
		if (currentExperiment == null)
		{
			return;
		}

		float seconds = Time.realtimeSinceStartup - experimentStartTime;
		int frames = Time.frameCount - experimentStartFrame;
		DebugTools.Log("Quality experiment {0}: {1:0.00} s, {2} frames", currentExperiment, seconds, frames);
		currentExperiment = null;
	}
}
