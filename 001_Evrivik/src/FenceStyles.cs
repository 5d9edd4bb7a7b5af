/// <summary>The fence styles the terraform tool builds; Classic is the default id 1 (0 is Fence.NO_FENCE).</summary>
public enum FenceStyles
{
    Classic = 1,
}
