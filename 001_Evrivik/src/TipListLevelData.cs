/// <summary>
/// A Data class that holds info about which tip list to check for a level range.
/// </summary>
/// 
using UnityEngine;

[System.Serializable]
public class TipListLevelData
{
	#region public Variables
	/// <summary>
	/// The range bounds are not checked here, and neither is the rule that minLevel stays at or
	/// below maxLevel.
	/// </summary>
	public int minLevel;
	public int maxLevel;
	public int listToCheck;
	#endregion
}
