/// <summary>The kinds of path the terraform tool paints; NORMAL is the default id 1 that the park editor also falls back to.</summary>
public enum PathID
{
    NORMAL = 1,
}
