/*
 * Holds one set of presim outputs: guest generation, park capacity and four satisfaction scores,
 * with a copy constructor for snapshots and Clear to zero every field.
 */
namespace Evrivik.RCTM.AI
{
    public class PresimulationResults
    {
        /// <summary>
        /// A new instance starts at 50, but Clear sets this to 0, so a cleared object and a new one
        /// differ here.
        /// </summary>
        public float peepGeneration = 50;
        public float foodSatisfaction;
        public float funSatisfaction;
        public float hygieneSatisfaction;
        public float parkSatisfaction;
        public int parkCapacity;

        public PresimulationResults()
        {
        }

        public PresimulationResults(PresimulationResults presimResults)
        {
            peepGeneration = presimResults.peepGeneration;
            foodSatisfaction = presimResults.foodSatisfaction;
            funSatisfaction = presimResults.funSatisfaction;
            hygieneSatisfaction = presimResults.hygieneSatisfaction;
            parkSatisfaction = presimResults.parkSatisfaction;
            parkCapacity = presimResults.parkCapacity;
        }

        public void Clear()
        {
            peepGeneration = 0;
            foodSatisfaction = 0;
            funSatisfaction = 0;
            hygieneSatisfaction = 0;
            parkSatisfaction = 0;
            parkCapacity = 0;
        }
    }
}
