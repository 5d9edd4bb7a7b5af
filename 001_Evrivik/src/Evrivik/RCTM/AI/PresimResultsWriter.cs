/*
 * Appends text lines to presimResults.txt, a path relative to the process's working directory.
 * WriteValues writes a caller's message, and WritePresimResults formats one summary line from a
 * results object. Each call creates the file when it is absent or opens it for appending, writes
 * one line and closes it, so lines accumulate across calls and runs.
 */
using System.IO;
using UnityEngine;

namespace Evrivik.RCTM.AI
{
    public class PresimResultsWriter
    {
        string filePath = "presimResults.txt";

        public PresimResultsWriter()
        {
        }

        public void WriteValues(string message)
        {
            if (!File.Exists(filePath))
            {
                using (StreamWriter sw = File.CreateText(filePath))
                {
                    sw.WriteLine(message);
                    sw.Close();
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    sw.WriteLine(message);
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Writes the six result fields on one line in a fixed order: generation, capacity, park
        /// total, food, fun and hygiene.
        /// </summary>
        public void WritePresimResults(PresimulationResults presimResults)
        {
            if (!File.Exists(filePath))
            {
                using (StreamWriter sw = File.CreateText(filePath))
                {
                    sw.WriteLine("Peep Generated: " + presimResults.peepGeneration + " Peep Capacity: " + presimResults.parkCapacity + " Park Total: " + presimResults.parkSatisfaction + " Food: " + presimResults.foodSatisfaction + " Fun: " + presimResults.funSatisfaction + " Hygiene: " + presimResults.hygieneSatisfaction);
                    sw.Close();
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    sw.WriteLine("Peep Generated: " + presimResults.peepGeneration + " Peep Capacity: " + presimResults.parkCapacity + " Park Total: " + presimResults.parkSatisfaction + " Food: " + presimResults.foodSatisfaction + " Fun: " + presimResults.funSatisfaction + " Hygiene: " + presimResults.hygieneSatisfaction);
                    sw.Close();
                }
            }
        }
    }
}
