/*
 * Shows a scenario's name over its spot on the park hub, with medals for the tier reached and a
 * red or blue banner for unplayed or played. Positioning works like the park name banner: the
 * anchor is re-projected every few frames, and the position is forced on enable and on initialize.
 * When a scenario is claimed, the banner rereads the account result for its own scenarioID and
 * refreshes the medals and colour.
 */
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Scenario;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;
public class ParkHubScenarioNameBanner : MonoBehaviour
{
	[SerializeField]
	private TranslatableText translatableText;

	[SerializeField]
	private Text parkName;

	[Space]
	[SerializeField]
	private GameObject redBanner;

	[SerializeField]
	private GameObject blueBanner;

	[Space]
	[SerializeField]
	private Image[] medals;

	[SerializeField]
	private Sprite[] medalSprites;

	private const int ICON_MARKER_CAMERA_OFFSET = 500;

	private const int ICON_MARKER_CAMERA_HALF_OFFSET = 250;

	private const int ICON_MARKER_OFFSET_Y = 2;

	private Vector3 bannerPosition;

	private int counter;

	private bool isOnScreen;

	private int scenarioID;

	private float nextTime;

	public int ScenarioID => scenarioID;

	private void Awake()
	{
		ScenarioManager.Instance.OnScenarioClaimed += OnScenarioClaimed;
	}

	private void OnDestroy()
	{
		ScenarioManager.Instance.OnScenarioClaimed -= OnScenarioClaimed;
	}

	private void OnEnable()
	{
		// Forces a placement right away rather than waiting for the frame-skip counter in
		// LateUpdate.
		UpdatePosition(force: true);
	}

	public void InitializeBanner(string parkName, Vector3 bannerPosition, int scenarioID)
	{
		translatableText.LocalizedStringId = parkName;
		this.parkName.text = Localization.Instance.GetLocalizedString(parkName);
		// The anchor is lowered 2 world units below the given position.
		this.bannerPosition = bannerPosition + 2f * Vector3.down;
		this.scenarioID = scenarioID;
		UpdatePosition(force: true);
	}

	public void SetMedalState(Scenario.ScenarioGoalTier tier)
	{
		int tierValue = (int)tier;
		// A negative tier leaves the medals unchanged.
		if (tierValue < 0)
		{
			return;
		}
		int medalCount = medals.Length;
		for (int index = 0; index < medalCount; index++)
		{
			// Medal i shows medalSprites[i + 1] when the tier exceeds i, and the empty sprite
			// medalSprites[0] otherwise. For example, tier 2 with three medals fills medals 0 and
			// 1 and leaves medal 2 empty. medalSprites needs one more entry than medals.
			medals[index].sprite = ((tierValue > index) ? medalSprites[index + 1] : medalSprites[0]);
		}
	}

	public void SetBannerColor(bool hasBeenPlayed)
	{
		redBanner.SetActive(!hasBeenPlayed);
		blueBanner.SetActive(hasBeenPlayed);
	}

	private void UpdatePosition(bool force = false)
	{
		Vector3 guiPositionResult;
		bool isOnCamera = CameraUtils.Is2DObjectOnCamera(bannerPosition, 250, 250, 500, 500, out guiPositionResult);
		if (isOnCamera || force || (isOnScreen && !isOnCamera))
		{
			base.gameObject.transform.position = guiPositionResult;
		}
		isOnScreen = isOnCamera;
	}

	private void LateUpdate()
	{
		if (base.gameObject.activeSelf && counter++ >= QualitySettings.Instance.GetFramesToSkip())
		{
			UpdatePosition();
			counter = 0;
		}
	}

	private void OnScenarioClaimed()
	{
		int scenarioResult = Account.Instance.ScenarioResults[scenarioID];
		SetMedalState((Scenario.ScenarioGoalTier)scenarioResult);
		// A negative stored result counts as unplayed and gives the red banner; zero or above
		// gives the blue one.
		SetBannerColor(scenarioResult >= 0);
	}
}
