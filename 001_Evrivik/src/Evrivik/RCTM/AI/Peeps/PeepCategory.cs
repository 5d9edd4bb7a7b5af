/*
 * Turns a single profile value into an age group and a ride preference when the object is built.
 * Both derived fields are public and serializable, so they can be edited after construction and
 * need not stay consistent with profileType. Profiles without their own case fall back to the same
 * pair as KidLow.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;
using UnityEngine;

namespace Evrivik.RCTM.AI.Peeps
{
    [Serializable]
    public class PeepCategory
    {
        public PeepAgeProfileTypeEnum profileType;
        public PeepAge age;
        public RidePreference ridePreference;

        /// <summary>
        /// Age and ride preference come from one switch over the profile. For example, TeenVeryHigh
        /// gives Teen with VeryHigh, and AdultMedium gives Adult with Medium.
        /// </summary>
        public PeepCategory(PeepAgeProfileTypeEnum profileType)
        {
            this.profileType = profileType;
            switch (profileType)
            {
                case PeepAgeProfileTypeEnum.KidLow:
                    this.age = PeepAge.Kid;
                    this.ridePreference = RidePreference.Low;
                    break;
                case PeepAgeProfileTypeEnum.KidMedium:
                    this.age = PeepAge.Kid;
                    this.ridePreference = RidePreference.Medium;
                    break;
                case PeepAgeProfileTypeEnum.TeenHigh:
                    this.age = PeepAge.Teen;
                    this.ridePreference = RidePreference.High;
                    break;
                case PeepAgeProfileTypeEnum.TeenVeryHigh:
                    this.age = PeepAge.Teen;
                    this.ridePreference = RidePreference.VeryHigh;
                    break;
                case PeepAgeProfileTypeEnum.AdultMedium:
                    this.age = PeepAge.Adult;
                    this.ridePreference = RidePreference.Medium;
                    break;
                case PeepAgeProfileTypeEnum.AdultHigh:
                    this.age = PeepAge.Adult;
                    this.ridePreference = RidePreference.High;
                    break;
                // None and any value without its own case end up as Kid with Low, so an unexpected
                // profile still yields a valid pair.
                case PeepAgeProfileTypeEnum.None:
                default:
                    this.age = PeepAge.Kid;
                    this.ridePreference = RidePreference.Low;
                    break;
            }
        }

        [Serializable]
        public enum PeepAge { Kid, Teen, Adult }

        [Serializable]
        public enum RidePreference { Low, Medium, High, VeryHigh, Extreme }
    }
}
