/*
 * Serializable record for one tutorial step: what triggers it, its position in the sequence, skip
 * rules, panel layout and blocking, and the marker and text to show.
 */
using System;

using Evrivik.RCTM.GeneratedEnums;

[Serializable]
public class TutorialSequenceData
{
	/// <summary>
	/// Key of the tutorial in the associated tutorials table.
	/// </summary>
	public int id;

	/// <summary>
	/// Together with gameContext and triggerLevel, this describes when the sequence starts.
	/// </summary>
	public string sequenceTrigger;
	public GameContextEnum gameContext;

	public int triggerLevel;

	public int sequence;
	public int step;
	public string stepRatio;

	public bool canSkip;
	/// <summary>
	/// Used together with canSkip for skipping.
	/// </summary>
	public int[] skipDependency;

	public bool tapToClose;

	/// <summary>
	/// The anchor, pivot, position and width values lay out the tutorial panel.
	/// </summary>
	public float panelAnchorHorizontal;
	public float panelAnchorVertical;

	public float panelPivotHorizontal;
	public float panelPivotVertical;

	public float panelPositionHorizontal;
	public float panelPositionVertical;

	public float panelWidth;
	public bool flip;

	public bool fullBlockPanel;
	public bool partialBlockPanel;
	public bool grayedBlockPanel;

	/// <summary>
	/// The string fields default to empty rather than null, so data without these values still has
	/// non-null strings.
	/// </summary>
	public string pointOfInterest = string.Empty;
	public bool marker;
	public string markerAngle = string.Empty;
	public string[] text;

	public string triggerId = string.Empty;
	public string logOnStart = string.Empty;
	public string logOnComplete = string.Empty;
}
