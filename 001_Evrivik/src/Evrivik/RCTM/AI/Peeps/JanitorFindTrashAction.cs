/*
 * Sends a janitor toward the nearest dirty path tile it covers, or on a random staff walk when
 * there is none, and records how the walk ended. Start reads the shared coverage map from
 * CoverageSystem and keeps only tiles that this staff member covers, that are connected to the
 * entrance and that are not clean. It then picks the tile with the smallest squared distance. The
 * controller's end callback runs WalkEnded, which stores the result and final position before
 * calling End.
 */
using UnityEngine;
using Evrivik.RCTM.Core.AI;
using System;
using System.Collections.Generic;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.Coverage;

namespace Evrivik.RCTM.AI.Peeps
{
    public class JanitorFindTrashAction : Evrivik.RCTM.Core.AI.Action
    {
        /// <summary>
        /// Where the walk stopped; it is set only when the controller reports
        /// WalkingFinishedEventArgs and otherwise keeps its previous value.
        /// </summary>
        public Vector3 finalPosition;
        public JanitorFindTrashAction(IActionContext context) : base(context) { }

        public override void Start()
        {
            StaffActor staffActor = this.actionContext as StaffActor;

            AnimateEventArgs animate = new AnimateEventArgs();
            animate.type = AnimateEventArgs.AnimType.Show;
            staffActor.Animate(animate);
            
            staffActor.Controller.actionEndedCallback += WalkEnded;

            
            //Get world & Coverage
            World world = ParkManager.currentParkManager.GetWorld();
            Dictionary<Point, List<ParkEntity>> JanitorByPathTile = CoverageSystem.Instance().JanitorByPathTile;

            //Get list of Trash Blocks for this Janitor
            List<WorldBlock> threshold = new List<WorldBlock>();
            foreach (KeyValuePair<Point, List<ParkEntity>> JanitorCover in JanitorByPathTile)
            {
                // A tile can be covered by several staff entities, so the tile counts for this
                // janitor only when the actor's owner entity appears in that tile's list.
                if (JanitorCover.Value.Contains(staffActor.ownerEntity))
                {
                    WorldBlock land = world[JanitorCover.Key.x, JanitorCover.Key.y];
                    if (land.ConnectedToEntrance && !land.IsClean())
                    {
                        threshold.Add(land);
                    }
                }
            }

            //Get closest block if there are blocks
            if (threshold != null && threshold.Count > 0)
            {      

                WorldBlock currentBlock = world.GetBlockAtPosition(staffActor.ActorPosition);
                WorldBlock closestBlock = null;
                int closestDistance = int.MaxValue;

                //Pick one locally closest block
                for(int i = 0; i < threshold.Count; i++)
                {
                    int SqrDistance = threshold[i].GetSqrDistance(currentBlock);
                    // The strict comparison keeps the first tile found when distances are equal,
                    // so ties follow the dictionary's enumeration order.
                    if(closestDistance > SqrDistance)
                    {
                        closestDistance = SqrDistance;
                        closestBlock = threshold[i];
                    }
                }

                // This is reached only if every candidate distance equals int.MaxValue, and the
                // janitor is then sent to the block it stands on.
                if(closestBlock == null)
                {
                    closestBlock = currentBlock;
                }
                
                staffActor.Controller.GoToDestination(closestBlock, null);
            }
            else
            {
                staffActor.Controller.SelectRandomStaffDestination();
            }

            base.Start();
        }

        public override void End()
        {
            base.End();
        }

        public void WalkEnded(EventArgs args)
        {
            WalkingFinishedEventArgs result = args as WalkingFinishedEventArgs;
            
            if (result != null)
            {
                this.result = result.Result;
                this.finalPosition = result.FinalPosition;
            }
            else
            {
                this.result = false;
            }

            Actor actor = this.actionContext as Actor;
            actor.Controller.actionEndedCallback -= WalkEnded;
            End();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
