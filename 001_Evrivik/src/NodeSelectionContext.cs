/// <summary>
/// Which kind of node, if any, a selection refers to.
/// </summary>
public enum NodeSelectionContext
{
	noNode,
	firstNode,
	lastNode,
	removableNode,
	nonRemovableNode
}
