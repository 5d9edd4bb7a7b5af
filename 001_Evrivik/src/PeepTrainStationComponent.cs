/*
 * Walks a peep along a fixed waypoint path chosen by the current game mode. SetupComponent picks a
 * random speed, sets the path and starting rotation, and snaps the peep to the first waypoint. It
 * must run before FollowPath or ResetPeepComponent, since both read pathToFollow. FollowPath is
 * meant to be called once per frame. Each call moves the peep toward the current waypoint by speed
 * times deltaTime and turns it toward the direction it moved. After the last waypoint, the peep
 * either jumps back to the start or stops.
 */
using UnityEngine;

public class PeepTrainStationComponent : MonoBehaviour
{
    private const float MinSpeed = 5;
    private const float MaxSpeed = 10;

    private Vector3 currentWaypoint;
    private int targetIndex;
    private Vector3 initialRotation;
    private Vector3[] pathToFollow;

    private bool isWalking;
    protected float peepHeight;

    private float speed = 7;

    private static readonly Vector3[] mainParkPath =
        {
            new Vector3(-75, 0, -373),
            new Vector3(-65, 0, -350),
            new Vector3(0, 0, -350),
            new Vector3(0, 0, -343)
        };

    private static readonly Vector3[] scenarioParkPath =
        {
            new Vector3(-77, 0, -213),
            new Vector3(-60, 0, -210),
            new Vector3(-44, 0, -194),
            new Vector3(0, 0, -194),
            new Vector3(0, 0, -183)
        };

    private static readonly Vector3[] waterParkPath =
        {
            new Vector3(-86, 0.3f, -375),
            new Vector3(-86, 0.4f, -395),
            new Vector3(-37, 0.4f, -395),
            new Vector3(-12, 0.25f, -373),
            new Vector3(0, 0.6f, -369),
            new Vector3(0, 0.6f, -338)
        };

    private static readonly Vector3 defaultInitialRotation = Vector3.zero;
    private static readonly Vector3 scenarioInitialRotation = new Vector3(0, 80, 0);
    private static readonly Vector3 waterParkInitialRotation = new Vector3(0, 180, 0);

    public bool IsWalking
    {
        get { return isWalking; }
    }

    public float PeepHeight
    {
        get { return peepHeight; }
        set { peepHeight = value; }
    }

    public void SetupComponent()
    {
        // The speed is drawn between MinSpeed and MaxSpeed, so each peep keeps a pace of 5 to 10
        // units per second until the next setup.
        speed = RandomNumberGenerator.Instance.Range(MinSpeed, MaxSpeed);
        SetPath();
        ResetPeepComponent();
    }

    public void FollowPath(bool dontStopWalking)
    {
        // Exact equality works here because MoveTowards returns the target itself once the
        // remaining gap is within the step distance.
        if(gameObject.transform.position == currentWaypoint)
        {
            targetIndex++;
            // Without dontStopWalking, targetIndex stays past the end. The position still equals
            // the last waypoint, so every later call returns here again and the peep stays
            // stopped.
            if(targetIndex >= pathToFollow.Length)
            {
                if(dontStopWalking)
                {
                    ResetPeepComponent();
                }
                isWalking = false;
                return;
            }

            currentWaypoint = pathToFollow[targetIndex];
        }

        isWalking = true;

        var distance = speed * Time.deltaTime;
        var p = transform.position;

        transform.localPosition = Vector3.MoveTowards(gameObject.transform.position, currentWaypoint, distance);

        // n is the movement that actually happened this frame. Turning uses the same distance
        // value as its maximum angle in radians, so a speed of 7 over a 0.02 s frame allows 0.14
        // radians of turn.
        var n = transform.position - p;

        var d = Vector3.RotateTowards(transform.forward, n, distance, 0);
        transform.localRotation = Quaternion.LookRotation(d);
    }

    public void ResetPeepComponent()
    {
        // Snapping to waypoint 0 with targetIndex 0 makes the next FollowPath call advance
        // straight to waypoint 1.
        currentWaypoint = pathToFollow[0];
        transform.position = currentWaypoint;
        transform.localRotation = Quaternion.Euler(initialRotation);
        targetIndex = 0;
    }

    private void SetPath()
    {
        switch(Evrivik.RCTM.GameSystem.SystemManager.Instance.CurrentGameStatus)
        {
            case Evrivik.RCTM.GameSystem.GameStatus.Scenario:
                pathToFollow = scenarioParkPath;
                initialRotation = scenarioInitialRotation;
                break;
            case Evrivik.RCTM.GameSystem.GameStatus.WaterPark:
                pathToFollow = waterParkPath;
                initialRotation = waterParkInitialRotation;
                break;
            case Evrivik.RCTM.GameSystem.GameStatus.MainPark:
            // MainPark and any other status share the main park path and a zero starting rotation.
            default:
                pathToFollow = mainParkPath;
                initialRotation = defaultInitialRotation;
                break;
        }
    }
}
