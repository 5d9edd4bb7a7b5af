using UnityEngine;

using Evrivik.RCTM.Events;

public class DayNightCycleController : MonoBehaviour
{
    public bool IsNightTime { get; private set; }

    /// <summary>
    /// Starts in daytime and sends the change event at once, so listeners get a known state from
    /// the start.
    /// </summary>
    public void Awake()
    {
        SetDayTime();
    }

    /// <summary>
    /// Sets the day and night controllers to nighttime
    /// </summary>
    public void SetNightTime()
    {
        IsNightTime = true;
        NotifyDayNightTimeChange();
    }

    /// <summary>
    /// Sets the day and night controllers to daytime
    /// </summary>
    public void SetDayTime()
    {
        IsNightTime = false;
        NotifyDayNightTimeChange();
    }

    /// <summary>
    /// Dispatch NatureEvents.DayNightTimeChanged event
    /// </summary>
    void NotifyDayNightTimeChange()
    {
        // Sends no payload; listeners have to read IsNightTime on this controller to learn the new
        // state. The event also fires when the value has not changed.
        EventSystem.Dispatch<NatureEvents>(NatureEvents.DayNightTimeChanged, null);
    }
}
