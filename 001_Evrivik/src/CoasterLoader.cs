/*
 * Loads build-your-own coaster tracks from saved data and spawns their trains, in stages spread
 * over frames. The load coroutines build a CoasterSaveData for each entity.
 * CreateTrackFromSavedParkEntityData then instantiates the track prefab and lays out spline
 * points, either as a default route from copied nodes or as saved points moved onto the entity's
 * origin node and rotated. It sets the closed state and validity and hands the spline to the
 * editor's mesh extruder. FinalizeCoasterLoading then rebuilds the mesh, builds supports, records
 * specialty inserts, loads the station and train modifiers, combines meshes and adds trains
 * through AddTrainToCoaster, DelayTrainLoading and SpawnTrain. The static isLoadingCoaster flag
 * serialises coaster loads: it is raised when track creation starts and cleared by a station
 * callback or an early exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Utils;
using Copper.Utils;
using Evrivik.RCTM.GameSystem;
using UnityEngine.UI;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.UI;

public static class CoasterLoader
{
    /// <summary>
    /// Joined with CoasterResourcesFolder to form the Resources path "Coaster/TrackComputer".
    /// </summary>
    public static readonly string TrackPrefab = "TrackComputer";
    public static readonly string CoasterResourcesFolder = "Coaster/";
    /// <summary>
    /// Train prefabs are found at CoasterEditor.CurrentResourceFolder plus this folder plus the
    /// train ID taken from the coaster brick.
    /// </summary>
    public static readonly string CoasterTrainResourcesFolder = "CoasterTrains/";

    /// <summary>
    /// Minimum number of Node children needed; CopyInitialNodes returns null arrays below it. This
    /// also ensures the default route has the last two nodes it reads.
    /// </summary>
    private static int NonEditableNodesIndex = 4;

    /// <summary>
    /// Set by LoadCoasterTracks and read by Extrude, so Extrude depends on a batch load having run
    /// first.
    /// </summary>
    private static CoasterEditor coasterEditor;

    /// <summary>
    /// Raised by CreateTrackFromSavedParkEntityData and polled by both load coroutines; each path
    /// that ends a coaster load must clear it or those loops keep waiting.
    /// </summary>
    private static bool isLoadingCoaster = false;

    private static GameObject trackPrefabObj;
    /// <summary>
    /// Most recent train ID resolved from a brick, written by AddTrainToCoaster and
    /// FinalizeCoasterLoading.
    /// </summary>
    private static string coasterTrain;

    /// <summary>
    /// One shared instance is reused by every end-of-frame delay, so no yield object is allocated
    /// per wait.
    /// </summary>
    public static readonly WaitForEndOfFrame endOfFrameWait = new WaitForEndOfFrame();

    /// <summary>
    /// Loads all of the coasters in the passed list.
    /// </summary>
    public static IEnumerator LoadCoasterTracks(List<ParkEntity> coastersToLoad, bool isFriendly, CoasterEditor editor)
    {
        // Stored statically so the Extrude coroutine can reach the editor without a parameter.
        coasterEditor = editor;

        // Cleared once for the whole batch and set again only after the last coaster has finished.
        CoasterEditor.areCoastersLoaded = false;

        int coasterCount = coastersToLoad.Count;
        for (int i = 0; i < coasterCount; i++)
        {
            ParkEntity loadedParkEntity = coastersToLoad[i];
            // The constructor gets the inverse of isFriendly, while Load below gets isFriendly
            // itself.
            CoasterSaveData saveData = new CoasterSaveData(loadedParkEntity, !isFriendly);
            saveData.Load(isFriendly, null);
            // Waits one frame between reading the save data and building the track.
            yield return null;

            CoasterLoader.CreateTrackFromSavedParkEntityData(loadedParkEntity, saveData, false, false, editor);

            // Saves from an older game version are rewritten from the entity and stored at once.
            if(GameVersionUtils.IsSavedGameFromOlderVersion())
            {
                saveData.FillSaveDataObject(loadedParkEntity);
                saveData.ForceSave();
            }

            // Blocks until a station callback or an early exit clears the flag, so each coaster
            // finishes before the next starts. A non-BYO entity never raises the flag, so the loop
            // passes at once if it was already clear.
            while (isLoadingCoaster)
                yield return null;
        }
        // The caller's list is emptied after all of its coasters are loaded.
        coastersToLoad.Clear();
        Post.UnloadPosts();

        CoasterEditor.areCoastersLoaded = true;
    }
    /// <summary>
    /// Loads a coaster track resource for a coaster that's stored in a box in it's blueprint state.
    /// </summary>
    public static IEnumerator LoadCoasterTrackFromBox(ParkEntity coasterToLoad, CoasterEditor editor)
    {
        CoasterEditor.areCoastersLoaded = false;

        // Unlike the batch load, the constructor gets true and Load gets false.
        CoasterSaveData saveData = new CoasterSaveData(coasterToLoad, true);

        saveData.Load(false, null);

        // Passing loadingFromBox true makes the load type loadingFromBox, which also forces
        // rotation correction for any saved rotation other than Rotated_0.
        CoasterLoader.CreateTrackFromSavedParkEntityData(coasterToLoad, saveData, true, false, editor);

        Post.UnloadPosts();

        while (isLoadingCoaster)
            yield return null;
        // Waits an extra 0.1 seconds after the load flag clears before the brick's track visuals
        // are turned on.
        yield return new WaitForSeconds(0.1f);

        CoasterBrick coasterBrick = coasterToLoad.construction.GetBrick<CoasterBrick>();
        coasterBrick.EnableTrackVisuals(true);

        CoasterEditor.areCoastersLoaded = true;
    }


    /// <summary>
    /// This function will create the groundup data-driven track for a coaster on a ParkEntity
    /// </summary>
    public static void CreateTrackFromSavedParkEntityData(ParkEntity coasterEntity, CoasterSaveData savedData, bool loadingFromBox, bool reloadingTrackOnTheFly, CoasterEditor editor, bool isExitingBlueprintView = false)
    {
        // Only BYO cards get a data-driven track; others return without raising isLoadingCoaster.
        if(coasterEntity.parkEntityData.cardType != CardTypeEnum.BYO)
            return;

        isLoadingCoaster = true;

        CoasterLoadingParameters coasterLoadingParams = new CoasterLoadingParameters();
        // The box flag wins over the soft flag. For example, (true, true) gives loadingFromBox,
        // (false, true) gives loadingSoft and (false, false) gives loadingFromPark.
        // loadingSimplified and loadingFromBlueprint are never chosen here.
        coasterLoadingParams.loadingType = loadingFromBox ? CoasterLoadingType.loadingFromBox : (reloadingTrackOnTheFly ? CoasterLoadingType.loadingSoft : CoasterLoadingType.loadingFromPark);
        coasterLoadingParams.coasterEntity = coasterEntity;
        coasterLoadingParams.savedData = savedData;
        coasterLoadingParams.isExitingBlueprintView = isExitingBlueprintView;

        // The prefab is loaded synchronously; a null result is handled by
        // CreateTrackOnTrackLoaded.
        trackPrefabObj = Resources.Load<GameObject>(CoasterResourcesFolder + TrackPrefab);
        CreateTrackOnTrackLoaded(coasterLoadingParams, trackPrefabObj, editor);
    }

    /// <summary>
    /// Waits 0.1 seconds, then starts the extruder through the static coasterEditor rather than a
    /// passed editor.
    /// </summary>
    private static IEnumerator Extrude(GameObject parent, SplineComputer computer, CoasterLoadingParameters param)
    {
        yield return new WaitForSeconds(0.1f);
        coasterEditor.InitializeTrackMeshExtruder(parent, computer, param);

        yield return null;
    }




    /// <summary>
    /// Instantiates the track, fills param with the spline and specialty pieces, lays out the
    /// points, decides validity and starts mesh extrusion. Each early return clears
    /// isLoadingCoaster so waiting loops can move on.
    /// </summary>
    private static void CreateTrackOnTrackLoaded(CoasterLoadingParameters param, GameObject prefab, CoasterEditor editor)
    {
        if (prefab == null)
        {
            // Clearing the flag here keeps the load coroutines from waiting forever when the
            // prefab is missing.
            isLoadingCoaster = false;
            DebugTools.LogError("Failed loading track for coaster and now there will be no computer!!");
            return;
        }
        trackPrefabObj = prefab;

        var trackObj = GameObject.Instantiate(trackPrefabObj);
        param.track = trackObj;
        var splineComp = trackObj.GetComponent<SplineComputer>();
        // The same SplineComputer is stored on the entity and in param, so later stages can reach
        // it from either.
        param.coasterEntity.SplineComp = splineComp;
        param.splineComp = splineComp;


        var specialtyPiecesContainer = trackObj.GetComponentInChildren<SpecialtyPiecesContainer>();
        param.piecesContainer = specialtyPiecesContainer;
        // The cast requires parkEntityData to be a BaseCoasterData; any other type throws here.
        specialtyPiecesContainer.InitializeWithPiecesArray(param.savedData.specialtyPieces, ((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);

        //initial spline has no custom points / track, so create a simple route to make it a valid track on load. It will be reset when the player adds a new node point
        if (param.savedData.splinePoints == null || param.savedData.splinePoints.Length == 0)
        {
            Node[] coasterPoints;
            Transform[] initialNodesTransforms;
            CopyInitialNodes(param.coasterEntity, out coasterPoints, out initialNodesTransforms);
            
            // With too few nodes, no points are set and the extruder is never started for this
            // coaster.
            if(coasterPoints == null)
            {
                isLoadingCoaster = false;
                return;
            }

            var coasterPointCount = coasterPoints.Length;
            // One slot more than the node count holds a lead-out point past the last node.
            SplinePoint[] splinePoints = new SplinePoint[coasterPointCount + 1];

            for (int i = 0; i < coasterPointCount; i++)
            {
                splinePoints[i] = new SplinePoint(initialNodesTransforms[i].position);
                splinePoints[i].connectedNode = coasterPoints[i];
            }

            // Heading from the second-last node to the last, flattened to the ground. Nodes at
            // (0,0,0) and (3,2,4) give (3,0,4), which normalises to (0.6,0,0.8), so the lead-out
            // point lands 10 units ahead at (6,0,8) from the last node. If both nodes share x and
            // z, the heading becomes zero and the lead-out point sits on the last node.
            Vector3 forwardDir = initialNodesTransforms[coasterPointCount - 1].position - initialNodesTransforms[coasterPointCount - 2].position;
            forwardDir.y = 0;
            forwardDir.Normalize();

            SplinePoint lastPoint = new SplinePoint(initialNodesTransforms[coasterPointCount - 1].position + (forwardDir * 10));
            // The lead-out point shares its connected node with the last real point.
            lastPoint.connectedNode = coasterPoints[coasterPointCount - 1];
            splinePoints[coasterPointCount] = lastPoint;

            splineComp.SetPoints(splinePoints);

            //destroy coaster points for now since there's no custom track. They'll be set back when the track gets edited
            for (int i = 0; i < coasterPoints.Length; i++)
            {
                // The copies are destroyed only after their positions have been stored in the
                // spline points.
                GameObject.Destroy(coasterPoints[i].gameObject);
            }
        }

        else
        {
            //not initial track
            var coasterPoints = param.coasterEntity.gameObject.transform.GetComponentsInChildren<Node>(true);
            // The first Node child is taken as the track origin; without nodes or saved points,
            // the spline keeps the prefab's own points.
            if (coasterPoints != null && coasterPoints.Length > 0)
            {
                var savedDataPoints = param.savedData.splinePoints;
                if (savedDataPoints != null && savedDataPoints.Length > 0)
                {
                    var originNodeTransform = coasterPoints[0].transform;
                    param.initialNodePosition = originNodeTransform.position;

                    var originPoint = savedDataPoints[0];
                    // Offset that moves the whole saved route so its first point sits on the
                    // origin node. For example, an origin node at (10,0,5) and a saved first point
                    // at (2,0,1) give (8,0,4), so a saved point at (2,0,6) becomes (10,0,10).
                    var nodeOffset = originNodeTransform.position - originPoint.position;

                    originPoint.position = originNodeTransform.position;
                    // Each point is copied out, changed and written back so that the array holds
                    // the change.
                    savedDataPoints[0] = originPoint;

                    for (int i = 1, iCount = savedDataPoints.Length; i < iCount; i++)
                    {
                        var targetPoint = savedDataPoints[i];
                        targetPoint.position += nodeOffset;
                        savedDataPoints[i] = targetPoint;
                    }

                    // Saved points are applied in local space, while the default route above uses
                    // the default space.
                    splineComp.SetPoints(savedDataPoints, SplineComputer.Space.Local);

                    var trackTransform = splineComp.transform;
                    var savedRotation = (ParkConstants.RotationAngleMultiplier)param.savedData.rotation;
                    var coasterRotation = param.coasterEntity.GetRotation();

                    // Rotates when the saved and current rotations differ. A box load rotates for
                    // any saved rotation other than Rotated_0, even when the two match.
                    if (savedRotation != coasterRotation
                        || (param.loadingType == CoasterLoadingType.loadingFromBox && savedRotation != ParkConstants.RotationAngleMultiplier.Rotated_0))
                    {
                        // Each step is 90 degrees about the origin node's vertical axis. For
                        // example, saved 3 and current 1 give 2 steps, so the track turns -180
                        // degrees.
                        int rotationSteps = (int)savedRotation - (int)coasterRotation;
                        trackTransform.RotateAround(originNodeTransform.position, Vector3.up, -(rotationSteps * 90));
                    }
                }
            }
        }

        // The closed state comes only from the saved flag, in both branches above.
        if (param.savedData.closedTrack)
            splineComp.Close();
        else
            splineComp.Break();

        var coasterBrick = param.coasterEntity.construction.GetBrick<CoasterBrick>();
        // A valid track must be closed and, outside a friend's park, have a rounded-up length
        // within MaxLength. For example, 499.2 rounds to 500, which passes a limit of 500 and
        // fails 499.
        param.isValidCoaster = splineComp.isClosed && (SystemManager.IsVisitingFriendPark() || (Mathf.CeilToInt(splineComp.CalculateLength()) <= coasterBrick.MaxLength));
        param.coasterEntity.SetOpenStateOnLoad(param.isValidCoaster);

        // Extrusion uses the editor passed in; isLoadingCoaster stays raised until a station
        // callback clears it.
        editor.InitializeTrackMeshExtruder(param.coasterEntity.visualComponentsParent, splineComp, param);
    }
    //NOTE: Instancing the nodes every time we need to reference them is necessary because trying to keep a cached version of the node's position and rotation values will eventually lead to a NullReferenceException because references to node components get lost.
    public static void CopyInitialNodes(ParkEntity coasterEntity, out Node[] initialNodesCopy, out Transform[] initialNodesTransforms)
    {
        var nodes = coasterEntity.gameObject.transform.GetComponentsInChildren<Node>(true);
        if (nodes == null || nodes.Length < NonEditableNodesIndex)
        {
            initialNodesCopy = null;
            initialNodesTransforms = null;
            return;
        }

        var initialNodeCount = nodes.Length;
        initialNodesCopy = new Node[initialNodeCount];
        initialNodesTransforms = new Transform[initialNodeCount];

        List<Node> allInitialNodes = new List<Node>();

        for (int i = 0; i < initialNodeCount; i++)
        {
            var origObj = nodes[i].gameObject;
            var origObjTransform = origObj.transform;

            // Instantiate is called without a parent, so the position is copied explicitly to
            // match the original.
            var objCopy = GameObject.Instantiate(origObj);
            var objCopyTransform = objCopy.transform;

            objCopyTransform.position = origObjTransform.position;
            objCopy.SetActive(true);

            var nodeCopy = objCopy.GetComponent<Node>();
            initialNodesCopy[i] = nodeCopy;
            initialNodesTransforms[i] = objCopyTransform;

            allInitialNodes.Add(nodeCopy);
        }
    }

    /// <summary>
    /// Station callback for park and box loads: applies the loaded colours, then clears the flag so
    /// the next coaster can load.
    /// </summary>
    public static void OnCoasterLoadingStationPrefabLoaded(ParkEntity coaster)
    {
        coaster.InitializeStationDefaultColors();
        coaster.ApplyLoadedColorData();

        isLoadingCoaster = false;
    }

    /// <summary>
    /// When called from DelayTrainLoading, prefab is the spawned train instance rather than the
    /// resource. Its single sweep along the coaster feeds the brick's layout-dependent stats.
    /// </summary>
    public static void CreateTrainOnTrackLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            CoasterEditor.LoadCoasterTrainParam cParam = (CoasterEditor.LoadCoasterTrainParam)callbackParameter;

            Train t = prefab.GetComponent<Train>();

            if (t != null)
            {
                var layoutParams = t.SweepCoasterOnce(cParam.coaster);
                cParam.coasterBrick.ComputeLayoutDependantStats(layoutParams);

                //Checking quests on update, so that coaster challenges given before the stat calculation was corrected get re-evaluated.
                ChallengeManager.Instance.TestCoaster();
            }
        }
    }


    /// <summary>
    /// Builds the train request, resolves the train ID from the brick and loads the prefab
    /// synchronously. A missing prefab logs an error and returns, so no train is spawned and no
    /// callbacks run.
    /// </summary>
    public static void AddTrainToCoaster(ParkEntity coasterEntity, SplineComputer splineComp, bool shouldPauseTrain,
        System.Action<object, GameObject> OnTrainLoadedAdditionalCallback, System.Action<ParkEntity> applyColorCallback)
    {
        CoasterEditor.LoadCoasterTrainParam loadTrainParam = new CoasterEditor.LoadCoasterTrainParam
        {
            splineComp = splineComp,
            coasterBrick = coasterEntity.construction.GetBrick<CoasterBrick>(),
            shouldPauseTrain = shouldPauseTrain,
            OnTrainLoadedAdditionalCallback = OnTrainLoadedAdditionalCallback,
            applyColorCallback = applyColorCallback,
            coaster = coasterEntity,
            isFirstAttempt = true,
        };

        coasterTrain = loadTrainParam.coasterBrick.GetTrainIDToUse();

        var prefab = Resources.Load<GameObject>(CoasterEditor.CurrentResourceFolder + CoasterTrainResourcesFolder + coasterTrain);
        if(prefab == null)
        {
            DebugTools.LogError("CoasterEditor - Error loading train for coaster " + coasterEntity.parkEntityData.identificationName);
            return;
        }

        // Spawning is deferred to the end of the frame.
        CoroutineRunner.RunCoroutine(CoasterLoader.DelayTrainLoading(loadTrainParam, prefab));
    }
    public static void OnTrainPrefabLoaded(ParkEntity coaster)
    {
        coaster.InitializeTrainDefaultColors();
        coaster.ApplyCurrentColorData();
    }


    /// <summary>
    /// Callback form of train loading: a prefab starts the delayed spawn, and a null prefab reports
    /// the error only on the first attempt for this param.
    /// </summary>
    private static void OnTrainLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            CoroutineRunner.RunCoroutine(CoasterLoader.DelayTrainLoading(callbackParameter, prefab));
        }
        else
        {
            CoasterEditor.LoadCoasterTrainParam cParam = (CoasterEditor.LoadCoasterTrainParam)callbackParameter;

            if(cParam.isFirstAttempt)
            {
                // Shows the dialog when park entities are already loaded; otherwise it only
                // records the error flag.
                if (ParkManager.currentParkManager.LoadedParkEntities)
                {
                    ParkManager.currentParkManager.ShowErrorLoadingResourceDialog();
                }
                else
                {
                    ParkManager.currentParkManager.errorLoadingParkEntity = true;
                }

                // Later failures with the same param stay silent.
                cParam.isFirstAttempt = false;
            }
        }
    }

    /// <summary>
    /// Waits for the end of the frame, spawns the first train and hands it to the extra callback.
    /// It then adds the remaining trains, applies the requested pause state and finally applies
    /// colours once every train exists.
    /// </summary>
    private static IEnumerator DelayTrainLoading(object callbackParameter, GameObject prefab)
    {
        yield return endOfFrameWait;

        CoasterEditor.LoadCoasterTrainParam param = (CoasterEditor.LoadCoasterTrainParam)callbackParameter;
        GameObject result = null;
        result = SpawnTrain(param, prefab);

        if (param.OnTrainLoadedAdditionalCallback != null)
            param.OnTrainLoadedAdditionalCallback(callbackParameter, result);

        if (param.coasterBrick.TotalNumberOftrains > 1)
            MultipleTrainSpawn(param, prefab);

        // SpawnTrain pauses every train, so this call sets the requested state for all of them.
        param.coasterBrick.SetTrainPaused(param.shouldPauseTrain, false);

        if (param.applyColorCallback != null)
        {
            if (param.coaster != null)
                param.applyColorCallback(param.coaster);
        }
    }

    /// <summary>
    /// Parents the train to the spline's parent and binds it to the spline. Only when a brick
    /// exists does it set the train parameters, register the train and pause it. Returns null for a
    /// null prefab.
    /// </summary>
    private static GameObject SpawnTrain(CoasterEditor.LoadCoasterTrainParam param, GameObject prefab)
    {
        if (prefab != null)
        {
            GameObject obj = GameObject.Instantiate(prefab);
            obj.transform.SetParent(param.splineComp.transform.parent);

            Train t = obj.GetComponent<Train>();
            t.SetComputer(param.splineComp);

            if (param.coasterBrick != null)
            {
                //If they're friendly trains there's no brick information to be set.
                t.SetTrainParameters(param.coasterBrick.baseCoasterData.coasterType);

                param.coasterBrick.AddCoasterTrain(t);
                t.SetPaused(true, false);
            }

            return obj;
        }

        return null;
    }

    private static void MultipleTrainSpawn(CoasterEditor.LoadCoasterTrainParam param, GameObject prefab)
    {
        int trainTotal = param.coasterBrick.TotalNumberOftrains;
        // Starts at 1 because the first train already exists. A total of 3 runs the loop for 1 and
        // 2, adding two trains.
        for (int i = 1; i < trainTotal; i++)
        {
            SpawnTrain(param, prefab);
        }
    }

    /// <summary>
    /// Creates two new objects, each with its own combiner: one merges the track meshes and the
    /// other the support meshes.
    /// </summary>
    public static void MeshCombineTracks(GameObject visualComponentsObject, SplineComputer splineComp, bool worldPositionStays, CoasterBrick brick)
    {
        var combinedTracksObject = new GameObject();
        var combinedSupportsObject = new GameObject();

        var trackMeshCombiner = combinedTracksObject.AddComponent<TrackMeshCombiner>();
        trackMeshCombiner.MeshCombineTracks(visualComponentsObject, splineComp, worldPositionStays, brick);

        var supportsMeshCombiner = combinedSupportsObject.AddComponent<TrackMeshCombiner>();
        supportsMeshCombiner.MeshCombineSupports(visualComponentsObject, splineComp, worldPositionStays, brick);
    }

    /// <summary>
    /// Second stage of a coaster load. loadingSimplified skips the rebuild, supports, modifiers,
    /// combining, trains and colours, and only reparents the track, records the inserts, sets
    /// shadows when the track is valid and removes the view.
    /// </summary>
    public static IEnumerator FinalizeCoasterLoading(CoasterLoadingParameters param, CoasterEditor editor)
    {
        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            //NOTE: If this function is called before the ready signal is triggered by the Extruder's RebuildImmediate command, then there's a huge possibility that your track will have the no wooden support bug, where the UVs modifier on the visual track simply doesn't move the track along correctly.
            editor.extruder.RebuildImmediate(param.splineComp != null);
        }

        // The track is moved under the entity's visual parent before supports attach to that same
        // parent.
        param.track.transform.SetParent(param.coasterEntity.visualComponentsParent.transform);

        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            GameObject supportsObj = new GameObject();
            supportsObj.transform.position = Vector3.zero;

            editor.supportsManager = supportsObj.AddComponent<CoasterSupportsManager>().AttachToParent(param.coasterEntity.visualComponentsParent);

            editor.supportsManager.SetCoasterType(((BaseCoasterData)param.coasterEntity.parkEntityData).coasterType);
            
            // The supports manager must report ready before it receives the spline.
            while (!editor.supportsManager.isReady)
                yield return null;

            editor.supportsManager.SetComputerOnWoodenCoasterBuilder(param.splineComp);
        }

        var coasterBrick = param.coasterEntity.construction.GetBrick<CoasterBrick>();
        // Inserts are cleared and rebuilt from the track's pieces; a piece with no database entry
        // is skipped.
        coasterBrick.RemoveAllSpecialInserts();
        
        List<SpecialtyPiece> specialPieces = param.piecesContainer.Pieces;
        for (int i = 0; i < specialPieces.Count; i++)
        {
            var specialInsertData = CardDatabase.GetSpecialtyPieceData(specialPieces[i].GetSpecialtyPieceData().identificationName);
            if (specialInsertData != null)
                coasterBrick.AddSpecialInsert(specialInsertData);
        }

        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            // Modifiers load only after the entity's visuals exist.
            while (!param.coasterEntity.VisualsLoaded)
                yield return null;

            // Park and box loads take the callback that applies the loaded colours. Other load types
            // use the plain colour callback instead.
            if(param.loadingType == CoasterLoadingType.loadingFromPark || param.loadingType == CoasterLoadingType.loadingFromBox)
                coasterBrick.LoadStationModifier(param.savedData.coasterStationModifierDataIDName, OnCoasterLoadingStationPrefabLoaded, OnErrorLoadingStationPrefab);
            else
                coasterBrick.LoadStationModifier(param.savedData.coasterStationModifierDataIDName, OnStationPrefabLoaded, OnErrorLoadingStationPrefab);
            coasterBrick.LoadTrainModifier(param.savedData.coasterTrainModifierDataIDName);

            coasterTrain = coasterBrick.GetTrainIDToUse();

            // Bonus stats are refreshed after both modifiers have been requested.
            coasterBrick.UpdateBonusStats();
        }
        
        // Shadows are switched on only for valid tracks.
        if(param.isValidCoaster)
        {
            var meshRenderer = editor.extruder.GetComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            meshRenderer.receiveShadows = true;
            editor.supportsManager.ShadowsEnabled(true);
        }

        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            // Waits one frame before generating supports.
            yield return null;

            // Wooden coasters use the direct generator, and other types run placement as a
            // coroutine; both paths then wait on isLoadingSupports.
            if (editor.supportsManager.CoasterType == CoasterTypeEnum.Wooden)
                editor.supportsManager.FastGenerateWoodenSupports(null, null);
            else
                CoroutineRunner.RunCoroutine(CoasterEditor.PlaceSupports(param.splineComp, editor.supportsManager, param.piecesContainer, param.coasterEntity, null));

            while (editor.isLoadingSupports)
                yield return null;
        }

        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            // Meshes are combined only after supports exist, so the supports are merged too.
            CoasterLoader.MeshCombineTracks(param.coasterEntity.visualComponentsParent, param.splineComp, true, coasterBrick);

            coasterBrick.EnableTrackVisuals(param.isValidCoaster);

            // An invalid track stays visible with the ghost material.
            if (!param.isValidCoaster)
                coasterBrick.ChangeTrackVisualMaterial(editor.ghostMat);
        }

        if (param.loadingType != CoasterLoadingType.loadingSimplified)
        {
            editor.RemoveTemporaryEditorObjects(param.coasterEntity.visualComponentsParent);

            // Only closed tracks get trains; an open track has its layout stats reset instead.
            if (param.splineComp.isClosed)
            {
                if (param.loadingType == CoasterLoadingType.loadingFromBlueprint)
                {
                    CoasterLoader.AddTrainToCoaster(param.coasterEntity,
                                        param.splineComp,
                                        !param.coasterEntity.ConnectedToEntrance || !param.isValidCoaster || !param.isExitingBlueprintView,
                                        CoasterLoader.CreateTrainOnTrackLoaded,
                                        CoasterLoader.OnTrainPrefabLoaded);
                }
                else if (param.loadingType == CoasterLoadingType.loadingFromPark || param.loadingType == CoasterLoadingType.loadingFromBox)
                {
                    CoasterLoader.AddTrainToCoaster(param.coasterEntity,
                                        param.splineComp,
                                        !param.coasterEntity.ConnectedToEntrance || !param.isValidCoaster,
                                        CoasterLoader.CreateTrainOnTrackLoaded,
                                        CoasterEditor.OnCoasterLoadingTrainPrefabLoaded);
                }
                else
                {
                    CoasterLoader.AddTrainToCoaster(param.coasterEntity,
                                        param.splineComp,
                                        !param.coasterEntity.ConnectedToEntrance || !param.isValidCoaster,
                                        CoasterLoader.CreateTrainOnTrackLoaded,
                                        CoasterLoader.OnTrainPrefabLoaded);
                }
            }
            else
            {
                coasterBrick.ResetLayoutDependantStats();
            }

            // The open state follows validity.
            param.coasterEntity.IsOpen = param.isValidCoaster;

            if(param.loadingType == CoasterLoadingType.loadingFromPark)
                param.coasterEntity.SetVisualizingMode(false);
            else
                param.coasterEntity.RefreshMarker();

            // Park loads apply the saved colours, and other loads apply the current colour data.
            if (param.loadingType == CoasterLoadingType.loadingFromPark)
            {
                param.coasterEntity.InitializeTrackDefaultColors();
                param.coasterEntity.ApplyLoadedColorData();
            }
            else
            {
                param.coasterEntity.InitializeTrackDefaultColors();
                param.coasterEntity.ApplyCurrentColorData();
            }

            editor.UnLoadResources();
        }

        // Runs for every load type as the final step.
        ViewManager.Instance.RemoveView(ViewEnum.CoasterTrackLoad, null, false);
    }


    public static void OnErrorLoadingStationPrefab()
    {
        //Should not prevent loading the track but there'll be something wrong with a coaster if this pops.
        DebugTools.LogError("CoasterEditor - Error loading coaster station! Won't prevent loading but there may be something wrong with a coaster.");
        // A failed station still clears the flag, so batch loading continues.
        isLoadingCoaster = false;
    }

    /// <summary>
    /// Clears the flag at once, while the colours are applied at the end of the frame.
    /// </summary>
    public static void OnStationPrefabLoaded(ParkEntity coaster)
    {
        isLoadingCoaster = false;
        CoroutineRunner.RunCoroutine(DelayOnStationPrefabLoaded(coaster));
    }

    private static IEnumerator DelayOnStationPrefabLoaded(ParkEntity coaster)
    {
        yield return endOfFrameWait;
        {
            coaster.InitializeStationDefaultColors();
            coaster.ApplyCurrentColorData();
        }

    }

}

/// <summary>
/// Carries one coaster's state from track creation through extrusion to FinalizeCoasterLoading.
/// </summary>
public class CoasterLoadingParameters
{
    public ParkEntity coasterEntity;
    public CoasterSaveData savedData;
    public CoasterLoadingType loadingType;

    public GameObject track;
    public SpecialtyPiecesContainer piecesContainer;
    public SplineComputer splineComp;

    /// <summary>
    /// Set in CreateTrackOnTrackLoaded. It controls shadows, visuals, ghost material, train pausing
    /// and the open state.
    /// </summary>
    public bool isValidCoaster;

    /// <summary>
    /// Set only when saved spline points and nodes exist; it holds the origin node's world
    /// position.
    /// </summary>
    public Vector3 initialNodePosition;

    public bool softTrackReset;

    public bool isExitingBlueprintView;

    public CoasterLoadingParameters()
    {
    }
}
