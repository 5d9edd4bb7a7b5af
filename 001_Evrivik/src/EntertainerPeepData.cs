using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

/// <summary>
/// Set on an entertainer peep prefab: its walking speed and, for a seasonal entertainer, the
/// season it belongs to.
/// </summary>
public class EntertainerPeepData : MonoBehaviour
{
	// The prefab sets the speed; 5 is chosen here for a peep without one.
	public float speed = 5f;
	public bool isSeasonal;
	public FilterEnum typeKey;
}
