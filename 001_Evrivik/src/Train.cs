/*
 * Drives a train of wagons around a closed spline and estimates the layout's ride statistics.
 * SetComputer samples the spline once into trackPoints, one entry per unit of length, stored in
 * this object's local space, and parks the wagons on those samples. Each frame, Update advances
 * the lead wagon's distance wagonPos by MinSpeed plus an energy-based extra speed, then
 * interpolates every wagon between neighbouring samples. SweepCoasterOnce walks the spline points
 * and the same samples offline to fill a TrackLayoutParameters. PlaySounds, Restart and SetPaused
 * handle audio, water-park splashes and resets; Start expects the wagons array to be filled in
 * already.
 */
using Dreamteck.Splines;
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrivik.RCTM;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Database;

public class Train : MonoBehaviour
{
    //Sounds
    private const float DROP_ANGLE_SOUND = 130f;
    private const float MAX_SPEED_VOLUME = 30f;

    private const int StartIndexColorView = 45;

    /// <summary>
    /// Gap between wagons, counted in trackPoints entries, which are one length unit apart. With
    /// 4.5, the wagon at i = 2 sits 9 entries from the lead wagon.
    /// </summary>
    public float spacing = 4.5f;
    /// <summary>
    /// Has MaxAmountOfWagons slots. Null slots are skipped by the placement loops, but Start uses
    /// the last slot and Update uses the first, so those two must be set.
    /// </summary>
    public GameObject[] wagons = new GameObject[MaxAmountOfWagons];
	
	/// <summary>
	/// One sampled track frame: a position, a forward direction and an up normal, later combined
	/// with LookRotation.
	/// </summary>
	public struct TrackPoint
    {
        public Vector3 position;
        public Vector3 orientation;
        public Vector3 normal;

        public TrackPoint(Vector3 position, Vector3 direction, Vector3 norm)
        {
            this.position = position;
            this.orientation = direction;
            this.normal = norm;
        }
    }

    protected SplineComputer computer;

    //FALLING VERIFICATION
    protected int MinDistanceForAir = 3;
    /// <summary>
    /// Together with MinDistanceForAir, these scale heightOfAir in SweepCoasterOnce. With
    /// heightOfAir about 6.67, a rise of over 20 counts toward air time and a fall of over 13.3
    /// starts a drop. The horizontal value caps the straight-line distance to a neighbour in the
    /// two-step air test.
    /// </summary>
    protected int MinDistanceHorizontalForAir = 8;
    protected float MinDistanceForDrop = 2f;

    //ENERVY AND SPEED VARIABLES
    public const float potentialEnergyGain = 10f;
    /// <summary>
    /// Divisor that turns a height change into a speed change in Update and SweepCoasterOnce. At 1,
    /// dropping 0.5 units adds 0.5 to the speed.
    /// </summary>
    public const float kineticEnergyGain = 1f;
    /// <summary>
    /// Base speed that is always added to the energy-based speed, so the train keeps moving on
    /// climbs where the extra speed is clamped to zero. SetTrainParameters replaces it with the
    /// database value.
    /// </summary>
    private float MinSpeed = 10f;
    #region normal speed calc variables

    /// <summary>
    /// Per-frame state of the lead wagon. The heights are its local y on the last frame and on this
    /// frame, and currentSpeed is only the extra speed on top of MinSpeed.
    /// </summary>
    public struct SpeedVariables
    {
        public float currentHeight;
        public float previousHeight;
        public float currentPotentialEnergy;
        public float currentKineticEnergy;
        public float currentSpeed;
        public float previousSpeed;
        public Vector3 previousForward;
    }

    private SpeedVariables speedVariables;

    /// <summary>
    /// Lead wagon's distance along trackPoints in entries; the fractional part places it between
    /// two entries. It is wound back by one lap when it passes the end.
    /// </summary>
    public float wagonPos;
    public float deltaOffsetTolastUpdate;

    #endregion
    
    protected GameObject parkEntity;
    protected float currentTime;

    protected double startPercent;

    private CoasterTypeEnum coasterType;

    /// <summary>
    /// Filled by SetComputer in this object's local space. Update, SweepCoasterOnce and Restart
    /// convert entries back with localToWorldMatrix.
    /// </summary>
    protected List<TrackPoint> trackPoints = new List<TrackPoint>();
    /// <summary>
    /// Spline point indices that count as air time whatever their shape; rebuilt at the start of
    /// each SweepCoasterOnce.
    /// </summary>
    private List<int> forcedAirTimeIndexes = new List<int>();

    protected bool paused;

    //WATER PARKS
    private bool isDroping;
    /// <summary>
    /// Set in PlaySounds once a dropping water-park train levels out. While it is set, Update
    /// replaces the energy-based speed with a steady decrease of waterFriction per second until the
    /// speed reaches zero.
    /// </summary>
    private bool needsToSlowDown;
    private float waterFriction;
    private AudioClip frictionSoundClip;
    private AudioClip dropSoundClip;
    private AudioClip chainSoundClip;
    private AudioClip splashSoundClip;
    private AudioSource railSound;
    private AudioSource screamSound;

    [SerializeField]
    private ParticleSystem[] splashVFX;

    protected static int MaxAmountOfWagons = 3;

    public struct TrackLayoutParameters
    {
        public bool completed;
        public float length;
        public float duration;
        public float minSpeed;
        public float maxSpeed;
        public float averageSpeed;
        public float minBanking;
        public float maxBanking;
        public float averageBanking;
        public int drops;
        public float airTime;
        public float minHeight;
        public float maxHeight;
        public float averageHeight;
    }

    /// <summary>
    /// Both sources are children of the last wagon, placed at its origin, fully 3D, with linear
    /// rolloff to 100 units and no doppler. Only the rail sound loops.
    /// </summary>
    void Start()
    {
        //Rails Sound
        railSound = SoundManager.Instance.AddSfxObject(true);
        railSound.transform.SetParent(wagons[wagons.Length - 1].transform);
		railSound.transform.localPosition = Vector3.zero;
        railSound.spatialBlend = 1f;
        railSound.rolloffMode = AudioRolloffMode.Linear;
        railSound.maxDistance = 100f;
        railSound.dopplerLevel = 0f;
        railSound.loop = true;
        
        //Drop Sound
        screamSound = SoundManager.Instance.AddSfxObject(true);
        screamSound.transform.SetParent(wagons[wagons.Length - 1].transform);
        screamSound.transform.localPosition = Vector3.zero;
        screamSound.transform.forward = wagons[wagons.Length - 1].transform.forward;
        screamSound.spatialBlend = 1f;
        screamSound.rolloffMode = AudioRolloffMode.Linear;
        screamSound.maxDistance = 100f;
        screamSound.dopplerLevel = 0f;
    }

    public void SimpleSetComputer(SplineComputer computer, bool pauseTrain)
    {
        this.computer = computer;
        paused = pauseTrain;
    }

    /// <summary>
    /// Expects wagons[0] to carry a SplineFollower, used here only as a sampler. It is moved to
    /// distances 1, 2 and so on up to the whole-unit length, and each result is stored, so a spline
    /// 250.7 long yields 251 entries (0 to 250).
    /// </summary>
    public void SetComputer(SplineComputer computer)
    {
        this.computer = computer;
        SplineFollower sampleFollower = wagons[0].GetComponentInChildren<SplineFollower>();

        float size = (float)computer.CalculateLength(0, 1, 1);
        // Despite the variable name, this is the world-to-local matrix, so stored points are
        // relative to this object. Positions go through toVector4, while direction and normal
        // convert implicitly to Vector4 with w = 0, so translation applies only to positions.
        Matrix4x4 localToWorldMatrix = this.transform.worldToLocalMatrix;

        if (sampleFollower != null)
        {
            sampleFollower.computer = computer;
            sampleFollower.SetPercent(0);
            sampleFollower.Restart(0);

            //DO FIRST POINT
            SplineResult result1 = computer.Evaluate(0);
            TrackPoint newPoint1 = new TrackPoint(localToWorldMatrix * CoasterTools.toVector4(result1.position), localToWorldMatrix * result1.direction, localToWorldMatrix * result1.normal);
            trackPoints.Add(newPoint1);

            for (int i = 1; i <= (int)size; i++)
            {
                sampleFollower.SetDistance(i);
                TrackPoint newPoint = new TrackPoint(localToWorldMatrix * CoasterTools.toVector4(sampleFollower.result.position), localToWorldMatrix * sampleFollower.result.direction, localToWorldMatrix * sampleFollower.result.normal);
                trackPoints.Add(newPoint);
            }
            
        }
		
		sampleFollower.SetPercent(0);
        sampleFollower.Restart(0);

        // Every wagon's follower is pointed at the spline but disabled, because Update positions
        // the wagons itself from trackPoints.
        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                SplineFollower sf = wagons[i].GetComponentInChildren<SplineFollower>();
                if (sf != null)
                {
                    sf.computer = computer;

                    if (size != 0)
                    {
                        sf.autoFollow = false;
                        sf.updateMethod = SplineUser.UpdateMethod.Update;
                        sf.followSpeed = 0;
                    }
                    sf.enabled = false;
                }

                // Wagon i starts at entry (int)(spacing * i), for example 0, 4 and 9 with spacing
                // 4.5. The lead wagon's height seeds both stored heights, so the first Update sees
                // no height change.
                wagons[i].transform.position = trackPoints[(int)(spacing * i)].position;
                if (i == 0)
                    wagonPos = 0;
                
                if (i == 0)
                {
                    speedVariables.currentHeight = wagons[i].transform.position.y;
                    speedVariables.previousHeight = wagons[i].transform.position.y;
                }
            }
        }
    }

    public void SetTrainParameters(CoasterTypeEnum type)
    {
        coasterType = type;
        // Reads this coaster type's entry from the limitations table, so the type must be present
        // there.
        MinSpeed = CoasterDatabase.CoasterLimitationsDatabase[coasterType].minSpeed;
        waterFriction = CoasterDatabase.CoasterLimitationsDatabase[coasterType].waterFriction;
        // Aquatube assigns no chain clip and the steel types assign no splash clip. PlaySounds
        // never plays the chain clip for Aquatube.
        switch (coasterType)
        {
            case CoasterTypeEnum.Wooden:
                frictionSoundClip = SoundManager.Instance.SoundBank.WoodenFriction;
                dropSoundClip = SoundManager.Instance.SoundBank.Scream;
                chainSoundClip = SoundManager.Instance.SoundBank.ChainLift;
                break;
            case CoasterTypeEnum.Hyper:
            case CoasterTypeEnum.Metallic:
            case CoasterTypeEnum.Winged:
            case CoasterTypeEnum.Dive:
            case CoasterTypeEnum.Inverted:
            case CoasterTypeEnum.Accelerator:
                frictionSoundClip = SoundManager.Instance.SoundBank.MetallicFriction;
                dropSoundClip = SoundManager.Instance.SoundBank.Scream;
                chainSoundClip = SoundManager.Instance.SoundBank.ChainLift;
                break;
            case CoasterTypeEnum.Aquatube:
                frictionSoundClip = SoundManager.Instance.SoundBank.AquatubeFriction;
                dropSoundClip = SoundManager.Instance.SoundBank.AquatubeScream;
                splashSoundClip = SoundManager.Instance.SoundBank.WaterCoasterSplash;
                break;
            case CoasterTypeEnum.LogFlume:
                frictionSoundClip = SoundManager.Instance.SoundBank.LogflumeFriction;
                dropSoundClip = SoundManager.Instance.SoundBank.LogflumeScream;
                chainSoundClip = SoundManager.Instance.SoundBank.WaterChainLift;
                splashSoundClip = SoundManager.Instance.SoundBank.WaterCoasterSplash;
                break;
        }
    }

    /// <summary>
    /// Calls the inherited Object.Destroy on each wagon's object and then on the train itself;
    /// Unity carries out the destruction at the end of the frame.
    /// </summary>
    public void Destroy()
    {
        for (int i = 0; i < wagons.Length; i++)
        {
            if (wagons[i] != null)
            {
                Destroy(wagons[i].gameObject);
            }
        }
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Zeroes the speed state. SetComputer later overwrites the heights with the lead wagon's
    /// starting height.
    /// </summary>
    public void Awake()
    {
        speedVariables.currentHeight = 0;
        speedVariables.previousHeight = 0;
        speedVariables.currentPotentialEnergy = 0;
        speedVariables.currentSpeed = 0;
        speedVariables.previousSpeed = 0;

        currentTime = Time.time;
    }

    public void Update()
    {
        if (computer == null)
        {
            return;
        }

        float time = Time.time;
        float deltaTime = Time.deltaTime;

        currentTime = time;

        // A paused train still records the time, but it neither moves nor updates its sound.
        if (paused)
        {
            return;
        }

        #region normal speed calc
        // Heights come from the lead wagon's local y as placed on the previous frame, so the speed
        // reacts one frame after each height change.
        speedVariables.previousHeight = speedVariables.currentHeight;
        speedVariables.currentHeight = wagons[0].transform.localPosition.y;
        speedVariables.previousForward = wagons[0].transform.forward;

        Matrix4x4 transparentMatrix = this.transform.localToWorldMatrix;

        float heightDiff = (speedVariables.currentHeight - speedVariables.previousHeight);

        // Falling raises the extra speed and climbing lowers it, clamped at zero. With 5 now and a
        // drop of 0.5 units the result is 5.5; a climb of 6 gives 0.
        float totalSpeed = speedVariables.currentSpeed - ((heightDiff) / kineticEnergyGain);
        totalSpeed = Math.Max(0, totalSpeed);

        speedVariables.previousSpeed = speedVariables.currentSpeed;

        // While slowing after a splash, the energy result is discarded and the speed decays
        // linearly. For example, 8 with waterFriction 4 and a 0.5 s frame becomes 6. Reaching zero
        // ends the slowdown.
        if (needsToSlowDown)
        {
            totalSpeed = (speedVariables.currentSpeed - (waterFriction * deltaTime));

            if (totalSpeed <= 0f)
            {
                totalSpeed = 0;
                needsToSlowDown = false;
            }
        }

        speedVariables.currentSpeed = totalSpeed;
        speedVariables.currentPotentialEnergy = speedVariables.currentHeight;
        speedVariables.currentKineticEnergy = 0.5f * (Mathf.Pow(totalSpeed, 2));
        #endregion

        for (int i = 0; i < wagons.Length; i++)
        {
            if(wagons[i] != null)
            {
				// Every wagon uses the same distance step, computed from the lead wagon's speed,
				// and wagon i is placed spacing * i entries further along than wagonPos. For
				// example, wagonPos 12.4, speed 5, deltaTime 0.02 and i = 1 give 12.4 + 4.5 + (10
				// + 5) * 0.02 = 17.2, so index 17.
				float deltaDistance = (MinSpeed + speedVariables.currentSpeed) * deltaTime;

                float totalDistance = wagonPos + (spacing * i) + deltaDistance;

                int index = (int)totalDistance;
                // For index 1 or more, the remainder is the fractional part (17.2 % 17 = 0.2). At
                // index 0 the fraction is taken as 0.
                float intervalXPercent = (index == 0 ? index : totalDistance % index);
                
                if (i == 0)
                    wagonPos = totalDistance;

                // Past the end, the index wraps by one lap, and for the lead wagon wagonPos is
                // rewound to match so that it stays below the sample count.
                if (index >= trackPoints.Count)
                {
                    index -= trackPoints.Count;

                    if (i == 0)
                        wagonPos = index + intervalXPercent;
                }

                //avoid having a false -1FPS at start
                if (i == 0 && index < 10)
                {
                    speedVariables.currentHeight = 0;
                    speedVariables.previousHeight = 0;
                    speedVariables.currentPotentialEnergy = 0;
                    speedVariables.currentSpeed = 0;
                }

                // The segment's end also wraps, so the last entry blends into the first; this
                // matches a closed spline.
                int nextIndex = index + 1 >= trackPoints.Count ? (index + 1 - trackPoints.Count) : index + 1;

                Vector3 localStartPosition = transparentMatrix * CoasterTools.toVector4(trackPoints[index].position);
                Vector3 localStartNormal = transparentMatrix * trackPoints[index].normal;
                Vector3 localStartOrientation = transparentMatrix * trackPoints[index].orientation;

                Vector3 localEndPosition = transparentMatrix * CoasterTools.toVector4(trackPoints[nextIndex].position);
                Vector3 localEndNormal = transparentMatrix * trackPoints[nextIndex].normal;
                Vector3 localEndOrientation = transparentMatrix * trackPoints[nextIndex].orientation;

                // Position is linearly interpolated and rotation is slerped between the two
                // frames, both by the same fraction.
                Vector3 localEvaluationPosition = localStartPosition + (localEndPosition - localStartPosition) * intervalXPercent;

                Quaternion localStart = Quaternion.LookRotation(localStartOrientation, localStartNormal);
                Quaternion localEnd = Quaternion.LookRotation(localEndOrientation, localEndNormal);
                Quaternion localEvaluation = Quaternion.Slerp(localStart, localEnd, intervalXPercent);

                wagons[i].transform.position = localEvaluationPosition;
                wagons[i].transform.rotation = localEvaluation;
            }
        }
        
        // An angle above 130 degrees from up means the nose points more than 40 degrees below
        // horizontal. This marks a drop and cancels any splash slowdown.
        if (Vector3.Angle(Vector3.up, wagons[0].transform.forward) > DROP_ANGLE_SOUND)
        {
            isDroping = true;
            needsToSlowDown = false;
        }
        
        PlaySounds();
    }

    /// <summary>
    /// Returns completed = false when there is no spline or the spline is not closed. Otherwise
    /// heights, banking, drops and air time come from the spline's control points, from
    /// CoasterEditor.NonEditableNodesIndex up to the second-to-last point. Speeds and duration come
    /// from a fixed-step simulation over trackPoints, so SetComputer must have filled trackPoints
    /// first.
    /// </summary>
    public TrackLayoutParameters SweepCoasterOnce(ParkEntity entity)
    {
        SpecialtyPiecesContainer specialtyPiecesContainer = null;
        if (entity != null)
        {
            specialtyPiecesContainer = entity.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>();
        }
        forcedAirTimeIndexes.Clear();
        if (specialtyPiecesContainer != null)
        {
            for (int i = 0, n = specialtyPiecesContainer.Pieces.Count; i < n; i++)
            {
                int forceAirTimeFrame = CardDatabase.GetSpecialtyPieceData(specialtyPiecesContainer.Pieces[i].GetSpecialtyPieceData().identificationName).forceAirTime;
                if (forceAirTimeFrame > -1)
                {
                    // A piece's forceAirTime is an offset from its StartIndex; -1 means the piece
                    // forces no air time.
                    forcedAirTimeIndexes.Add(forceAirTimeFrame + specialtyPiecesContainer.Pieces[i].StartIndex);
                }
            }
        }

        TrackLayoutParameters data = new TrackLayoutParameters();
        data.completed = false;

        if (computer == null)
        {
            return data;
        }
        if (!computer.isClosed)
        {
            return data;
        }

        SplinePoint[] points = computer.GetPoints(SplineComputer.Space.World);
        int lenght = points.Length;

        float comprimentoTotal = computer.CalculateLength(0, 1, 1);

        //Heights
        float minHeight = float.MaxValue;
        float maxHeight = float.MinValue;
        float averageHeight = 0;

        //Air
        int airTime = 0;
        int drops = 0;
        float minBanking = float.MaxValue;
        float maxBanking = float.MinValue;
        float averageBanking = 0;

        bool startedADrop = false;

        // Equals 2 * 5000 / 1500, about 6.67. Scaled by MinDistanceForAir (3) it requires a rise
        // of over 20 units, and scaled by MinDistanceForDrop (2) a fall of over 13.3.
        float heightOfAir = 2f * (5000f / 1500f);

        for (int i = CoasterEditor.NonEditableNodesIndex; i < lenght - 1; i++)
        {
            SplinePoint point = points[i];
            Vector3 position = point.position;
            averageHeight += position.y;

            // maxHeight is the highest point visited so far, not the highest of the whole track,
            // so the air tests below compare only with points already passed.
            if (point.position.y < minHeight)
            {
                minHeight = position.y;
            }
            if (point.position.y > maxHeight)
            {
                maxHeight = position.y;
            }

            if (i > CoasterEditor.NonEditableNodesIndex)
            {
                // Neighbours skip over points coloured as vertebrae. If point i-1 has
                // VertebraColor, the previous neighbour is i-2, otherwise i-1; the point before
                // that steps back one further, or two if that point is also a vertebra. With only
                // i-1 a vertebra, the neighbours are i-2 and i-3.
                int previousPointSize = points[i - 1].color == CoasterEditor.VertebraColor ? 2 : 1;
                Vector3 previousPoint = points[i - previousPointSize].position;
                previousPointSize = points[i - previousPointSize - 1].color == CoasterEditor.VertebraColor ? previousPointSize + 2 : previousPointSize + 1;
                Vector3 previousOfPrevious = points[i - previousPointSize].position;

                // The next neighbours are found the same way. nextAfterNew stays at (-1,-1,-1)
                // when it would reach the last point, and the test below treats that value as
                // absent.
                int nextPointSize = points[i + 1].color == CoasterEditor.VertebraColor ? 2 : 1;
                Vector3 nextPoint = points[i + nextPointSize].position;
                Vector3 nextAfterNew = -Vector3.one;
                if (i + nextPointSize < lenght - 1)
                {
                    nextPointSize = points[i + nextPointSize + 1].color == CoasterEditor.VertebraColor ? nextPointSize + 2 : nextPointSize + 1;
                    nextAfterNew = i + nextPointSize < lenght - 1 ? points[i + nextPointSize].position : -Vector3.one;
                }
                // Forced indices count whenever the point lies below the highest point seen so
                // far.
                if (forcedAirTimeIndexes.Contains(i))
                {
                    if (position.y < maxHeight)
                    {
                        airTime++;
                    }
                }
                else
                {
                    bool isHeightCorrectForAir;
                    bool isLastHeightCorrectForAir;
                    float distanceBetweenPoint = Vector3.Distance(position, nextPoint);
                    float distanceBetweenPrevious = Vector3.Distance(position, previousPoint);
                    // A point counts as air only if it is a sharp peak on both sides. On each side
                    // it must be more than 20 units above the neighbour, or else level with or
                    // above the neighbour, more than 20 above the point beyond, and within 8 units
                    // of the neighbour. It must also lie below the running maximum.
                    if (position.y > previousPoint.y + heightOfAir * MinDistanceForAir || (position.y >= previousPoint.y && position.y > previousOfPrevious.y + heightOfAir * MinDistanceForAir && distanceBetweenPrevious <= MinDistanceHorizontalForAir))
                    {
                        isHeightCorrectForAir = true;
                    }
                    else
                    {
                        isHeightCorrectForAir = false;
                    }

                    if (position.y > nextPoint.y + heightOfAir * MinDistanceForAir || (nextAfterNew != -Vector3.one && position.y >= nextPoint.y && position.y > nextAfterNew.y + heightOfAir * MinDistanceForAir && distanceBetweenPoint <= MinDistanceHorizontalForAir))
                    {
                        isLastHeightCorrectForAir = true;
                    }
                    else
                    {
                        isLastHeightCorrectForAir = false;
                    }

                    if (position.y < maxHeight && isLastHeightCorrectForAir && isHeightCorrectForAir)
                    {
                        airTime++;
                    }
                }

                // A drop begins when a point is more than 13.3 below its previous neighbour and
                // ends at the first point that is level or rising, so one long descent counts
                // once.
                if (!startedADrop && position.y + heightOfAir * MinDistanceForDrop < previousPoint.y)
                {
                    drops++;
                    startedADrop = true;
                }
                else if (startedADrop && previousPoint.y <= position.y)
                {
                    startedADrop = false;
                }
            }

            //banking
            Vector3 tangentOfPosition = CoasterTools.ComputeTangentVectorInPosition(computer, position);
            // Banking is the absolute angle that CoasterTools.ComputeAngleOfPoint reports between
            // the point's normal and the spline tangent at that point.
            float diffTangentOfPositionTonormal = CoasterTools.ComputeAngleOfPoint(point.normal, tangentOfPosition);
            float diffTangentOfPositionTonormalAbs = Mathf.Abs((float)diffTangentOfPositionTonormal);

            averageBanking += diffTangentOfPositionTonormalAbs;

            if (Mathf.Abs((float)diffTangentOfPositionTonormal) < minBanking)
            {
                minBanking = diffTangentOfPositionTonormalAbs;
            }
            if (Mathf.Abs((float)diffTangentOfPositionTonormal) > maxBanking)
            {
                maxBanking = diffTangentOfPositionTonormalAbs;
            }
        }

        // Divides by the number of visited points, lenght - 1 - NonEditableNodesIndex, when there
        // is at least one.
        averageHeight /= lenght > CoasterEditor.NonEditableNodesIndex + 1 ? (lenght - 1) - CoasterEditor.NonEditableNodesIndex : points[0].position.y;

        averageBanking /= lenght > CoasterEditor.NonEditableNodesIndex + 1? (lenght - 1) - CoasterEditor.NonEditableNodesIndex : 0;


        //Speed
        int indexSampler = 0;
        int maxIndex = trackPoints.Count;

        // Simulation step of 0.1 s. Each step advances (MinSpeed + speed) * 0.1 entries, which is
        // one entry per step at the base speed of 10. The loop ends once the index passes the last
        // entry.
        float deltaTime = 0.1f;

        // Both heights start from the first entry's stored local y, so the first step sees no
        // height change; later steps use the world y produced by transparentMatrix.
        Train.TrackPoint head = trackPoints[0];
        float localLastHeight = head.position.y;
        Train.TrackPoint head2 = trackPoints[0];
        float localCurrentHeight = head2.position.y;

        float time = 0f;
        float currentSpeed = 0f;
        float duration = 0f;

        //To keep track of the speed limit
        float minSpeed = float.MaxValue;
        float maxSpeed = float.MinValue;
        float averageSpeed = 0;
        int howManyTimes = 0;
        Matrix4x4 transparentMatrix = this.transform.localToWorldMatrix;
        float totalDistance = 0;

        while (indexSampler < maxIndex)
        {
            time = totalDistance;
            var v4 = transparentMatrix * CoasterTools.toVector4(trackPoints[indexSampler].position);
            Vector3 localNewPoint = v4;

            float heightDiff = (localCurrentHeight - localLastHeight);

            localLastHeight = localCurrentHeight;
            localCurrentHeight = localNewPoint.y;

            float kineticEnergyLoss = (heightDiff) / kineticEnergyGain;

            float nextSpeed = currentSpeed - kineticEnergyLoss;
            nextSpeed = Math.Max(0, nextSpeed);

            currentSpeed = nextSpeed;

            // The first step starts at distance 0 and is not counted, so duration is 0.1 s times
            // the number of steps taken after it.
            if (time != 0)
            {
                duration += deltaTime;
            }

            howManyTimes++;
            averageSpeed += MinSpeed + currentSpeed;

            if ((MinSpeed + currentSpeed) < minSpeed)
            {
                minSpeed = (MinSpeed + currentSpeed);
            }
            if ((MinSpeed + currentSpeed) > maxSpeed)
            {
                maxSpeed = (MinSpeed + currentSpeed);
            }

            //USEFUL VARIABLES
            float percentWalked = (MinSpeed + currentSpeed) * deltaTime;
            totalDistance = time + percentWalked;
            indexSampler = (int)totalDistance;
        }

        if (howManyTimes != 0)
        {
            averageSpeed /= howManyTimes;
        }

        // Water parks add 5% of the duration per drop; for example, 60 s with 4 drops becomes 72
        // s.
        if (Evrivik.RCTM.GameSystem.SystemManager.IsPlayingWaterPark())
        {
            duration = ((0.05f * drops) * duration) + duration;
        }

        data.airTime = airTime;
        data.minBanking = minBanking;
        data.maxBanking = maxBanking;
        data.averageBanking = averageBanking;
        data.minHeight = minHeight;
        data.maxHeight = maxHeight;
        data.averageHeight = averageHeight;
        data.minSpeed = minSpeed;
        data.maxSpeed = maxSpeed;
        data.averageSpeed = averageSpeed;
        data.drops = drops;
        data.duration = duration;
        data.length = comprimentoTotal;
        data.completed = true;

        return data;
    }

    /// <summary>
    /// Called at the end of every unpaused Update; reacts to changes in speed between this frame
    /// and the last.
    /// </summary>
    private void PlaySounds()
    {
        //WATERS PLAYERS CONDICIONS
        if (Evrivik.RCTM.GameSystem.SystemManager.IsPlayingWaterPark() && isDroping && Vector3.Angle(Vector3.up, wagons[0].transform.forward) <= 90f)
        {
            isDroping = false;
            needsToSlowDown = true;
            foreach(var vfx in splashVFX)
            {
                vfx.Play();
                screamSound.clip = splashSoundClip;
                screamSound.Play();
            }
        }

        //REGULAR CONDITIONS
        if (speedVariables.currentSpeed == 0)
        {
            if (speedVariables.previousSpeed != 0 && coasterType != CoasterTypeEnum.Aquatube)
            {
                railSound.Stop();
                railSound.volume = 1f;
                if (speedVariables.currentHeight > speedVariables.previousHeight)
                {
                    railSound.clip = chainSoundClip;
                    railSound.Play();
                }
            }
        }
        else
        {
            // Leaving zero speed restarts the friction loop. Otherwise the loop's volume follows
            // speed; for example, 15 / 30 gives 0.5.
            if (speedVariables.previousSpeed == 0)
            {                
                railSound.Stop();
                railSound.clip = frictionSoundClip;
                railSound.Play();
            }
            else
            {
                railSound.volume =  speedVariables.currentSpeed / MAX_SPEED_VOLUME;
            }

            // The scream source is parented to the last wagon, so its forward follows that wagon's
            // pitch. It plays once per steep drop, since it is not restarted while already
            // playing.
            if (Vector3.Angle(Vector3.up, screamSound.transform.forward) > DROP_ANGLE_SOUND && !screamSound.isPlaying)
            {
                screamSound.clip = dropSoundClip;
                screamSound.Play();
            }
        }
    }

    /// <summary>
    /// In water parks, only the lead wagon is placed, on spline point 3 and facing point 4 with
    /// world up. Otherwise each wagon goes to trackPoints entry spacing * i + 45, for example 49
    /// for i = 1. Both paths zero the extra speed and set both heights to the lead wagon's, so the
    /// next Update starts with no height change.
    /// </summary>
    protected void Restart()
    {
        if(SystemManager.Instance.CurrentGameStatus == GameStatus.WaterPark)
        {
            wagonPos = 0;
            SplinePoint[] points = computer.GetPoints(SplineComputer.Space.World);

            wagons[0].transform.position = points[3].position;
            Quaternion localRotation = Quaternion.LookRotation((points[4].position - points[3].position).normalized, Vector3.up);
            wagons[0].transform.rotation = localRotation;
            speedVariables.currentHeight = wagons[0].transform.position.y;
            speedVariables.previousHeight = wagons[0].transform.position.y;
            speedVariables.currentPotentialEnergy = 0;
            speedVariables.currentSpeed = 0;
        } else
        {
            Matrix4x4 transparentMatrix = this.transform.localToWorldMatrix;
            wagonPos = 0;
            for (int i = 0; i < wagons.Length; i++)
            {
                if (wagons[i] != null)
                {
                    Vector3 localStartPosition = transparentMatrix * CoasterTools.toVector4(trackPoints[(int)(spacing * i + StartIndexColorView)].position);
                    Vector3 localStartNormal = transparentMatrix * trackPoints[(int)(spacing * i + StartIndexColorView)].normal;
                    Vector3 localStartOrientation = transparentMatrix * trackPoints[(int)(spacing * i + StartIndexColorView)].orientation;
                    Quaternion localStart = Quaternion.LookRotation(localStartOrientation, localStartNormal);

                    wagons[i].transform.position = localStartPosition;
                    wagons[i].transform.rotation = localStart;

                }
            }
            speedVariables.currentHeight = wagons[0].transform.position.y;
            speedVariables.previousHeight = wagons[0].transform.position.y;
            speedVariables.currentPotentialEnergy = 0;
            speedVariables.currentSpeed = 0;
        }
        
    }

    /// <summary>
    /// Restart runs whenever the paused state actually changes, in either direction, and before
    /// paused is updated. Renderers under the train are shown while it runs; while paused, they
    /// show only if forceEnableTrain is true.
    /// </summary>
    public void SetPaused(bool isPaused, bool forceEnableTrain)
    {
        if (paused != isPaused)
        {
            Restart();
        }

        MeshRenderer[] meshes = this.gameObject.GetComponentsInChildren<MeshRenderer>();
		for (int i = 0; i < meshes.Length; i++)
        {
            meshes[i].enabled = !isPaused ? true : forceEnableTrain;
        }
        paused = isPaused;
    }
}
