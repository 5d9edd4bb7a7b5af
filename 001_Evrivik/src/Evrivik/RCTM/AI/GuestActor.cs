using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI
{
    /// <summary>
    /// A visitor actor. The entity list argument is accepted but not stored or passed to the base
    /// class.
    /// </summary>
    public class GuestActor : Actor
    {
        #region C-tor/D-tor
        /// <summary>
        /// Initializes a new instance of the <see cref="GuestActor"/> class.
        /// </summary>
        /// <param name="initialPosition">Initial position.</param>
        /// <param name="entitiesListRef">Reference to a dictionnary of types/lists, to retrieve entities per type.</param>
        /// <param name="name">Display Name of the Actor.</param>
        /// <param name="timeInRide"></param>
        public GuestActor(Vector3 initialPosition, 
                          Dictionary<CardTypeEnum, List<ParkEntity>> entitiesListRef, 
                          string name, 
                          float timeInRide)
            :base(initialPosition, name, timeInRide)
        {
        }
        #endregion // C-tor/D-tor
    }
}
