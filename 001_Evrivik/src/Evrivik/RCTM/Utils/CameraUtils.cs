/*
 * Static helpers that map screen input into the world through a shared main camera. They project
 * touches onto a horizontal or a vertical plane, raycast for colliders, and test whether a world
 * point is on screen within given margins. The camera fields are set from outside. Until
 * MainCamera is assigned, each helper returns a zero vector, null or false. Screen size is read
 * only once, when the class is first initialised.
 */
using Evrivik.RCTM.Scenario;
using UnityEngine;

namespace Evrivik.RCTM.Utils
{
    public class CameraUtils
    {
        public static ParkCamera parkCamera = null;
        public static ParkHubCamera parkHubCamera = null;
        private static Camera mainCamera;
        /// <summary>
        /// These are captured at type initialisation, so later resolution changes do not reach
        /// these fields or ScreenCenter.
        /// </summary>
        private static int screenWidth = Screen.width;
        private static int screenHeight = Screen.height;

        /// <summary>
        /// Integer division happens before the cast, so a width of 1921 gives 960, not 960.5.
        /// </summary>
        public static readonly Vector3 ScreenCenter = new Vector3((float)(screenWidth / 2), (float)(screenHeight / 2), 1);

        public static Camera MainCamera
        {
            get { return mainCamera; }
            set { mainCamera = value; }
        }

        /// <summary>
        /// Convert input into ground (vec3(x, 0, y)) position.
        /// </summary>
        public static Vector3 ScreenToGround(Vector2 screenInputPosition, float distance = 0)
        {
            if (mainCamera == null)
            {
                return Vector3.zero;
            }

            // An upward normal with offset -distance gives the plane y = distance. For example,
            // distance 2 puts the plane at height 2, but the returned y is still reset to 0.
            Plane ground = new Plane(new Vector3(0, 1, 0), -distance);
            Ray groundRay = mainCamera.ScreenPointToRay(screenInputPosition);

            float raycastDistance;
            // The bool result is not checked. For a ray parallel to the plane, raycastDistance is
            // 0 and the point is the ray origin.
            ground.Raycast(groundRay, out raycastDistance);
            Vector3 worldPosition = groundRay.GetPoint(raycastDistance);
            worldPosition.y = 0;
            return worldPosition;
        }

        /// <summary>
        /// Convert input to position in plane
        /// </summary>
        public static Vector3 ScreenToScreen(Vector2 screenInputPosition, float distance = 0)
        {
            if (mainCamera == null)
            {
                return Vector3.zero;
            }

            // A plane facing +z at z = distance. After the hit, y and z are zeroed, so only x
            // carries the result.
            Plane ground = new Plane(new Vector3(0, 0, 1), -distance);
            Ray groundRay = mainCamera.ScreenPointToRay(screenInputPosition);

            float raycastDistance;
            ground.Raycast(groundRay, out raycastDistance);
            Vector3 worldPosition = groundRay.GetPoint(raycastDistance);
            worldPosition.y = 0;
            worldPosition.z = 0;
            return worldPosition;
        }

        /// <summary>
        /// Raycast objects in camera
        /// </summary>
        public static Collider RaycastFromInput(Vector2 screenInputPosition)
        {
            if (mainCamera)
            {
                RaycastHit hit;
                Ray ray = mainCamera.ScreenPointToRay(screenInputPosition);

                // Uses unlimited range and the default layer mask, and returns the first collider
                // hit.
                if (Physics.Raycast(ray, out hit))
                {
                    return hit.collider;
                }
            }

            return null;
        }

       /// <summary>
       /// Check if click was in collider
       /// </summary>
        public static bool ScreenToCollider(Vector2 screenInputPosition, Collider collider)
        {
            if (mainCamera == null)
            {
                return false;
            }

            if (collider == null)
            {
                return false;
            }

            Ray ray = mainCamera.ScreenPointToRay(screenInputPosition);
            RaycastHit hit;

            // Camera height squared plus the square of ten times the level width. For example,
            // height 20 and level width 5 give 400 + 2500 = 2900.
            float distance = mainCamera.transform.position.y;
            float width = 10 * ScenarioManager.Instance.GetLevelWidth();
            float height = 10 * ScenarioManager.Instance.GetLevelWidth();
            float maxRayDistance = (distance * distance) + (width * height);

            // Only this collider is tested, so other objects in front of it cannot block the
            // check.
            collider.Raycast(ray, out hit, maxRayDistance);

            // hit stays default on a miss, which leaves its collider null.
            return hit.collider != null;
        }

        /// <summary>
        /// Checks if object is on camera (Calculates the object position in camera and checks if it's inside the offset)
        /// </summary>
        public static bool Is2DObjectOnCamera(Vector3 objectWorldPosition, int leftOffset, int rightOffset, int bottomOffset, int topOffset, out Vector3 objectPositionInCamera)
        {
            if (mainCamera == null)
            {
                objectPositionInCamera = Vector3.zero;
                return false;
            }

            // Returns pixel coordinates. The z component, the depth in front of the camera, is not
            // examined below.
            objectPositionInCamera = mainCamera.WorldToScreenPoint(objectWorldPosition);

            // Each edge rejects the point only if it lies beyond that edge by more than its
            // offset. For example, y = -30 with bottomOffset 50 gives 20, so the point still
            // counts as visible.
            if (objectPositionInCamera.y < 0 && objectPositionInCamera.y + bottomOffset < 0)
            {
                return false;
            }

            if (objectPositionInCamera.y > screenHeight && objectPositionInCamera.y - topOffset > screenHeight)
            {
                return false;
            }

            if (objectPositionInCamera.x < 0 && objectPositionInCamera.x + leftOffset < 0)
            {
                return false;
            }

            if (objectPositionInCamera.x > screenWidth && objectPositionInCamera.x - rightOffset > screenWidth)
            {
                return false;
            }

            return true;
        }
    }
}
