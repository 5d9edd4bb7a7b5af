/*
 * Moves an actor to a chosen world block and reports when it gets there. A target is picked at
 * random from the pathfinding blocks, from the path tiles covered by a staff member's owner
 * entity, or as the first walkable neighbour, and is handed to GoToDestination. GoToDestination
 * either reports at once (the actor is already there, or the walk is virtual) or starts an A*
 * coroutine. OnAStarFinished turns the found nodes into lane-shifted 3D points and asks the actor
 * to animate them, and the actor's later call to AnimationEnded raises actionEndedCallback. The
 * request fields and args carry state between these calls, and Dispose clears parent so a late A*
 * result is ignored.
 */
using UnityEngine;
using Assets.Scripts.AI.Peeps.Events;
using System.Collections.Generic;
using Evrivik.RCTM.Coverage;
using Copper.Utils;
using System;
using Evrivik.RCTM.Core.AI;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class AIController : IDisposable
    {
        /// <summary>
        /// Side of the path the actor walks on. GetWalkingLinePoints moves points 1.25 units to the
        /// left or right of travel for Left and Right, and leaves them in place for Center.
        /// </summary>
        public enum WalkLine
        {
            Left,
            Center,
            Right
        };

        /// <summary>
        /// The lane offset is 10f / TileDivision, so 10 / 8 = 1.25 world units sideways from a path
        /// point.
        /// </summary>
        protected const float TileDivision = 8f;

        private Actor parent;
        private Vector3 forwardDir;
        private float speed;
        private const float speedMultiplier = 1f;
        private const float c_Speed = 0.001f;
        /// <summary>
        /// The animation currently awaited. OnAStarFinished sets it for walks and
        /// MecaninStaffAnimationCalled sets it for other types; AnimationEnded reads and clears it.
        /// </summary>
        private AnimateEventArgs args;
        protected WalkLine walkingLine;
        /// <summary>
        /// The latest walk request, stored before pathfinding starts so OnAStarFinished can read
        /// it. A newer request overwrites it, so the callback sees whatever was stored last.
        /// </summary>
        private WorldBlock origin;
        private WorldBlock destination;
        private ParkEntity destinationEntity;
        private bool isWalkingToEntrance;
        /// <summary>
        /// Raised with WalkingFinishedEventArgs when a walk ends or fails, and with the
        /// AnimateEventArgs themselves when a Wave or Clean animation ends.
        /// </summary>
        public event AIControllerActionFinished actionEndedCallback;

        public AIController(Actor obj)
        {
            speed = (SimulationParameters.GetPeepWalkingSpeed() * speedMultiplier);
            parent = obj;
            // The cast maps 0, 1 and 2 to Left, Center and Right, so each actor gets a random
            // lane.
            int rnd = RandomNumberGenerator.Instance.Range(0, 3);
            walkingLine = (WalkLine)rnd;
        }

        public WalkLine WalkingLine
        {
            get
            {
                return walkingLine;
            }
            set
            {
                walkingLine = value;
            }
        }

        /// <summary>
        /// Only StaffActor parents do anything here. Candidates are path tiles whose coverage list
        /// holds the owner entity and that are connected to the entrance. Any staff type other than
        /// Entertainer or Janitor keeps the empty dictionary, so no tile qualifies and the walk is
        /// reported finished at once with distance 0.
        /// </summary>
        public void SelectRandomStaffDestination()
        {
            if (!(parent is StaffActor))
            {
                return;
            }
            StaffActor staffParent = (StaffActor)parent;
            World world = ParkManager.currentParkManager.GetWorld();
            Dictionary<Point, List<ParkEntity>> reference = new Dictionary<Point, List<ParkEntity>>();
            switch (staffParent.staffType)
            {
                case StaffPeepComponent.StaffType.Entertainer:
                    reference = CoverageSystem.Instance().EntertainerByPathTile;
                    break;
                case StaffPeepComponent.StaffType.Janitor:
                    reference = CoverageSystem.Instance().JanitorByPathTile;
                    break;
            }
            List<WorldBlock> list = new List<WorldBlock>();
            foreach (KeyValuePair<Point, List<ParkEntity>> kvp in reference)
            {
                if (kvp.Value.Contains(staffParent.ownerEntity))
                {
                    WorldBlock block = world[kvp.Key.x, kvp.Key.y];
                    if (block.ConnectedToEntrance)
                    {
                        list.Add(block);
                    }
                }
            }
            if (list == null || list.Count <= 0)
            {
                DestinationWalkFinished(true, 0, staffParent.ActorPosition);
            }
            else
            {
                int index = RandomNumberGenerator.Instance.Range(0, list.Count);
                WorldBlock result = list[index];
                WorldBlock worldBlock = world.GetBlockAtPosition(parent.ActorPosition);
                int attempts = 0;
                // Up to four redraws try to avoid the block the actor stands on. If every draw
                // hits it, GoToDestination sees origin equal to destination and reports arrival
                // with distance 0.
                while (result == worldBlock && attempts < 4)
                {
                    index = RandomNumberGenerator.Instance.Range(0, list.Count);
                    result = list[index];
                    attempts++;
                }
                GoToDestination(result, null);
            }
        }

        public void SelectRandomDestination(bool isVirtual = false)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            List<WorldBlock> pathFindingBlocksAsList = world.GetPathFindingBlocksAsList();
            int index = RandomNumberGenerator.Instance.Range(0, pathFindingBlocksAsList.Count);
            WorldBlock result = pathFindingBlocksAsList[index];
            WorldBlock worldBlock = world.GetBlockAtPosition(parent.ActorPosition);
            int attempts = 0;
            while (result == worldBlock && attempts < 4)
            {
                index = RandomNumberGenerator.Instance.Range(0, pathFindingBlocksAsList.Count);
                result = pathFindingBlocksAsList[index];
                attempts++;
            }

            // A virtual walk moves nothing. It reports success at the target's position, using the
            // block distance truncated to int as the distance travelled: 3.7 becomes 3.
            if (isVirtual)
            {
                int virtualPeepSpeed = (int)result.GetDistance(worldBlock);
                DestinationWalkFinished(true, virtualPeepSpeed, result.Get3DPosition());
            }
            else
            {
                GoToDestination(result, null, isVirtual);
            }
        }

        /// <summary>
        /// Returns false and starts nothing when the current block has no walkable neighbour.
        /// Otherwise it begins a walk to that neighbour.
        /// </summary>
        public bool SendToNeighbourBlock()
        {
            World world = ParkManager.currentParkManager.GetWorld();
            WorldBlock origin = world.GetBlockAtPosition(parent.ActorPosition);
            WorldBlock worldBlock = origin.GetFirstWalkableNeighbour();
            if (worldBlock == null)
            {
                return false;
            }
            GoToDestination(worldBlock, null);
            return true;
        }

        public void GoToDestination(WorldBlock destination, ParkEntity destinationEntity, bool isVirtual = false, bool isWalkingToEntrance = false)
        {
            World world = ParkManager.currentParkManager.GetWorld();
            var origin = world.GetBlockAtPosition(parent.ActorPosition);
            // An actor standing off the grid gets no walk and no actionEndedCallback.
            if (origin == null)
                return;
            if (origin == destination)
            {
                DestinationWalkFinished(true, 0, origin.Get3DPosition());
            }
            else
            {
                if (isVirtual)
                {
                    int movementPerTick = (int)destination.GetDistance(origin);
                    DestinationWalkFinished(true, movementPerTick, destination.Get3DPosition());
                }
                else
                {
                    AsynchGoToDestination(origin, destination, destinationEntity, isWalkingToEntrance);
                }
            }
        }

        /// <summary>
        /// The request is stored before a blocked destination is swapped, so this.destination keeps
        /// the requested block, and OnAStarFinished uses that block for the entrance position. A
        /// blocked target is replaced by a walkable neighbour, preferring the one from
        /// GetFirstWalkableNeighbourConnected. If no neighbour is found, A* is asked for the
        /// blocked block itself.
        /// </summary>
        private void AsynchGoToDestination(WorldBlock origin, WorldBlock destination, ParkEntity destinationEntity, bool isWalkingToEntrance)
        {
            Pathfinder pathfinder = new Pathfinder();
            this.origin = origin;
            this.destination = destination;
            this.destinationEntity = destinationEntity;
            this.isWalkingToEntrance = isWalkingToEntrance;
            if ((destination).IsBlocked())
            {
                WorldBlock walkable = (destination).GetFirstWalkableNeighbourConnected();
                if (walkable == null)
                    walkable = (destination).GetFirstWalkableNeighbour();
                if (walkable != null)
                    destination = walkable;
            }


            // The search runs as a coroutine, so OnAStarFinished arrives on a later frame,
            // possibly after Dispose.
            CoroutineRunner.RunCoroutine(pathfinder.OptimizedAStar(origin, destination, OnAStarFinished));
        }

        void OnAStarFinished(bool hasSucceded, List<Node> aStarPathList, int resultCost)
        {
            if (parent == null)
                return;
            // A failed search still walks its partial path when that path has at least two nodes.
            // Only a failure with zero or one node reaches the failure branch.
            if (hasSucceded || aStarPathList.Count > 1)
            {
                List<Node> originalPathList = new List<Node>(aStarPathList);
                // Vector3.zero means no extra final point: if the lookups leave it at zero,
                // nothing is appended.
                Vector3 entrancePosition = Vector3.zero;

                // A walk to an entity appends the position beside that entity, next to the last
                // path node. A walk to an entrance appends the entrance position of the requested
                // block.
                if (destinationEntity != null)
                {
                    ((WorldBlock)originalPathList[originalPathList.Count - 1]).GetNeighbouringParkEntityPositionForWalking(destinationEntity, out entrancePosition);
                }
                else if (isWalkingToEntrance)
                {
                    entrancePosition = destination.GetEntrancePosition();
                }

                // For example, 5 path nodes plus an entrance point give 6 points.
                int wantedPathNodeCount = originalPathList.Count
                    + ((entrancePosition != Vector3.zero) ? 1 : 0);
                Vector3[] path = new Vector3[wantedPathNodeCount];
                for (int i = 0; i < originalPathList.Count; i++)
                {
                    path[i] = originalPathList[i].Get3DPosition();
                }
                if (entrancePosition != Vector3.zero)
                {
                    path[wantedPathNodeCount - 1] = entrancePosition;
                }
                path = GetWalkingLinePoints(path);
                args = new AnimateEventArgs();
                // Duration scales with path cost: cost 40 at speed 0.05 lasts 2. The cost is kept
                // so AnimationEnded can report it as the distance walked.
                args.duration = resultCost * speed;
                args.path = path;
                args.type = AnimateEventArgs.AnimType.Walk;
                args.cost = resultCost;
                parent.Animate(args);
            }
            else
            {
                // Failure is reported at the stored origin. If a staff member's owner entity has a
                // StaffBrick, the staff is respawned when the owner is connected to the entrance,
                // with type None if the owner is neither an entertainer nor a janitor booth;
                // otherwise the brick's staff is destroyed. Guests are flagged to exit instead.
                this.DestinationWalkFinished(hasSucceded, 0, origin.Get3DPosition());
                if (parent is StaffActor)
                {
                    StaffActor peepPark = (StaffActor)parent;
                    StaffBrick staffMachine = peepPark.ownerEntity.construction.GetBrick<StaffBrick>();
                    if (staffMachine != null)
                    {
                        if (peepPark.ownerEntity.ConnectedToEntrance)
                        {
                            StaffPeepComponent.StaffType staffType = StaffPeepComponent.StaffType.None;
                            if (ParkEntityIdentityHelper.IsParkEntityEntertainer(peepPark.ownerEntity))
                            {
                                staffType = StaffPeepComponent.StaffType.Entertainer;
                            }
                            else if (ParkEntityIdentityHelper.IsParkEntityJanitorBooth(peepPark.ownerEntity))
                            {
                                staffType = StaffPeepComponent.StaffType.Janitor;
                            }
                            ParkManager.currentPark.PeepSpawner.SpawnStaff(peepPark.ownerEntity, staffType);
                        }
                        else if (staffMachine.staff != null)
                        {
                            staffMachine.staff.Destroy();
                        }
                    }
                }
                else if (parent is GuestActor)
                {
                    GuestActor peepPark = (GuestActor)parent;
                    peepPark.Exit = true;
                }
            }
        }


        protected void DestinationWalkFinished(bool result, int distance, Vector3 finalPosition)
        {
            if (actionEndedCallback != null)
            {
                WalkingFinishedEventArgs args = new WalkingFinishedEventArgs();
                args.Distance = distance;
                args.Result = result;
                args.FinalPosition = finalPosition;
                actionEndedCallback(args);
            }
        }

        /// <summary>
        /// A Walk reports success at the last, lane-shifted path point, with the path cost as the
        /// distance. Wave and Clean pass the args themselves to the callback and are cleared only
        /// when a subscriber exists; without one they stay pending. Any other type, or null args,
        /// does nothing.
        /// </summary>
        public void AnimationEnded()
        {
            if (args != null)
            {
                if (args.type == AnimateEventArgs.AnimType.Walk)
                {
                    DestinationWalkFinished(true, (int)args.cost, args.path[args.path.Length - 1]);
                    args = null;
                }
                else if (args.type == AnimateEventArgs.AnimType.Wave || args.type == AnimateEventArgs.AnimType.Clean)
                {
                    if (actionEndedCallback != null)
                    {
                        actionEndedCallback(args);
                        args = null;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces any pending args, even a walk in progress, so the next AnimationEnded reports
        /// this type.
        /// </summary>
        public void MecaninStaffAnimationCalled(AnimateEventArgs.AnimType animType)
        {
            args = new AnimateEventArgs();
            args.type = animType;
        }

        public void Dispose()
        {
            parent = null;
            args = null;
        }

        /// <summary>
        /// Moves each point 1.25 units perpendicular to its travel direction. The first and inner
        /// points use their outgoing segment and the last point uses its incoming one. For travel
        /// along +z, Left subtracts 1.25 from x; along +x, Left adds 1.25 to z. A diagonal segment
        /// has neither x nor z at zero and leaves the point where it is.
        /// </summary>
        private Vector3[] GetWalkingLinePoints(Vector3[] originalPath)
        {
            // With zero or one point there is no segment to take a direction from, so the input
            // array is returned as it is.
            if (originalPath.Length <= 1)
            {
                return originalPath;
            }
            Vector3[] newPath = new Vector3[originalPath.Length];
            for (int i = 0; i < originalPath.Length; i++)
            {
                newPath[i] = originalPath[i];
                if (i == originalPath.Length - 1)
                {
                    Vector3 direction = originalPath[i] - originalPath[i - 1];
                    direction.Normalize();
                    // A zero-length step, where Normalize leaves a zero vector, or a purely
                    // vertical step also has x == 0. Since z is 0 too, the point is not shifted.
                    if (direction.x == 0)
                    {
                        switch (walkingLine)
                        {
                            case WalkLine.Left:
                                newPath[i].x = newPath[i].x - (direction.z * 10f / TileDivision);
                                break;
                            case WalkLine.Center:
                                break;
                            case WalkLine.Right:
                                newPath[i].x = newPath[i].x + (direction.z * 10f / TileDivision);
                                break;
                        }
                    }
                    else if (direction.z == 0)
                    {
                        switch (walkingLine)
                        {
                            case WalkLine.Left:
                                newPath[i].z = newPath[i].z + (direction.x * 10f / TileDivision);
                                break;
                            case WalkLine.Center:
                                break;
                            case WalkLine.Right:
                                newPath[i].z = newPath[i].z - (direction.x * 10f / TileDivision);
                                break;
                        }
                    }
                }
                else
                {
                    Vector3 direction = originalPath[i + 1] - originalPath[i];
                    direction.Normalize();
                    if (direction.x == 0)
                    {
                        switch (walkingLine)
                        {
                            case WalkLine.Left:
                                newPath[i].x = newPath[i].x - (direction.z * 10f / TileDivision);
                                break;
                            case WalkLine.Center:
                                break;
                            case WalkLine.Right:
                                newPath[i].x = newPath[i].x + (direction.z * 10f / TileDivision);
                                break;
                        }
                    }
                    else if (direction.z == 0)
                    {
                        switch (walkingLine)
                        {
                            case WalkLine.Left:
                                newPath[i].z = newPath[i].z + (direction.x * 10f / TileDivision);
                                break;
                            case WalkLine.Center:
                                break;
                            case WalkLine.Right:
                                newPath[i].z = newPath[i].z - (direction.x * 10f / TileDivision);
                                break;
                        }
                    }

                    // Inner points also shift for their incoming segment, unless the outgoing one
                    // already moved that axis. At a turn, the two
                    // segments move different axes, putting the point on the lane's corner.
                    // Example: in along +z, out along +x, Left gives x -1.25 and z +1.25.
                    if (i != 0)
                    {
                        direction = originalPath[i] - originalPath[i - 1];
                        direction.Normalize();
                        if (direction.x == 0 && newPath[i].x == originalPath[i].x)
                        {
                            switch (walkingLine)
                            {
                                case WalkLine.Left:
                                    newPath[i].x = newPath[i].x - (direction.z * 10f / TileDivision);
                                    break;
                                case WalkLine.Center:
                                    break;
                                case WalkLine.Right:
                                    newPath[i].x = newPath[i].x + (direction.z * 10f / TileDivision);
                                    break;
                            }
                        }
                        else if (direction.z == 0 && newPath[i].z == originalPath[i].z)
                        {
                            switch (walkingLine)
                            {
                                case WalkLine.Left:
                                    newPath[i].z = newPath[i].z + (direction.x * 10f / TileDivision);
                                    break;
                                case WalkLine.Center:
                                    break;
                                case WalkLine.Right:
                                    newPath[i].z = newPath[i].z - (direction.x * 10f / TileDivision);
                                    break;
                            }
                        }
                    }
                }
            }
            return newPath;
        }
    }
}
