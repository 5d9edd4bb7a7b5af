/*
 * View with no members of its own; its behaviour comes entirely from BaseView.
 */
using Copper;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Evrivik.RCTM.Views
{
	public class DebugInfoView : BaseView
	{
	}
}
