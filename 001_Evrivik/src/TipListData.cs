/// <summary>
/// A Data class that holds info about a list of tips.
/// </summary>
/// 
using UnityEngine;

[System.Serializable]
public class TipListData
{
	#region public Variables
	public int listId;
	/// <summary>
	/// An array of strings with no length limit or null check here.
	/// </summary>
	public string[] tip;
	#endregion
}
