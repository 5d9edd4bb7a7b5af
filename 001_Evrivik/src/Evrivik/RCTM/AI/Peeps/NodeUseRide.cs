/*
 * Behavior-tree leaf that decides whether a peep who has reached its destination may use it, and
 * what happens next. It reads the peep's state from PeepBehaviorContext: in Ready_To_Use_Entity it
 * checks the destination's bricks for price, breakage and load, plus path connectivity and opening
 * hours. It then either admits the peep or turns it away. After a ride it sends the peep on a
 * random walk. Every branch resets the state to None except admission, which moves it to
 * Just_Used_Entity so the next tick takes the post-ride path.
 */
using UnityEngine;
using CarbonCore.Unity.Utils.Contracts.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.BehaviorTree;
using CarbonCore.Unity.Utils.Logic.Enums;
using Assets.Scripts.AI.Peeps.Events;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class NodeUseRide : BehaviorTreeLeafNode
    {
        public NodeUseRide()
            : base()
        {
        }

        protected override void DoExecute(BehaviorTreeContext context)
        {
            PeepBehaviorContext currentContext = context as PeepBehaviorContext;
            Actor peep = currentContext.actor;

            if (currentContext.State == PeepBehaviorContext.BehaviorState.Ready_To_Use_Entity)
            {
                // Defaults mean "no price opinion": without a collectable brick, or with a default
                // price of 0, the bonus stays 0 and the status None.
                float scaledBonus = 0;
                bool hasPriceBonus = false;
                EntrancePriceBonusTypeEnum status = EntrancePriceBonusTypeEnum.None;

                CollectableBrick collectableBrick = peep.DestinationEntity.construction.GetBrick<CollectableBrick>();
                if (collectableBrick != null)
                {
                    // Set whenever the brick exists, even when the default price is 0; in that
                    // case the price test below compares tolerance against 0 with status None.
                    hasPriceBonus = true;

                    if (collectableBrick.GetDefaultPrice() != 0)
                    {
                        int differenceRidePrice = collectableBrick.GetPriceDifference();
                        SimulationParameters.RidePriceRatioBonusInfo ridePriceBonus = SimulationParameters.GetRidePriceBonus(differenceRidePrice);
                        scaledBonus = ridePriceBonus.ridePriceBonus.priceRatioBonus;
                        status = ridePriceBonus.status;
                    }
                }

                bool isBroken = false;
                BreakableBrick breakableBrick = peep.DestinationEntity.construction.GetBrick<BreakableBrick>();
                if (breakableBrick != null)
                {
                    isBroken = breakableBrick.IsBroken;
                }

                bool isFull = false;
                bool dangerousRideLoad = false;
                BasicBrick brickIsFull = peep.DestinationEntity.construction.GetBrick<BasicBrick>();
                if (brickIsFull != null)
                {
                    isFull = brickIsFull.IsFull();
                    // Load is compared with the configured maximum threshold; this flag only
                    // decides whether a full ride produces a thought, not whether the peep is
                    // refused.
                    dangerousRideLoad = brickIsFull.GetRideLoad(true) >= PeepsThoughtsDisplayManager.Instance.Parameters.rideFullTriggers.fullRidelCheckTresholdMax;
                }

                WorldBlock block = currentContext.awarenessComponent.GetCurrentBlock();
                bool _isConnected = block.IsConnectedToParkEntity(peep.DestinationEntity);
                // Refusal if any check fails. Price refusal needs all three parts: for example,
                // tolerance 0.5 above bonus 0.2 with a status ordinal of 4 refuses, while the same
                // numbers with ordinal 3 admit the peep.
                if (!_isConnected || isFull || isBroken || (!peep.DestinationEntity.IsOpen || (hasPriceBonus && (peep.Profile.priceRatioTolerance > scaledBonus && (int)status > 3))))
                {
                    bool enableRandomWalkBack = false;

                    // The branches are tested in order, so only the first failing reason is
                    // voiced. A full ride below the dangerous load, a closed ride, or a price
                    // refusal whose status is not TooExpensive still refuses here but leaves the
                    // thought at None.
                    PeepThoughtEventArgs.ThoughtType exprimedThought = PeepThoughtEventArgs.ThoughtType.None;
                    if (!_isConnected)
                    {
                        exprimedThought = PeepThoughtEventArgs.ThoughtType.CannotRideNotConnected;
                        // With only one entity in the park, a failed branch would just pick the
                        // same destination again, so the peep walks away instead and the node
                        // reports Running.
                        if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() == 1)
                        {
                            enableRandomWalkBack = true;
                        }
                    }
                    else if ((isFull && dangerousRideLoad))
                    {
                        exprimedThought = PeepThoughtEventArgs.ThoughtType.CannotRideFullRide;
                        if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() == 1)
                        {
                            enableRandomWalkBack = true;
                        }
                    }
                    else if (isBroken)
                    {
                        exprimedThought = PeepThoughtEventArgs.ThoughtType.CannotRideBroken;
                        if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() == 1)
                        {
                            enableRandomWalkBack = true;
                        }
                    }
                    else if (!peep.DestinationEntity.IsOpen)
                    {
                        if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() == 1)
                        {
                            enableRandomWalkBack = true;
                        }
                    }
                    else if (hasPriceBonus && status == EntrancePriceBonusTypeEnum.TooExpensive)
                    {
                        exprimedThought = PeepThoughtEventArgs.ThoughtType.CannotRideTooExpensive;
                        if (ParkManager.currentPark != null && ParkManager.currentPark.GetTotalParkEntitiesAmount() == 1)
                        {
                            enableRandomWalkBack = true;
                        }
                    }

                    PeepActivityOvertimeDecayData peepActivityOvertimeData = SimulationParameters.GetPeepActivityOvertimeDecayData();
                    // The activity decay is charged on every refusal, so a wasted trip still
                    // changes fun, hygiene and food.
                    peep.PeepNeeds.AddValuesToNeeds(peepActivityOvertimeData.funPerActivityDecay, peepActivityOvertimeData.hygienePerActivityDecay, peepActivityOvertimeData.foodPerActivityDecay);

                    if (enableRandomWalkBack)
                    {
                        peep.CurrentAction = new RandomWalkAction(peep, false);
                        this.Status = BehaviorTreeStatus.Running;
                    }
                    else
                    {
                        // Failure lets the parent selector move on to its next child in the same
                        // pass.
                        this.Status = BehaviorTreeStatus.Failure;
                    }

                    if (exprimedThought != PeepThoughtEventArgs.ThoughtType.None)
                    {
                        PeepThoughtEventArgs thoughtEvent = new PeepThoughtEventArgs();
                        thoughtEvent.type = exprimedThought;
                        thoughtEvent.parkEntityThoughtAbout = peep.DestinationEntity;
                        peep.ExpressIdea(thoughtEvent);
                    }

                    // Clearing the state keeps the next tick from retrying this same entity
                    // through the Ready_To_Use_Entity branch.
                    currentContext.State = PeepBehaviorContext.BehaviorState.None;
                }
                else
                {
                    if (brickIsFull != null)
                    {
                        // The entity's occupancy is raised before the ride action starts, so later
                        // peeps checking IsFull see this one.
                        brickIsFull.AddPeepToEntity();
                    }
                    peep.CurrentAction = new UseRideAction(peep);
                    this.Status = BehaviorTreeStatus.Running;
                    currentContext.State = PeepBehaviorContext.BehaviorState.Just_Used_Entity;
                }
            }
            else if (currentContext.State == PeepBehaviorContext.BehaviorState.Just_Used_Entity)
            {
                // Post-ride walk passes true as the second argument, unlike the refusal walk-back
                // and NodeWalkRandomDestination, which pass false; this branch does not assign
                // Status.
                peep.CurrentAction = new RandomWalkAction(peep, true);
                currentContext.State = PeepBehaviorContext.BehaviorState.None;
            }
            else
            {
                // Any other state means this node has nothing to do, so it fails and lets the
                // selector try the other branches.
                this.Status = BehaviorTreeStatus.Failure;

                currentContext.State = PeepBehaviorContext.BehaviorState.None;
            }
        }
    }
}
