/*
 * Tears down and rebuilds a coaster's track and supports. UpdateSupports can first save the
 * previewed layout. It then shows a blocking view, clears the old support mesh and builds new
 * supports. Wooden coasters build them directly; other types build them in a coroutine. Both paths
 * receive CombineSupports as their completion callback, which merges the meshes, destroys the
 * temporary manager and removes the view. Resetting and blueprint replacement both clear the old
 * track through DeleteCoasterTracks before CoasterLoader recreates it.
 */
using System;
using Dreamteck.Splines;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using System.Collections;

public static class CoasterTrackManipulator
{
    /// <summary>
    /// Bundles the arguments CoasterLoader needs so they can pass through DeleteCoasterTracks to
    /// CreateTrackCallback as one value.
    /// </summary>
    public struct BlueprintParameters
    {
        public ParkEntity coaster;
        public CoasterSaveData data;
        public bool reloadingTrackOnTheFly;
        public CoasterEditor editor;
    }

    public static IEnumerator UpdateSupports(ParkEntity entity, bool isPreviewingCoasterBlueprint)
    {
        // Save the preview as track data
        if (isPreviewingCoasterBlueprint)
        {
            isPreviewingCoasterBlueprint = false;
            // Saving here stores the previewed layout as the coaster's track data before supports
            // are built for it.
            CoasterSaveData data = new CoasterSaveData(entity, true);
            data.FillSaveDataObject(entity);
            data.ForceSave();
        }

        // Add a visual block
        ViewManager.Instance.AddView(ViewEnum.BrickPlacementProcess);
        // One frame passes after the blocking view is added and before the old supports are
        // cleared.
        yield return null;

        // Delete the supports
        DeleteSupportsVisuals(entity);

        // Generate the supports
        if (entity.SplineComp != null)
        {
            // The manager sits on a new child of the spline, so CombineSupports can find it with
            // GetComponentInChildren.
            GameObject supportManagerObject = new GameObject();
            supportManagerObject.transform.SetParent(entity.SplineComp.transform, false);
            CoasterSupportsManager supportManager = supportManagerObject.AddComponent<CoasterSupportsManager>();
            supportManager.SetCoasterType(entity.parkEntityData.GetCoasterType());
            if (supportManager.CoasterType == CoasterTypeEnum.Wooden)
            {
                supportManager.SetComputerOnWoodenCoasterBuilder(entity.SplineComp);
                supportManager.FastGenerateWoodenSupports(CombineSupports, entity);
            }
            else
            {
                // Non-wooden supports are placed by a coroutine that gets CombineSupports as its
                // completion callback.
                CoroutineRunner.RunCoroutine(CoasterEditor.PlaceSupports(entity.SplineComp, supportManager, entity.visualComponentsParent.GetComponentInChildren<SpecialtyPiecesContainer>(), entity, CombineSupports));
            }
        }
        else
        {
            // Without a spline nothing is generated and CombineSupports never runs, so the
            // blocking view is removed here.
            ViewManager.Instance.RemoveView(ViewEnum.BrickPlacementProcess);
        }
    }

    /// <summary>
    /// Completion step for support generation: merges the supports into the brick's support mesh,
    /// destroys the temporary manager and lifts the blocking view.
    /// </summary>
    static private void CombineSupports(ParkEntity entity)
    {
        CoasterBrick brick = entity.construction.GetBrick<CoasterBrick>();
        TrackMeshCombiner combiner = brick.supportMesh.GetComponent<TrackMeshCombiner>();
        combiner.MeshCombineSupports(entity.visualComponentsParent, entity.SplineComp, false, brick);

        // Destroy the construction manager of these supports
        CoasterSupportsManager manager = entity.SplineComp.GetComponentInChildren<CoasterSupportsManager>();
        UnityEngine.Object.Destroy(manager.gameObject);

        // The construction is over
        ViewManager.Instance.RemoveView(ViewEnum.BrickPlacementProcess);
    }

    static private void DeleteSupportsVisuals(ParkEntity coasterEntity)
    {
        CoasterBrick brick = coasterEntity.construction.GetBrick<CoasterBrick>();
        MeshFilter mesh = brick.supportMesh.GetComponent<MeshFilter>();
        if (mesh != null)
        {
            // Only the mesh is cleared; the MeshFilter stays on the support object.
            mesh.mesh = null;
        }
    }

    public static void ResetCoasterTrackToPreviousVersion(ParkEntity entity, bool reloadingTrackOnTheFly, CoasterEditor editor)
    {
        CoroutineRunner.RunCoroutine(ResetTrack(entity, reloadingTrackOnTheFly, editor));
    }

    /// <summary>
    /// Tears down the track without saving, waits a frame, loads the saved data, waits again, then
    /// recreates the track. Destroy takes effect at the end of a frame, so each wait lets the
    /// removals finish first.
    /// </summary>
    private static IEnumerator ResetTrack(ParkEntity entity, bool reloadingTrackOnTheFly, CoasterEditor editor)
    {
        DeleteCoasterTracks(entity, false, null, default);
        yield return null;

        CoasterSaveData data = new CoasterSaveData(entity, true);
        data.Load(false);
        yield return null;

        CoasterLoader.CreateTrackFromSavedParkEntityData(entity, data, loadingFromBox: false, editor: editor, reloadingTrackOnTheFly: reloadingTrackOnTheFly);
    }

    public static void ReplaceCoasterTrackWithCustomBlueprint(ParkEntity entity, BlueprintCoasterData bpData, CoasterEditor editor)
    {
        var param = new BlueprintParameters
        {
            coaster = entity,
            data = bpData.CoasterSaveData,
            reloadingTrackOnTheFly = true,
            editor = editor
        };
        // With resetData false the stored layout is not overwritten; the blueprint's data only
        // comes in through the callback.
        DeleteCoasterTracks(entity, false, CreateTrackCallback, param);
    }

    /// <summary>
    /// Removes the trains, special inserts, spline, specialty pieces and mesh combiner. With
    /// resetData true it saves the emptied state, then hands param to the callback if one is given.
    /// </summary>
    public static void DeleteCoasterTracks(ParkEntity coasterEntity, bool resetData, Action<BlueprintParameters> callback, BlueprintParameters param)
    {
        CoasterBrick brick = coasterEntity.construction.GetBrick<CoasterBrick>();
        if (brick != null)
        {
            brick.DeleteCoasterTrains();
            brick.RemoveAllSpecialInserts();
            brick.ResetLayoutDependantStats();
        }

        var splineComp = coasterEntity.SplineComp;
        if (splineComp != null)
        {
            // The field is cleared before Destroy, which is deferred to frame end, so code later
            // in the same frame sees no spline.
            coasterEntity.SplineComp = null;
            // Unparenting takes the object out of the hierarchy at once, so child searches in this
            // frame skip it; the same holds for the objects below.
            splineComp.transform.SetParent(null);
            UnityEngine.Object.Destroy(splineComp.gameObject);
        }

        var specialtyPieces = coasterEntity.gameObject.GetComponentInChildren<SpecialtyPiecesContainer>(true);
        if (specialtyPieces != null)
        {
            specialtyPieces.transform.SetParent(null);
            UnityEngine.Object.Destroy(specialtyPieces.gameObject);
        }

        var meshCombiner = coasterEntity.visualComponentsParent.GetComponentInChildren<TrackMeshCombiner>();
        if (meshCombiner != null)
        {
            meshCombiner.transform.SetParent(null);
            UnityEngine.Object.Destroy(meshCombiner.gameObject);
        }

        coasterEntity.IsOpen = false;
        coasterEntity.RefreshMarker();

        if (resetData)
        {
            CoasterSaveData data = new CoasterSaveData(coasterEntity, true);
            data.FillSaveDataObject(coasterEntity);
            data.Save();
        }

        // A null callback just ends the call, as in ResetTrack.
        callback?.Invoke(param);
    }

    private static void CreateTrackCallback(BlueprintParameters param)
    {
        CoasterLoader.CreateTrackFromSavedParkEntityData(param.coaster, param.data, loadingFromBox: false, editor: param.editor, reloadingTrackOnTheFly: param.reloadingTrackOnTheFly);
    }
}
