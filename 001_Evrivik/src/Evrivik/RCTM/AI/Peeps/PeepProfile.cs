/*
 * Holds a visitor's category, price ratio tolerance and food preference as public fields. The
 * constructors either build a PeepCategory from an age profile type or take one as given. == and
 * != compare profiles by content, while Equals and GetHashCode keep the object defaults, so two
 * profiles can be == without Equals being true.
 */
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class PeepProfile
    {
        public PeepCategory peepCategory;
        public float priceRatioTolerance;
        public FoodTypeEnum foodPreference;

        /// <summary>
        /// The default profile has no category, a tolerance of 1 and a FastFood preference.
        /// </summary>
        public PeepProfile()
        {
            this.peepCategory = null;
            this.priceRatioTolerance = 1f;
            this.foodPreference = FoodTypeEnum.FastFood;
        }

        /// <summary>
        /// Builds a new PeepCategory from the profile type; the tolerance defaults to 1.
        /// </summary>
        public PeepProfile(PeepAgeProfileTypeEnum profileType, FoodTypeEnum foodPreference, float priceTolerance = 1f)
        {
            this.peepCategory = new PeepCategory(profileType);
            this.priceRatioTolerance = priceTolerance;
            this.foodPreference = foodPreference;
        }

        /// <summary>
        /// Keeps the given category reference as it is, so profiles built this way share it.
        /// </summary>
        public PeepProfile(PeepCategory peepCategory, FoodTypeEnum foodPreference, float priceTolerance = 1f)
        {
            this.peepCategory = peepCategory;
            this.priceRatioTolerance = priceTolerance;
            this.foodPreference = foodPreference;
        }

        public static bool operator == (PeepProfile first, PeepProfile second)
        {
            // Only age, profileType and priceRatioTolerance are compared, and foodPreference takes
            // no part. Null profiles or categories are equal only to null. The tolerance is
            // compared exactly as a float.
            if (ReferenceEquals(first, second))
                return true;
            if (ReferenceEquals(first, null) || ReferenceEquals(second, null))
                return false;
            if (ReferenceEquals(first.peepCategory, null) || ReferenceEquals(second.peepCategory, null))
                return ReferenceEquals(first.peepCategory, second.peepCategory) &&
                       first.priceRatioTolerance == second.priceRatioTolerance;
            return first.peepCategory.age == second.peepCategory.age &&
                   first.peepCategory.profileType == second.peepCategory.profileType &&
                   first.priceRatioTolerance == second.priceRatioTolerance;
        }

        /// <summary>
        /// Defined as the negation of ==, so the null and category rules above apply unchanged.
        /// </summary>
        public static bool operator != (PeepProfile first, PeepProfile second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Reference equality from object, not the content test used by ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
