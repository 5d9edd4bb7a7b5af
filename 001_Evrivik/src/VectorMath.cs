/*
 * Extension that turns a direction into angles in degrees: x holds the pitch, y the yaw from world
 * forward, and z is always 0.
 */
using UnityEngine;

public static class VectorMath
{
    /// <summary>
    /// Yaw: rotation around axis Y
    /// Pitch: rotation around axis X
    /// </summary>
    public static Vector3 YawPitchFromForward(this Vector3 vector)
    {
        Vector3 newVector = vector;
        newVector.y = 0.0f;
        // Crossing forward with the flattened vector gives a y equal to the vector's x, so yaw is
        // negative toward negative x; for example, (1,0,1) gives 45 and (-1,0,1) gives -45.
        Vector3 cross = Vector3.Cross(Vector3.forward, newVector);
        float angleTwo = Vector3.Angle(Vector3.forward, newVector);
        if (cross.y < 0)
            angleTwo = -angleTwo;

        float result = Vector3.Angle(newVector, vector);
        // Pitch is the unsigned angle from the flattened vector, negated when the vector points
        // up; for example, (0,1,1) gives -45.
        if (vector.y > 0.0f)
            result = -result;

        return new Vector3(result, angleTwo, 0.0f);
    }
}
