/*
 * Drives the HUD button for scenario research by polling the research manager every frame. It
 * switches between three looks: no research running, a research counting down, and a research
 * ready to collect. A click follows the same state: it opens the research picker, collects the
 * reward, or hands off to the sponsored video dialog to shorten the wait. While a research exists,
 * the icon takes the sprite named by the current research entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using Copper.Module.ViewManagerSystem;

using Evrivik.RCTM.Analytic;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.MemoryManagement;
using Evrivik.RCTM.Scenario;

public class ScenarioResearchButton : MonoBehaviour
{
	[SerializeField] private GameObject researchVideo;
	[SerializeField] private Image icon;
	[SerializeField] private Sprite defaultIcon;
	[SerializeField] private JumpingFeedback jumping;
	[SerializeField] private GameObject startLabel;
	[SerializeField] private GameObject timer;
	[SerializeField] private Text timeLeft;
	[SerializeField] private GameObject openLabel;
	[SerializeField] private Material desaturateMaterial;

	public Sprite[] sprites;

	private string currentImage;

	// Use this for initialization
	void Start()
	{
		EventSystem.Dispatch<TutorialEvent>(TutorialEvent.Tutorial, "Scenario");
	}
	
	// Update is called once per frame
	void Update()
	{
		// A null delta means no research is running; otherwise IsReady chooses between the ready
		// look and the countdown look.
		TimeSpan? delta = ScenarioResearchManager.Instance.GetDelta();
		if (delta != null)
		{
			if (ScenarioResearchManager.Instance.IsReady())
			{
				RefreshIcons();
				icon.material = null;
				icon.color = Color.white;
				jumping.enabled = true;
				timer.SetActive(false);
				startLabel.SetActive(false);
				openLabel.SetActive(true);
				researchVideo.SetActive(false);
			}
			else
			{
				// The countdown shows the delta's total seconds while the icon is greyed and
				// desaturated. The video button appears only until the video has been watched.
				timeLeft.text = Localization.Instance.StringFormatSeconds(delta.Value.TotalSeconds, false);
				RefreshIcons();
				icon.material = desaturateMaterial;
				icon.color = Color.gray;
				jumping.enabled = false;
				timer.SetActive(true);
				startLabel.SetActive(false);
				openLabel.SetActive(false);
				researchVideo.SetActive(!ScenarioResearchManager.Instance.videoWatched);
			}
		}
		else
		{
			icon.sprite = defaultIcon;
			icon.material = null;
			icon.color = Color.white;
			jumping.enabled = true;
			timer.SetActive(false);
			startLabel.SetActive(true);
			openLabel.SetActive(false);
			researchVideo.SetActive(false);
		}
	}

	/// <summary>
	/// Searches the sprites array for a sprite whose name equals the current research entry's
	/// image. When no sprite matches, the icon keeps whatever sprite it already had.
	/// </summary>
	private void RefreshIcons()
	{
		ScenarioResearchManager researchManager = ScenarioResearchManager.Instance;
		if (currentImage != researchManager.pack)
		{
			int index = researchManager.GetCurrentResearchIndex();
			string imageName = ScenarioResearchManager.researchDatabase[index].image;
			for (int i = 0, count = sprites.Length; i < count; i++)
			{
				Sprite currentSprite = sprites[i];
				if (currentSprite.name == imageName)
				{
					icon.sprite = currentSprite;
					break;
				}
			}
		}
	}

	// UI Click event
	public void UI_OpenView()
	{
		ScenarioResearchManager researchManager = ScenarioResearchManager.Instance;

		// Checked in this order: with nothing in progress the picker view opens, a finished
		// research pays out, and otherwise an unwatched video opens the skip dialog through the
		// ScenarioResearchVideo on researchVideo.
		if (!researchManager.IsInProgress())
		{
			ViewManager.Instance.AddView((ushort) Evrivik.RCTM.GeneratedEnums.ViewEnum.ScenarioResearchView, null);
		}
		else if (researchManager.IsReady())
		{
			researchManager.GiveReward();
		}
		else if (!ScenarioResearchManager.Instance.videoWatched)
		{
			researchVideo.GetComponent<ScenarioResearchVideo>().UI_VideoSkip();
		}
	}
}
