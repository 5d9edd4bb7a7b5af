/*
 * Declares a path-connection mission that adds nothing to MissionObjective beyond its constructor.
 */
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.UI;
using Evrivik.RCTM;

public class MissionConnectPath : MissionObjective, IEventObserver
{
	public MissionConnectPath () : base ()
	{}
}
