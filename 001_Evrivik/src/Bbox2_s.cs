/*
 * Stores an axis-aligned rectangle and clamps points into it, shrunk inward on each side by ten
 * times a given margin. For world-space points, the rectangle's y range is applied to z, and the
 * point's y passes through unchanged.
 */
using UnityEngine;

public struct Bbox2_s {
    public Vector2 m_min;
    public Vector2 m_max;

    public Bbox2_s(Vector2 min, Vector2 max) {
        this.m_min = min;
        this.m_max = max;
    }

    public Vector2 clamp(Vector2 point, float additionalConstraint) {
        return new Vector2(Mathf.Clamp(point.x, m_min.x + (additionalConstraint * 10f), m_max.x - (additionalConstraint * 10f))
            , Mathf.Clamp(point.y, m_min.y + (additionalConstraint * 10f), m_max.y - (additionalConstraint * 10f)));
    }

    public Vector3 Clamp(Vector3 wsPoint, float additionalConstraint) {
        return new Vector3(Mathf.Clamp(wsPoint.x, m_min.x + (additionalConstraint * 10f), m_max.x - (additionalConstraint * 10f)), wsPoint.y
            , Mathf.Clamp(wsPoint.z, m_min.y + (additionalConstraint * 10f), m_max.y - (additionalConstraint * 10f)));
    }

    public Vector3 ClampParkEntity(Vector3 wsPoint, ParkEntity parkEntity) {
        float xOffset = parkEntity.GetHorizontalSize() / 2f;
        float zOffset = parkEntity.GetVerticalSize() / 2f;

        // Snaps x and z to whole units, then clamps them with margins taken from the entity's half
        // sizes. For example, with box x 0..100 and horizontal size 4, the margin is 20, so 93.6
        // rounds to 94 and clamps to 80.
        var newWsPoint = new Vector3(Mathf.Round(wsPoint.x), wsPoint.y, Mathf.Round(wsPoint.z));

        return new Vector3(Mathf.Clamp(newWsPoint.x, m_min.x + (xOffset * 10f), m_max.x - (xOffset * 10f)),
            newWsPoint.y, Mathf.Clamp(newWsPoint.z, m_min.y + (zOffset * 10f), m_max.y - (zOffset * 10f)));
    }

}
