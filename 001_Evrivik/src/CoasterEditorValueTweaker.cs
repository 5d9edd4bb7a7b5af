using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class CoasterEditorValueTweaker : MonoBehaviour
{
    public int MaxLateralDistanceBetweenNodes = 30;
    public int MaxVerticalDistanceBetweenNodes = 30;
    public int MinLateralDistanceToMergeNodes = 10;
    public int MinVerticalDistanceToMergeNodes = 10;
}
