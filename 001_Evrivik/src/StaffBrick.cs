/*
 * Keeps the one staff peep assigned to a park entity and destroys the previous peep when a
 * different one replaces it.
 */
using Evrivik.RCTM.AI.Peeps;
using UnityEngine;

public class StaffBrick : Brick
{
    public StaffPeepComponent staff;
    private ParkEntity entity;

    public StaffBrick(ParkEntityConstruction construction, ParkEntity entity) : base(construction)
    {
        this.entity = entity;
    }

    public StaffBrick(StaffBrick brick) : base(brick.entity.construction)
    {
        entity = brick.entity;
    }

    public override void LoadDatafromSaveData(ParkEntitySaveData peSaveData)
    {

    }

    public void AssignEntertainer(StaffPeepComponent entertainer)
    {
        // Reassigning the same peep keeps it alive; passing null destroys the current peep and
        // empties the slot.
        if (staff != null && staff != entertainer)
        {
            staff.Destroy();
        }
        staff = entertainer;
    }
   
}
