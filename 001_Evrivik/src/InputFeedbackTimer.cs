/*
 * Places a progress ring on the main canvas above a park entity and fills it as a fraction of
 * elapsed time. SetupPosition must run before the object is enabled: it stores the entity's world
 * position and a marker height, and OnEnable projects that point to the screen once using the main
 * camera. The ring does not follow the camera after it is enabled. UpdateFillAmountBasedOnTime is
 * then called repeatedly to set the fill and to show or hide the object.
 */
using Copper.Module.ViewManagerSystem;
using UnityEngine;
using UnityEngine.UI;

public class InputFeedbackTimer : MonoBehaviour
{
    [SerializeField]
    private Image fillableCircle;
    private const float FILL_AMOUNT = 0.028f;
    private Vector3 entityPosition = default(Vector3);
    private Camera bufferedCamera;
    private float markerHeight;
    /// <summary>
    /// Reparents under the main canvas so the screen-space position set in OnEnable is in that
    /// canvas's space.
    /// </summary>
    private void Awake()
    {
        base.gameObject.transform.SetParent(ViewManager.Instance.GetMainCanvas().transform);
    }
    public InputFeedbackTimer()
    {
    }

    protected void OnEnable()
    {
        // The camera is looked up once and reused on every later enable.
        if (this.bufferedCamera == null)
        {
            this.bufferedCamera = Camera.main;
        }
        base.gameObject.transform.position = this.bufferedCamera.WorldToScreenPoint(this.entityPosition + Vector3.up * this.markerHeight);
    }
    protected void OnDisable()
    {
        // Resets the ring so a reused instance starts empty.
        this.fillableCircle.fillAmount = 0f;
    }
    public void SetupPosition(ParkEntity entity)
    {
        // Coaster height is bubbleHeight times ten, e.g. 2 gives 20. If there is no brick or the
        // height is not positive, markerHeight keeps its previous value, which starts at 0.
        if (entity.parkEntityData is BYOCoasterData)
        {
            CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
            if (brick != null && brick.GetCoasterStationData().bubbleHeight > 0f)
            {
                this.markerHeight = brick.GetCoasterStationData().bubbleHeight * 10f;
            }
        }
        else if (entity.parkEntityData is BaseParkEntityData)
        {
            // A zero bubbleHeight counts as 1. For example, 0 on a 1x1 entity gives 10 + 8 = 18,
            // and on a larger footprint it gives 11.
            this.markerHeight = ((!(((BaseParkEntityData)entity.parkEntityData).bubbleHeight == 0f)) ? ((BaseParkEntityData)entity.parkEntityData).bubbleHeight : 1f) * 10f;
            if (entity.GetHorizontalSize() == 1 && entity.GetVerticalSize() == 1)
            {
                this.markerHeight += 8f;
            }
            else
            {
                this.markerHeight++;
            }
        }
        else
        {
            this.markerHeight = 10f;
        }
        this.entityPosition = entity.visualComponentsParent.gameObject.transform.position;
    }

    public void UpdateFillAmountBasedOnTime(float currentElapsedTime, float goalTime, bool shouldHide)
    {
        // A zero or NaN goal returns before the fill or visibility change, which avoids dividing
        // by it.
        if (float.IsNaN(goalTime) || goalTime == 0f)
        {
            return;
        }
        // For example, 3 of 12 seconds gives 0.25.
        this.fillableCircle.fillAmount = currentElapsedTime / goalTime;

        if (shouldHide && base.gameObject.activeSelf)
        {
            base.gameObject.SetActive(false);
        }
        else if (!shouldHide && !base.gameObject.activeSelf)
        {
            base.gameObject.SetActive(true);
        }
    }
}
