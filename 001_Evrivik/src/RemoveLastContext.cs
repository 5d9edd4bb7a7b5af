/// <summary>
/// Marks a remove-last case as removable or non-removable.
/// </summary>
public enum RemoveLastContext
{
	removable,
	nonRemovable
}
