using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI
{
    /// <summary>
    /// A staff member actor, tagged with its staff type and optionally tied to the park entity it
    /// belongs to.
    /// </summary>
    public class StaffActor : Actor
    {
        #region Public Member Variables
        public ParkEntity ownerEntity;

        /// <summary>
        /// Staff type. This will be used by pathfinder
        /// </summary>
        public StaffPeepComponent.StaffType staffType = StaffPeepComponent.StaffType.None;
        #endregion Public Member Variables

        #region C-tor/D-tor
        /// <summary>
        /// Initializes a new instance of the <see cref="StaffActor"/> class.
        /// </summary>
        /// <param name="initialPosition">Initial position.</param>
        /// <param name="entitiesListRef">Reference to a dictionnary of types/lists, to retrieve entities per type.</param>
        /// <param name="name">Display Name of the Actor.</param>
        /// <param name="timeInRide"></param>
        /// <param name="staffType">Type of Staff this Actor represents.</param>
        public StaffActor(Vector3 initialPosition,
                          Dictionary<CardTypeEnum, List<ParkEntity>> entitiesListRef,
                          string name,
                          float timeInRide,
                          StaffPeepComponent.StaffType staffType)
            :base(initialPosition, name, timeInRide)
        {
            // The entity list argument is ignored, and only the staff type is kept beyond what the
            // base constructor receives.
            this.staffType = staffType;            
        }
        #endregion // C-tor/D-tor

        // profile of the owner entity
        public void SetStaffProfile(ParkEntity ownerEntity)
        {
            // Replaces any previously assigned owner entity, and passing null clears it.
            this.ownerEntity = ownerEntity;
        }
    }
}
