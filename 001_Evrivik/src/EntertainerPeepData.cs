using Evrivik.RCTM.GeneratedEnums;
using UnityEngine;

/// <summary>
/// Set on an entertainer peep prefab: its walking speed and, for a seasonal entertainer, the
/// season it belongs to.
/// </summary>
public class EntertainerPeepData : MonoBehaviour
{
	public float speed = 5f;
	public bool isSeasonal;
	public FilterEnum typeKey;
}
