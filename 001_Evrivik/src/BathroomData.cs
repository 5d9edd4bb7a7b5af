/*
 * Bathroom card data with per-level capacity and hygiene tables, read by clamped lookups, which
 * adds a bathroom brick when the entity is built.
 */
using Evrivik.RCTM.GeneratedEnums;

[System.Serializable]
public class BathroomData : InfluenceablePEData
{
    public int[] maxCapacity;
    public int[] hygiene;

    public BathroomData() { }

    /// <summary>
    /// Returns false with result 0 when the table is null or empty, otherwise true with the clamped
    /// entry.
    /// </summary>
    public bool MaxCapacity(int level, out int result) {
        if (maxCapacity == null)
        {
            result = 0;
            return false;
        }
        if (maxCapacity.Length == 0)
        {
            result = 0;
            return false;
        }

        // Levels are 1-based and clamped into the table: with 3 entries, level 0 reads index 0 and
        // level 5 reads index 2.
        int newIndex = System.Math.Max(0, System.Math.Min(level - 1, maxCapacity.Length - 1));

        result = maxCapacity[newIndex];

        return true;
    }

    public bool Hygiene(int level, out int result) {
        if (hygiene == null)
        {
            result = 0;
            return false;
        }
        if (hygiene.Length == 0)
        {
            result = 0;
            return false;
        }

        int newIndex = System.Math.Max(0, System.Math.Min(level - 1, hygiene.Length - 1));

        result = hygiene[newIndex];

        return true;
    }

    public override void AddBrick(ParkEntityConstruction construction, ParkEntity entity) {
        // The base bricks go in first, then a bathroom brick that uses the entity's own data, cast
        // to BathroomData.
        base.AddBrick(construction, entity);
        construction.AddBrick(new BathroomBrick(construction, entity, (BathroomData)entity.parkEntityData));
    }
}
