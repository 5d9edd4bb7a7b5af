/*
 * Holds the staff peep entertaining for one park entity and swaps it out, destroying a peep that
 * gets replaced; both constructors register the brick with a construction.
 */
using Evrivik.RCTM.AI.Peeps;
using UnityEngine;

public class EntertainerBrick : Brick
{
    public StaffPeepComponent entertainer;
    private ParkEntity entity;
    private EntertainerData data;

    public EntertainerBrick(ParkEntityConstruction construction, ParkEntity entity, EntertainerData data) : base(construction)
    {
        this.entity = entity;
        this.data = data;
    }

    public EntertainerBrick(EntertainerBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
        data = brick.data;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }

    public void AssignEntertainer(StaffPeepComponent entertainer)
    {
        // Only a different peep that is already set gets destroyed; passing null destroys the
        // current peep and leaves the slot empty.
        if (this.entertainer != null && this.entertainer != entertainer)
        {
            this.entertainer.Destroy();
        }
        this.entertainer = entertainer;
    }
}
