using System;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.Debugging;

public class Post : IDisposable {
    public const float AngleToChangePost = 45.0f;
    public const float AngleToChangeInvertedPost = 20.0f;

    public static readonly string PostPrefabMetallic = "prefab_CoasterSupport_Metal01_Post";
    public static readonly string PostBasePrefabMetallic = "prefab_CoasterSupport_Metal01_Base";
    public static readonly string PostCornerPrefabMetallic = "prefab_CoasterSupport_Metal01_Corner";

    public static readonly string PostPrefabWinged = "prefab_CoasterSupport_Wingedl01_Post"; //NOTE: On Resources it is called 'Wingedl01_Post' and not 'Winged01_Post'
    public static readonly string PostBasePrefabWinged = "prefab_CoasterSupport_Wingedl01_Base"; //NOTE: On Resources it is called 'Wingedl01_Base' and not 'Winged01_Base'
    public static readonly string PostCornerPrefabWinged = "prefab_CoasterSupport_Winged01_Corner";

    public static readonly string PostPrefabInverted = "Prefab_CoasterSupport_Inverted01_Post";
    public static readonly string PostBasePrefabInverted = "Prefab_CoasterSupport_Inverted01_Base";
    public static readonly string PostCornerPrefabInverted = "Prefab_CoasterSupport_Inverted01_Corner";
    public static readonly string PostHorizontalPrefabInverted = "Prefab_CoasterSupport_Inverted01_HorizontalPost";

    public static readonly string PostPrefabWooden = "prefab_CoasterSupport_Wooden01_Post";
    public static readonly string PostBasePrefabWooden = "prefab_CoasterSupport_Wooden01_Base";
    public static readonly string PostCornerPrefabWooden = "prefab_CoasterSupport_Wooden01_Corner";

    public static readonly string PostPrefabHyper = "prefab_CoasterSupport_Hyper01_Post";
    public static readonly string PostBasePrefabHyper = "prefab_CoasterSupport_Hyper01_Base";
    public static readonly string PostCornerPrefabHyper = "prefab_CoasterSupport_Hyper01_Corner";

    public static readonly string PostPrefabDive = "prefab_CoasterSupport_Dive01_Post";
    public static readonly string PostBasePrefabDive = "prefab_CoasterSupport_Dive01_Base";
    public static readonly string PostCornerPrefabDive = "prefab_CoasterSupport_Dive01_Corner";

    public static readonly string PostPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Post";
    public static readonly string PostBasePrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Base";
    public static readonly string PostCornerPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Corner";

    public static readonly string PostPrefabSteel = "prefab_CoasterSupport_Steel01_Post";
    public static readonly string PostBasePrefabSteel = "prefab_CoasterSupport_Steel01_Base";
    public static readonly string PostCornerPrefabSteel = "prefab_CoasterSupport_Steel01_Corner";

    public static readonly string PostPrefabAquatube = "prefab_CoasterSupport_Aquatube_Post";
    public static readonly string PostBasePrefabAquatube = "prefab_CoasterSupport_Aquatube_Base";
    public static readonly string PostCornerPrefabAquatube = "prefab_CoasterSupport_Aquatube_Corner";

    /// <summary>
    /// Log flume reuses the aquatube prefab names, so both types load the same assets.
    /// </summary>
    public static readonly string PostPrefabLogFlume = "prefab_CoasterSupport_Aquatube_Post";
    public static readonly string PostBasePrefabLogFlume = "prefab_CoasterSupport_Aquatube_Base";
    public static readonly string PostCornerPrefabLogFlume = "prefab_CoasterSupport_Aquatube_Corner";

    private static string postPrefabName;
    private static string postBasePrefabName;
    private static string postCornerPrefabName;
    private static string postHorizontalPrefabName;

    public static float maxHeightAllowed = 0.0f;

    private static CoasterTypeEnum currentCoasterType = CoasterTypeEnum.None;

    private static bool isLoadingPost = false;
    private static bool isLoadingPostBase = false;
    private static bool isLoadingPostCorner = false;
    private static bool isLoadingPostHorizontal = false;

    /// <summary>
    /// Prefab of the main post.
    /// </summary>
    protected static GameObject postPrefab = null;
    /// <summary>
    /// Prefab of the metallic base of the post.
    /// </summary>
    protected static GameObject postBasePrefab = null;
    /// <summary>
    /// Prefab of the corner post that connects the coaster track and the post.
    /// </summary>
    protected static GameObject cornerPrefab = null;
    /// <summary>
    /// Prefab of the horizontal post that's only used for inverted coasters.
    /// </summary>
    protected static GameObject horizontalPrefab = null;

    /// <summary>
    /// Reference to the current loaded coaster entity. This is necessary so we can load and keep a cached coaster part and change it's color later
    /// </summary>
    protected static ParkEntity currentCoasterEntity = null;

    /// <summary>
    /// The direction the post is heading to. It might change depending on the spline curvature.
    /// </summary>
    public enum PostType {
        Left,
        Center,
        Right,
        None
    }

    public static bool isLoading {
        get {
            return isLoadingPost || isLoadingPostBase || isLoadingPostCorner || isLoadingPostHorizontal;
        }
    }

    /// <summary>
    /// Position of the post.
    /// </summary>
    public Vector3 position;
    /// <summary>
    /// Height of the post.
    /// </summary>
    public float height;
    /// <summary>
    /// Type of the post.
    /// </summary>
    public PostType type;

    /// <summary>
    /// The index of this post in the spline.
    /// </summary>
    public int pointIndex;

    /// <summary>
    /// Reference to the local post instance.
    /// </summary>
    protected GameObject localPost;
    /// <summary>
    /// Reference to the local base instance.
    /// </summary>
    protected GameObject localBase;
    /// <summary>
    /// Reference to the local corner instance.
    /// </summary>
    protected GameObject localCorner;
    /// <summary>
    /// Reference to the local horizontal instance.
    /// </summary>
    protected GameObject localHorizontal;

    // Stores the height of the post itself. We will compare this with the desired height of the post to know the current size of it. 
    protected float postHeight;
    protected float localCornerHeight;
    // Stores the width of the corner post. We are going to use this to compute the position of the post's pivots, since they might be off-center in their mesh.
    protected float localCornerWidth;
    protected const float CornerPositionMultiplier = 1.5f;

    /// <summary>
    /// Wether the post is active and rendering or not.
    /// </summary>
    protected bool active;

    /// <summary>
    /// Reference of the coaster type to prevent the need of recalculating it everytime.
    /// </summary>
    private CoasterTypeEnum coasterType;

    // Reference to the spline computer.
    private SplineComputer splineComp;

    /// <summary>
    /// Creates a new post.
    /// </summary>
    /// <param name="computer">Reference to the spline.</param>
    /// <param name="coasterType">Type of the current coaster we're working on.</param>
    /// <param name="point">Coordinates to where the post should refer to in the coaster spline.</param>
    /// <param name="index">Index of the point in the coaste spline.</param>
    /// <param name="parent">Parent to locate the post.</param>
    /// <param name="type">Direction the post is heading to.</param>
    public Post(SplineComputer computer, CoasterTypeEnum coasterType, SplinePoint point, int index, GameObject parent, PostType type = PostType.Center) {
        this.type = type;
        this.pointIndex = index;
        position = point.position;
        height = position.y;
        position.y = 0.0f;
        active = true;
        this.coasterType = coasterType;
        splineComp = computer;

        if (postPrefab != null) {
            localPost = GameObject.Instantiate(postPrefab);
            // The post mesh height is measured from the instance's first child renderer, so scale =
            // height / postHeight stretches it to reach the track; a track point 12 high over a 4
            // high mesh gives a Y scale of 3.
            postHeight = localPost.GetComponentInChildren<Renderer>().bounds.size.y;
            // A zero-height mesh would make the scale infinite; a point below ground gives a
            // negative scale.
            float scale = height / postHeight;

            localPost.transform.position = position;
            localPost.transform.localScale = new Vector3(1f, scale, 1f);
            localPost.transform.parent = parent.transform;

            // Needs currentCoasterEntity to be set by PreloadPostsForType; the prefabs are only
            // non-null after that call, so the entity is set whenever this branch runs.
            currentCoasterEntity.ApplyCurrentColorDataToPart(localPost);
        } else {
            DebugTools.LogError("Could not load post for coaster, visuals could be wrong!");
        }

        if(postBasePrefab != null) {
            localBase = GameObject.Instantiate(postBasePrefab);
            localBase.transform.position = position;
            localBase.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localBase);
        } else {
            DebugTools.LogError("Could not load post base for coaster, visuals could be wrong!");
        }

        if (cornerPrefab != null) {
            localCorner = GameObject.Instantiate(cornerPrefab);

            localCornerHeight = localCorner.GetComponentInChildren<Renderer>().bounds.size.y;
            localCornerWidth = localCorner.GetComponentInChildren<Renderer>().bounds.size.x;
            localCorner.transform.position = point.position;
            localCorner.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localCorner);

            // Inverted corners keep their position; every other corner is lowered by its own height.
            if (coasterType == CoasterTypeEnum.Inverted) {
                localCorner.SetActive(true);
            } else {
                // Non-inverted corners hang below the track point by their full height so their
                // top meets the track.
                localCorner.transform.position -= Vector3.up * localCornerHeight;
            }
        } else {
            DebugTools.LogError("Could not load post corner for coaster, visuals could be wrong!");
        }

        // The inverted horizontal post is a special case, which only inverted posts have.
        if (currentCoasterType == CoasterTypeEnum.Inverted && horizontalPrefab != null) {
            this.localHorizontal = GameObject.Instantiate(horizontalPrefab);
            localHorizontal.transform.position = point.position;
            localHorizontal.transform.localScale = new Vector3(1f, 1f, 1f);
            localHorizontal.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localHorizontal);
        }

        // Shadows start off only when all three main parts were created.
        if(localPost != null && localBase != null && localCorner != null) {
            ShadowsEnabled(false);
        }

        // Let it be automatically decided after creating the post.
        this.type = PostType.None;

        if(computer != null) {
            Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(computer, point.position);
            float angle = CoasterTools.ComputeAngleOfPoint(point.normal, forward);
            UpdateTypeOfPost(angle, forward, point);
        }
    }

    public static void PreloadPostsForType(ParkEntity coasterEntity, CoasterTypeEnum coasterType) {
        // Skips reloading only when both the coaster type and the entity match the cached ones.
        if(currentCoasterType == coasterType && coasterEntity == currentCoasterEntity) {
            return;
        }

        currentCoasterType = coasterType;
        SetPostPrefabsByCoasterType(coasterType);
        currentCoasterEntity = coasterEntity;

        isLoadingPost = true;
        isLoadingPostBase = true;
        isLoadingPostCorner = true;

        string coasterResourcesFolder = SystemManager.IsPlayingWaterPark() ? CoasterEditor.CoasterWaterResourcesFolder : CoasterEditor.CoasterResourcesFolder;

        // Resources.Load is synchronous, so each loading flag is set and cleared within this call;
        // isLoading only reads true while this method runs.
        GameObject postPrefab = Resources.Load<GameObject>(coasterResourcesFolder + postPrefabName);
        OnPostPrefabLoaded(null, postPrefab);

        // The horizontal prefab is only looked up for inverted coasters; every other type clears
        // it so a stale inverted part is never instantiated.
        if (currentCoasterType == CoasterTypeEnum.Inverted) {
            // isLoadingPostHorizontal is never set to true before this load, only cleared by the
            // callback.
            GameObject postHorizontalPrefab = Resources.Load<GameObject>(coasterResourcesFolder + postHorizontalPrefabName);
            OnPostHorizontalPrefabLoaded(null, postHorizontalPrefab);
        } else {
            horizontalPrefab = null;
        }

        GameObject basePrefab = Resources.Load<GameObject>(coasterResourcesFolder + postBasePrefabName);
        OnPostBasePrefabLoaded(null, basePrefab);

        GameObject cornerPrefab = Resources.Load<GameObject>(coasterResourcesFolder + postCornerPrefabName);
        OnPostCornerPrefabLoaded(null, cornerPrefab);
    }

    public static void UnloadPosts() {
        currentCoasterType = CoasterTypeEnum.None;
        currentCoasterEntity = null;
        postPrefab = null;
        postBasePrefab = null;
        cornerPrefab = null;
        horizontalPrefab = null;
    }

    private static void OnPostPrefabLoaded(System.Object callbackParameter, GameObject prefab) {
        if (prefab != null) {
            postPrefab = prefab;
        } else {
            DebugTools.LogError("Error loading coaster post prefab!");
        }

        isLoadingPost = false;
    }

    private static void OnPostHorizontalPrefabLoaded(System.Object callbackParameter, GameObject prefab) {
        if (prefab != null) {
            horizontalPrefab = prefab;
        } else {
            DebugTools.LogError("Error loading coaster post prefab!");
        }

        isLoadingPostHorizontal = false;
    }

    private static void OnPostBasePrefabLoaded(System.Object callbackParameter, GameObject prefab) {
        if (prefab != null) {
            postBasePrefab = prefab;
        } else {
            DebugTools.LogError("Error loading coaster post base prefab!");
        }

        isLoadingPostBase = false;
    }

    private static void OnPostCornerPrefabLoaded(System.Object callbackParameter, GameObject prefab) {
        if (prefab != null) {
            cornerPrefab = prefab;
        } else {
            DebugTools.LogError("Error loading coaster post corner prefab!");
        }

        isLoadingPostCorner = false;
    }

    /// <summary>
    /// Updates the height of the post.
    /// </summary>
    /// <param name="height">Height</param>
    public void UpdateHeight(float height, CoasterTypeEnum coasterType) {
        // The post was destroyed at some point?
        if(localPost == null || localCorner == null) {
            return;
        }

        // Inverted coasters have a different pivot on their corner posts (they are not bottom-centered anymore)
        // To compensate that we need to lower their height accordingly to whatever type of loop they are.
        float extraCornerHeight = coasterType == CoasterTypeEnum.Inverted ?
            0.0f : (localCorner.activeInHierarchy ? localCornerHeight : 0.0f);
        
        this.height = height;
        // The corner height is subtracted so post plus corner together reach the track; an
        // inactive corner adds nothing, and inverted corners keep their pivot, so they add nothing
        // either.
        float scale = (height-extraCornerHeight) / postHeight;

        // Apply height of the main post first.
        localPost.transform.localScale = new Vector3(1, scale, 1);
        // ...then the corner post.
        Vector3 cornerPosition = localCorner.transform.position;
        // The corner is set to absolute world height, so callers must pass the full track height,
        // not an offset.
        cornerPosition.y = height-extraCornerHeight;
        localCorner.transform.position = cornerPosition;

        if(localHorizontal != null) {
            localHorizontal.transform.position = cornerPosition;                      
        }
    }

    /// <summary>
    /// Updates the type of the post depending on the curve angle.
    /// </summary>
    /// <param name="angle">Signed angle between the forward direction of the coaster and the Vector3.up.</param>
    public void UpdateTypeOfPost(float angle, Vector3 forward, SplinePoint point) {
        PostType currentPostType;

        // Stands for current change angle.
        float currentChangeAngle = currentCoasterType == CoasterTypeEnum.Inverted ?
            AngleToChangeInvertedPost : AngleToChangePost;

        // Inverted tracks hang under the rail, so the bank sign is flipped before comparing
        // against the smaller 20 degree threshold.
        angle = currentCoasterType == CoasterTypeEnum.Inverted ?
            -angle : angle;

        // Update the post type on a angle basis, and only update the corner rotation if necessary.
        if (angle < -currentChangeAngle) {
            currentPostType = PostType.Left;
        } else if (angle > currentChangeAngle) {
            currentPostType = PostType.Right;
        } else {
            currentPostType = PostType.Center;
        }

        // Perform a sanity check, since the type might be the same still.
        if(currentPostType != this.type) {
            if(currentCoasterType == CoasterTypeEnum.Inverted) {
                // For inverted coasters some transitions are ignored to stop corners flipping back
                // and forth: Center never goes to Left, and Left never goes back to Center.
                bool isIntentionalPostCenterChange = (this.type == PostType.Center) && (currentPostType != PostType.Left);
                bool isIntentionalChangeFromLeft = (this.type == PostType.Left) && (currentPostType != PostType.Center);

                // connect the release post for inverted.
                bool isIntentionalReleasePost = (this.type == PostType.Right);

                // Leaving Right is always accepted, as is any change from None, so the first
                // computed type always applies.
                if (this.type == PostType.None || isIntentionalReleasePost || isIntentionalPostCenterChange || isIntentionalChangeFromLeft) {
                    this.type = currentPostType;
                    // We need to do some flipping in order to keep the post corners from flipping.
                    UpdateInvertedPostObjects(forward, point);
                }
            } else {
                this.type = currentPostType;
                UpdatePostObjects(forward, point);
            }
        }
    }

    /// <summary>
    /// Adjusts the corner depending on the coaster type.
    /// </summary>
    public void AdjustPost() {
        SplinePoint point = splineComp.GetPoint(pointIndex, SplineComputer.Space.World);
        Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(splineComp, point.position);

        if (this.coasterType == CoasterTypeEnum.Inverted) {
            UpdateInvertedPostObjects(forward, point);
        } else {
            UpdatePostObjects(forward, point);
        }
    }

    /// <summary>
    /// Actually performs the post changes based on wether on center, left or right.
    /// </summary>
    protected void UpdatePostObjects(Vector3 forward, SplinePoint point) {
        switch (this.type) {
            case PostType.Center:
                localCorner.SetActive(false);
                break;
            case PostType.Left:
                localCorner.SetActive(this.active);

                forward.y = 0.0f;

                float angleToRotateLeft = Vector3.Angle(localCorner.transform.right, forward);

                // The corner is rotated by the unsigned angle between its right axis and the
                // flattened forward; rotation accumulates on each call rather than setting an
                // absolute heading.
                localCorner.transform.Rotate(Vector3.up, angleToRotateLeft);
                break;
            case PostType.Right:
                localCorner.SetActive(this.active);

                forward.y = 0.0f;

                float angleToRotateRight = Vector3.Angle(localCorner.transform.right, forward);

                // The extra 180 degrees turns the corner to face the opposite side for right
                // banks.
                localCorner.transform.Rotate(Vector3.up, angleToRotateRight + 180);
                break;
        }

        // A point at the world origin is treated as no position, and the stored height and
        // position are kept.
        if(point.position != Vector3.zero) {
            this.height = point.position.y;
            this.position = point.position;
        }

        // Passing None instead of the real type makes UpdateHeight subtract the corner height when
        // the corner is active.
        UpdateHeight(height, CoasterTypeEnum.None);
        UpdatePosition(position, CoasterTypeEnum.None, point, forward);
    }

    // The inverted version of the post object updater. Takes into consideration the fact that the pivot is
    // no longer zero-centered in the object, and that the horizontal post must take it's place.
    protected void UpdateInvertedPostObjects(Vector3 forward, SplinePoint point) {
        // Inverted corners face backwards along the track except on Right posts.
        if (this.type != PostType.Right) {
            forward = -forward;
        }

        localCorner.SetActive(this.active);

        // Flattening keeps the parts upright; a vertical tangent would leave a zero forward
        // vector.
        forward.y = 0.0f;

        position = point.position;
        height = position.y;
        position.y = 0.0f;

        localCorner.transform.forward = forward;
        localPost.transform.forward = forward;
        localBase.transform.forward = forward;
        // Posts built without the inverted horizontal prefab have no horizontal part to turn.
        if (localHorizontal != null) {
            localHorizontal.transform.forward = forward;
        }

        UpdateHeight(height, CoasterTypeEnum.Inverted);
        UpdatePosition(position, CoasterTypeEnum.Inverted, point, forward);
    }

    /// <summary>
    /// Update post position and pivots (CAREFULL).
    /// </summary>
    /// <param name="position">Post planar position.</param>
    public void UpdatePosition(Vector3 position, CoasterTypeEnum coasterType, SplinePoint point, Vector3 forward) {

        if(localCorner == null || localPost == null || localBase == null) {
            DebugTools.LogError("Coaster Editor: One of the coaster post as a null gameObject, which shouldn't happen.");
            return;
        }

        // Since we cannot have multiple pivots in one prefab, we need shift the entire post to make sure it's positioned where it should be.
        Vector3 offset = localCorner.activeInHierarchy ? (localCorner.transform.forward * localCornerWidth * CornerPositionMultiplier) : Vector3.zero;

        this.position = position;
        this.position.y = 0.0f;
        localPost.transform.position = this.position;
        localBase.transform.position = this.position;

        // Bring back the corner post to the position on the current loop...
        Vector3 newPosition = localCorner.transform.position;
        // Only X and Z follow the new position; the corner keeps the height set by UpdateHeight,
        // so UpdateHeight must run first.
        newPosition.x = position.x;
        newPosition.z = position.z;
        localCorner.transform.position = newPosition;

        // Finally create a offset to bring the post pivot to the right place.
        if(localHorizontal != null) {
            localHorizontal.transform.position = newPosition;
        } else {
            localCorner.transform.position += offset;
            localPost.transform.position += offset;
            localBase.transform.position += offset;
        }
    }

    /// <summary>
    /// Enable or disable all shadows for the post. Useful when exporting screenshot and in loop view for more performance.
    /// </summary>
    /// <param name="enabled">To enable or disable shadows</param>
    public void ShadowsEnabled(bool enabled) {
        if (localPost != null) {
            localPost.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localPost.GetComponentInChildren<MeshRenderer>().shadowCastingMode = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        if (localBase != null) {
            localBase.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localBase.GetComponentInChildren<MeshRenderer>().shadowCastingMode = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        if (localCorner != null) {
            localCorner.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localCorner.GetComponentInChildren<MeshRenderer>().shadowCastingMode = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        if (localHorizontal != null) {
            localHorizontal.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localHorizontal.GetComponentInChildren<MeshRenderer>().shadowCastingMode = enabled ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    // Destroy method to clear the instances.
    public void Dispose() {
        // Destroy ignores null, so posts with missing parts can still be disposed.
        GameObject.Destroy(localBase);
        GameObject.Destroy(localPost);
        GameObject.Destroy(localCorner);
        GameObject.Destroy(localHorizontal);
    }

    public GameObject PostObject {
        get { return localPost; }
    }

    public GameObject BaseObject {
        get { return localBase; }
    }

    public GameObject CornerObject {
        get { return localCorner; }
    }

    public GameObject HorizontalObject {
        get { return localHorizontal; }
    }

    public static float ComputeAngleOfPoint(Vector3 currentNormal, Vector3 forward) {
        // Get the up-angle of the forward vector.
        Vector3 flatForward = forward; flatForward.y = 0.0f;
        // Vector3.Angle is unsigned, so the pitch is between 0 and 90 degrees and the sign is
        // added from forward.y.
        float forwardAngle = Vector3.Angle(flatForward, forward);

        // Since the angle goes from 0 to 90 only we must make sure it's negative if the forward is negative.
        if (forward.y < 0.0f) {
            forwardAngle *= -1;
        }

        // Sign the angle depending on wether we're inverted or not.
        Vector3 direction = Vector3.Cross(forward, Vector3.up);
        direction.Normalize();

        // Create the quaternion to the normal to the flat forward vector. We are going to make a new
        // forward vector to compare with the track normal to calculate the angle between them.
        Quaternion quat = Quaternion.AngleAxis(forwardAngle, direction);
        Vector3 relativeUp = quat * Vector3.up;

        // Compute the angle between the coaster normal and the relative up of the spline to determine the post's orientation.
        float angle = Vector3.Angle(relativeUp, currentNormal);

        // Apply correct sign to the angle.
        Vector3 cross = Vector3.Cross(relativeUp, currentNormal);
        // The sign of the cross product along forward tells which side the track banks to, giving
        // Left for negative and Right for positive angles.
        float sign = Vector3.Dot(cross, forward);

        if (sign < 0.0f) {
            angle *= -1;
        }

        return angle;
    }

    public void SetActive(bool active, CoasterTypeEnum coasterType) {
        this.active = active;

        // The active flag is stored even when parts are missing, so later corner updates still
        // honor it.
        if (localBase == null || localPost == null || localCorner == null) {
            return;
        }

        localBase.SetActive(active);
        localPost.SetActive(active);

        // Center corners stay hidden on normal coasters; inverted corners always follow the active
        // state.
        if (this.type != PostType.Center || coasterType == CoasterTypeEnum.Inverted) {
            localCorner.SetActive(active);
            if(localHorizontal != null) {
                localHorizontal.SetActive(active);
            }
        }
    }

    public bool IsActive {
        get { return active; }
    }

    private static void SetPostPrefabsByCoasterType(CoasterTypeEnum coasterType) {
        currentCoasterType = coasterType;

        switch (coasterType) {
            case CoasterTypeEnum.Metallic:
                postPrefabName = PostPrefabMetallic;
                postBasePrefabName = PostBasePrefabMetallic;
                postCornerPrefabName = PostCornerPrefabMetallic;
                break;
            case CoasterTypeEnum.Winged:
                postPrefabName = PostPrefabWinged;
                postBasePrefabName = PostBasePrefabWinged;
                postCornerPrefabName = PostCornerPrefabWinged;
                break;
            case CoasterTypeEnum.Inverted:
                postPrefabName = PostPrefabInverted;
                postBasePrefabName = PostBasePrefabInverted;
                postCornerPrefabName = PostCornerPrefabInverted;
                // Only the inverted case sets the horizontal name; other types leave the previous
                // value, which is unused because their horizontal prefab is never loaded.
                postHorizontalPrefabName = PostHorizontalPrefabInverted;
                break;
            case CoasterTypeEnum.Wooden:
                postPrefabName = PostPrefabWooden;
                postBasePrefabName = PostBasePrefabWooden;
                postCornerPrefabName = PostCornerPrefabWooden;
                break;
            case CoasterTypeEnum.Hyper:
                postPrefabName = PostPrefabHyper;
                postBasePrefabName = PostBasePrefabHyper;
                postCornerPrefabName = PostCornerPrefabHyper;
                break;
            case CoasterTypeEnum.Dive:
                postPrefabName = PostPrefabDive;
                postBasePrefabName = PostBasePrefabDive;
                postCornerPrefabName = PostCornerPrefabDive;
                break;
            case CoasterTypeEnum.Accelerator:
                postPrefabName = PostPrefabAccelerator;
                postBasePrefabName = PostBasePrefabAccelerator;
                postCornerPrefabName = PostCornerPrefabAccelerator;
                break;
            case CoasterTypeEnum.Aquatube:
                postPrefabName = PostPrefabAquatube;
                postBasePrefabName = PostBasePrefabAquatube;
                postCornerPrefabName = PostCornerPrefabAquatube;
                break;
            case CoasterTypeEnum.LogFlume:
                postPrefabName = PostPrefabLogFlume;
                postBasePrefabName = PostBasePrefabLogFlume;
                postCornerPrefabName = PostCornerPrefabLogFlume;
                break;
            // Any unlisted type falls through to the steel prefabs, the same as None.
            default:
            case CoasterTypeEnum.None:
                postPrefabName = PostPrefabSteel;
                postBasePrefabName = PostBasePrefabSteel;
                postCornerPrefabName = PostCornerPrefabSteel;
                break;
        }

        // Database heights are stored scaled down by 10, so a stored maxHeight of 5 gives 50 world
        // units. Throws if the type has no entry in the limitations database.
        maxHeightAllowed = CoasterDatabase.CoasterLimitationsDatabase[coasterType].maxHeight * 10; //we scale down the values by 10, therefore we need to scale up here
    }
}
