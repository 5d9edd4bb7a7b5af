using System.Collections.Generic;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Composites;
using CarbonCore.Unity.Utils.Logic.Enums;

namespace CarbonCore.Unity.Utils.Logic.Enums
{
	public enum BehaviorTreeStatus
	{
		Success,
		Failure,
		Running
	}

	public enum BehaviorTreeCompositeMode
	{
		/// <summary>Runs the children in order until one fails or runs.</summary>
		Sequence,
		/// <summary>Runs the children in order until one succeeds or runs.</summary>
		Selector
	}
}

namespace CarbonCore.Unity.Utils.Logic.Composites
{
	/// <summary>
	/// A node of a behaviour tree: Execute runs it and leaves its result in Status.
	/// </summary>
	public abstract class BehaviorTreeNode
	{
		public BehaviorTreeStatus Status { get; protected set; }

		public void Execute(BehaviorTreeContext context)
		{
			DoExecute(context);
		}

		protected abstract void DoExecute(BehaviorTreeContext context);
	}
}

namespace CarbonCore.Unity.Utils.Logic.BehaviorTree
{
	/// <summary>
	/// The state a tree's nodes share while it runs; games derive their own.
	/// </summary>
	public class BehaviorTreeContext
	{
	}

	/// <summary>
	/// A node that does the work itself: DoExecute sets Status.
	/// </summary>
	public abstract class BehaviorTreeLeafNode : BehaviorTreeNode
	{
	}

	/// <summary>
	/// A sequence or selector over its children, run from the first child on every Execute (what
	/// a run has to carry over lives in the context). A child that answers Running stops the run
	/// and the node answers Running.
	/// </summary>
	public class BehaviorTreeCompositeNode : BehaviorTreeNode
	{
		private readonly List<BehaviorTreeNode> children = new List<BehaviorTreeNode>();

		public BehaviorTreeCompositeMode Mode { get; set; }

		public void AddChild(BehaviorTreeNode child)
		{
			children.Add(child);
		}

		protected override void DoExecute(BehaviorTreeContext context)
		{
			// A sequence stops at the first child that does not succeed, a selector at the first
			// that does not fail.
			BehaviorTreeStatus passOn = Mode == BehaviorTreeCompositeMode.Sequence ? BehaviorTreeStatus.Success : BehaviorTreeStatus.Failure;
			for (int i = 0; i < children.Count; i++)
			{
				BehaviorTreeNode child = children[i];
				child.Execute(context);
				if (child.Status != passOn)
				{
					Status = child.Status;
					return;
				}
			}
			Status = passOn;
		}
	}
}

namespace CarbonCore.Unity.Utils.Contracts.BehaviorTree
{
	/// <summary>
	/// A behaviour tree: each Execute runs the root once against the context.
	/// </summary>
	public class BehaviorTree
	{
		public BehaviorTreeNode Root { get; set; }

		public void Execute(BehaviorTreeContext context)
		{
			if (Root != null)
			{
				Root.Execute(context);
			}
		}
	}
}
