public enum NatureEvents
{
	/// <summary>
	/// Day and night switched; lights follow it.
	/// </summary>
	DayNightTimeChanged
}
