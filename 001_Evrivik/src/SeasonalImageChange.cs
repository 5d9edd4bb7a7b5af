/*
 * Swaps the sprite of the Image on this object according to the current seasonal filter. It
 * registers for SeasonalEvent on Start and applies the seasonal choice right away. It applies the
 * choice again whenever an event reports seasonal effects being enabled or disabled, and it
 * unregisters on destroy. In the water park mode, a non-null water park sprite replaces the
 * default sprite.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SeasonalImageChange : MonoBehaviour, IEventObserver
{
	private Image imageToChange;

	[SerializeField]
	private Sprite defaultSprite;

	[SerializeField]
	private Sprite wpDefaultSprite;

	[SerializeField]
	private Sprite xmasSprite;
	
	private bool isPlayingWaterPark;

	protected void Awake()
	{
		imageToChange = gameObject.GetComponent<Image>();
		// The park mode is read once here and is not checked again later.
		isPlayingWaterPark = Evrivik.RCTM.GameSystem.SystemManager.IsPlayingWaterPark();
	}

	protected void Start()
	{
		EventSystem.Register(this, typeof(SeasonalEvent));
		EnableSeasonal();
	}

	private void OnDestroy()
	{
		EventSystem.Unregister(this, typeof(SeasonalEvent));
	}
	
	public void HandleEvent(System.IComparable gameEvent, object data)
	{
		if (gameEvent is SeasonalEvent)
		{
			switch ((SeasonalEvent)gameEvent)
			{
				case SeasonalEvent.DisableSeasonal:
					DisableSeasonal();
					break;
				case SeasonalEvent.EnableSeasonal:
					EnableSeasonal();
					break;
			}
		}
	}

	private void EnableSeasonal()
	{
		if (imageToChange) {
			// Only the Xmas filter has its own sprite; any other season, no season, or disabled
			// seasonal effects all fall back to the default or water park sprite.
			if (SeasonalManager.Instance.SeasonEnum != Evrivik.RCTM.GeneratedEnums.FilterEnum.None && !SeasonalManager.Instance.IsSeasonalFXDisabled)
			{
				switch (SeasonalManager.Instance.SeasonEnum)
				{
					case Evrivik.RCTM.GeneratedEnums.FilterEnum.Xmas:
						imageToChange.sprite = xmasSprite;
						break;

					default:
						if (isPlayingWaterPark && wpDefaultSprite != null)
						{
							imageToChange.sprite = wpDefaultSprite;
						}
						else
						{
							imageToChange.sprite = defaultSprite;
						}
						break;
				}
			}
			else
			{
				if (isPlayingWaterPark && wpDefaultSprite != null)
				{
					imageToChange.sprite = wpDefaultSprite;
				}
				else
				{
					imageToChange.sprite = defaultSprite;
				}
			}
		}
	}

	private void DisableSeasonal()
	{
		if (imageToChange) {
			if (isPlayingWaterPark && wpDefaultSprite != null)
			{
				imageToChange.sprite = wpDefaultSprite;
			}
			else
			{
				imageToChange.sprite = defaultSprite;
			}
		}
	}
}
