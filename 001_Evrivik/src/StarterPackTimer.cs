/*
 * Shows a starter pack's remaining time in a text label, refreshing at most every five seconds
 * once Initialize has supplied the pack. The end time is the progression pack start plus the
 * pack's duration in minutes. The label hides when the pack, the start or the current time is
 * unknown.
 */
using System;
using Evrivik.RCTM.DeLorean;using Evrivik.RCTM.L10N;using UnityEngine;
using UnityEngine.UI;

public class StarterPackTimer : MonoBehaviour
{
    [SerializeField] private Text endsIn;

    private ShopPack shopPack;

	private DateTime? timerStart;

    private bool isInitialized;

	private float nextTime;

    public void Initialize(ShopPack shopPack)
    {
        this.shopPack = shopPack;

		this.timerStart = Shop.Instance.GetProgressionPackStart(0);

        isInitialized = true;
    }

    // Lifecycle

    private void Update()
    {
		if (Time.time >= nextTime && isInitialized) {
            if (endsIn) {
                TimeSpan? delta = GetDelta();

                if (delta != null) {
                    endsIn.text = Localization.Instance.StringFormatSeconds(((System.TimeSpan)delta).TotalSeconds, false);
                    endsIn.gameObject.SetActive(true);
                } else {
                    endsIn.gameObject.SetActive(false);
                }
            }
			nextTime = Time.time + 5;
		}
    }

    private TimeSpan? GetDelta() {
        TimeSpan? delta = null;

        if (shopPack != null && this.timerStart != null) {
            DateTime? now = TimeManager.Instance.GetDateTime();

            if (now != null) {
                // Example: a start of 10:00, a duration of 30 and a current time of 10:10 give 20
                // minutes; past the end, the span turns negative.
                delta = this.timerStart?.AddMinutes(shopPack.duration).Subtract((DateTime)now);
            }
        }

        return delta;
    }
}
