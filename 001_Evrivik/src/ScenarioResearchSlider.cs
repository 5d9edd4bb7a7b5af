/*
 * Auto-rotating carousel over a horizontal ScrollRect. It eases the scrollbar toward a target
 * item, waits, then advances to the next item; while the user drags it stops and, on release,
 * snaps to the nearest item. Active children map to evenly spaced scrollbar values. Before each
 * non-forced move, the children are rotated so the current item sits at one end, which lets the
 * carousel keep cycling. SetSlidingIndex resets the start, end, lerp and cycling values that
 * Update uses to drive the easing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScenarioResearchSlider : MonoBehaviour
{
	private const float LIST_OFFSET_X = -988f;
	private const float LIST_OFFSET_Y = -310f;
	private const float LIST_DELTA = 1976f;

	[SerializeField] private ScrollRect slidingScrollRect;
	[SerializeField] private RectTransform slidingContent;

	private int currentSlidingIndex;
	private float currentSlidingStart;
	private float currentSlidingEnd;
	private float currentSlidingLerp;
	private float currentSlidingCycling;

	private bool isDragging;

	private const float lerpWaitTime = 1f;
	private const float cyclingWaitTime = 5f;
	private const float slowSpeed = 1f;
	private const float highSpeed = 5f;
	private float currentSlidingSpeed = slowSpeed;

	// UI Drag event
	public void UI_BeginDrag(BaseEventData data)
	{
		isDragging = true;
	}

	// UI Drag event
	public void UI_EndDrag(BaseEventData data)
	{
		// Snaps before clearing isDragging, so the next Update already eases toward the new
		// target.
		SnapToNearest();
		isDragging = false;
	}

	private void SnapToNearest()
	{
		// The counter starts at -1, so it ends as the highest index among active children. Three
		// active children give 2, which maps the items to scrollbar values 0, 0.5 and 1. With no
		// active children it stays -1 and nothing moves.
		int currentCount = -1;
		Transform content = slidingContent.transform;
		for (int i = 0, count = content.childCount; i < count; i++)
		{
			Transform child = content.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				currentCount++;
			}
		}

		if (currentCount != -1)
		{
			int nearestIndex = -1;
			float nearestOffset = 0f;
			int currentIndex = 0;
			for (int i = 0, count = content.childCount; i < count; i++)
			{
				Transform child = content.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					// Get lower index, it's the nearest
					float computedValue = (currentCount > 0 ) 
						? (float) currentIndex / (float) currentCount 
						: 0f;
					float offset = Mathf.Abs(computedValue - slidingScrollRect.horizontalScrollbar.value);
					// The strict comparison keeps the lower index when two items are equally near.
					if (nearestIndex == -1 || offset < nearestOffset)
					{
						nearestIndex = currentIndex;
						nearestOffset = offset;
					}
					currentIndex++;
				}
			}

			if (nearestIndex != -1)
			{
				currentSlidingSpeed = highSpeed;
				SetSlidingIndex(nearestIndex, false, true);
			}
		}
	}

	private void SetSlidingIndex(int index, bool cycle = false, bool force = false)
	{
		int currentCount = -1;
		Transform content = slidingContent.transform;
		for (int i = 0, count = content.childCount; i < count; i++)
		{
			Transform child = content.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				currentCount++;
			}
		}

		if (currentCount != -1)
		{
			// A non-forced move first rotates siblings so the current item sits at the end
			// opposite the direction of travel, then reapplies the same offset. For example,
			// moving from item 2 to item 3 puts item 2 first and targets index 1.
			if (!force)
			{
				int delta = index - currentSlidingIndex;
				if (index < currentSlidingIndex)
				{
					PutCurrentAsLast();
				}
				else
				{
					PutCurrentAsFirst();
				}

				index = currentSlidingIndex + delta;
			}

			// Cycling wraps past either end. The clamp below then keeps every target within
			// 0..currentCount.
			if (cycle)
			{
				if (index > currentCount)
				{
					index = 0;
				}
				else if (index < 0)
				{
					index = currentCount;
				}
			}

			index = Mathf.Clamp(index, 0, currentCount);
			currentSlidingIndex = index;
			// Restarts the easing from the scrollbar's present value and resets both timers.
			currentSlidingStart = slidingScrollRect.horizontalScrollbar.value;
			currentSlidingEnd = (currentCount > 0) ? (float)index / (float)currentCount : 0f;
			currentSlidingLerp = 0f;
			currentSlidingCycling = 0f;
		}
	}

	private void PutCurrentAsFirst()
	{
		if (currentSlidingIndex > 0)
		{
			for (int i = 0; i < currentSlidingIndex; i++)
			{
				// Moves the first child to the end currentSlidingIndex times, which brings the
				// current child to index 0.
				slidingContent.transform.GetChild(0).SetAsLastSibling();
			}

			RefreshSlidingPosition();
			currentSlidingIndex = 0;
			slidingScrollRect.horizontalScrollbar.value = 0f;
		}
	}

	private void PutCurrentAsLast()
	{
		int count = slidingContent.transform.childCount;
		if (currentSlidingIndex < count)
		{
			// Counts every child, active or not, and moves trailing children to the front until
			// the current child is last.
			for (int i = count - 1; i > currentSlidingIndex; i--)
			{
				slidingContent.transform.GetChild(slidingContent.transform.childCount - 1).SetAsFirstSibling();
			}

			RefreshSlidingPosition();
			currentSlidingIndex = count - 1;
			slidingScrollRect.horizontalScrollbar.value = 1f;
		}
	}

	private void RefreshSlidingPosition()
	{
		// Each child sits one LIST_DELTA further right, starting one step past the offset: the
		// first at x 988, the second at 2964.
		Vector3 position = LIST_OFFSET_X * Vector3.right + LIST_OFFSET_Y * Vector3.up;
		for (int i = 0, count = slidingContent.transform.childCount; i < count; i++)
		{
			Transform child = slidingContent.transform.GetChild(i);
			position += LIST_DELTA * Vector3.right;
			child.localPosition = position;
		}
	}

	private void Update()
	{
		if (!isDragging)
		{
			if (currentSlidingLerp < lerpWaitTime)
			{
				currentSlidingLerp += Time.deltaTime;
				// Mathf.Lerp clamps its factor at 1, so at highSpeed the scrollbar arrives after
				// 0.2 seconds, although the easing phase still lasts lerpWaitTime.
				slidingScrollRect.horizontalScrollbar.value = Mathf.Lerp(currentSlidingStart, currentSlidingEnd, currentSlidingSpeed * currentSlidingLerp);
			}
			else
			{
				currentSlidingCycling += Time.deltaTime;
				// After cyclingWaitTime seconds at rest, the carousel advances one item at slow
				// speed and wraps at the end.
				if (currentSlidingCycling > cyclingWaitTime)
				{
					currentSlidingSpeed = slowSpeed;
					SetSlidingIndex(currentSlidingIndex + 1, true);
				}
			}
		}
	}
}
