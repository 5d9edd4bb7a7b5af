/*
 * Keeps a single station model as a child of this object and swaps it between a basic model chosen
 * by coaster type and a variant model chosen by name. InitializeValues records the coaster type
 * once and adopts any existing mesh child as the current model. Both change methods first destroy
 * the current model, load a prefab synchronously with Resources.Load and pass it to
 * OnStationPrefabLoaded. That method instantiates the model, updates the coaster's night lights
 * and invokes the success callback. A shared flag makes it ignore basic loads while a variant load
 * is pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.GameSystem;

public class CoasterStationVisuals : MonoBehaviour
{
    /// <summary>
    /// Carries one request's settings into OnStationPrefabLoaded, which takes them as a plain
    /// object.
    /// </summary>
    private struct StationVisualsLoadingValues
    {
        public bool isModifierLoad;
        public ParkEntity coaster;
        public Action<ParkEntity> successCallback;
        public Action errorCallback;
        public bool isFirstAttempt;
    }

    /// <summary>
    /// None means uninitialized; HasBeenInitialized and ChangeStationVisuals depend on that.
    /// </summary>
    private CoasterTypeEnum coasterType;

    private GameObject stationModel = null;
    /// <summary>
    /// Set while a variant load is pending; OnStationPrefabLoaded rejects non-variant loads while
    /// it is true.
    /// </summary>
    private bool hasModifierLoadBeenRequested = false;

    protected void Awake()
    {
        coasterType = CoasterTypeEnum.None;
        stationModel = null;
    }

    public bool HasBeenInitialized()
    {
        return coasterType != CoasterTypeEnum.None;
    }

    /// <summary>
    /// Only the first call takes effect; later calls are ignored even if they pass a different
    /// type.
    /// </summary>
    public void InitializeValues(CoasterTypeEnum coasterType)
    {
        if (HasBeenInitialized())
        {
            return;
        }
        this.coasterType = coasterType;

        FindAndAssignCurrentModel();
    }

    public void ChangeToBasicStationVisuals(Action<ParkEntity> successCallback = null, ParkEntity coaster = null, Action errorCallback = null)
    {
        if (CardDatabase.CoasterStationDatabase == null)
        {
            return;
        }

        DestroyCurrentModel();

        var coasterStationDatabaseCount = CardDatabase.CoasterStationDatabase.Count;
        // The loop does not stop at the first match, so every entry with this coaster type is
        // loaded and instantiated in turn, and stationModel ends up holding the last one.
        for (int i = 0; i < coasterStationDatabaseCount; i++)
        {
            if (CardDatabase.CoasterStationDatabase[i].coasterType == coasterType)
            {
                CoasterStationData currentStationData = CardDatabase.CoasterStationDatabase[i];

                // The path is the folder for the current park mode, then the station subfolder,
                // then the entry's identification name.
                string resourcesModelFolder = SystemManager.IsPlayingWaterPark() ? CoasterEditor.CoasterWaterResourcesFolder : CoasterEditor.CoasterResourcesFolder;
                GameObject stationModelPrefab = Resources.Load<GameObject>(resourcesModelFolder + CoasterEditor.CoasterStationResourcesFolder + currentStationData.identificationName);

                var loadingValues = new StationVisualsLoadingValues
                {
                    isModifierLoad = false,
                    coaster = coaster,
                    successCallback = successCallback,
                    errorCallback = errorCallback
                };

                if (stationModelPrefab == null)
                {
                    // The error callback is called on this path, and coaster is dereferenced
                    // for the log, so a null coaster throws here.
                    if (errorCallback != null)
                    {
                        errorCallback();
                    }
                    DebugTools.LogError("CoasterStationVisuals - Error loading basic station for coaster " + coaster.parkEntityData.identificationName);
                }
                else
                {
                    OnStationPrefabLoaded(loadingValues, stationModelPrefab);
                }
            }
        }
    }

    /// <summary>
    /// The parameter is cast back to StationVisualsLoadingValues, so any other argument type throws
    /// an InvalidCastException.
    /// </summary>
    private void OnStationPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        var loadingValues = ((StationVisualsLoadingValues)callbackParameter);
        var isModifierLoad = loadingValues.isModifierLoad;

        // A basic load arriving while a variant request is flagged is dropped without any
        // callback.
        if (hasModifierLoadBeenRequested && !isModifierLoad)
        {
            return;
        }

        if (prefab != null)
        {
            stationModel = UnityEngine.Object.Instantiate(prefab);

            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // station instead of its world placement.
            stationModel.transform.SetParent(gameObject.transform, false);

            if (loadingValues.coaster != null)
            {
                loadingValues.coaster.SetNightLightsState();
            }
            // The success callback runs only when a coaster was supplied; with a null coaster it
            // is skipped.
            if (loadingValues.successCallback != null && loadingValues.coaster != null)
            {
                loadingValues.successCallback(loadingValues.coaster);
            }

            // The flag is cleared once a variant model is in place; ChangeStationVisuals clears it
            // itself when the variant prefab is missing.
            if (isModifierLoad)
            {
                hasModifierLoadBeenRequested = false;
            }
        }
        else
        {
            if (loadingValues.errorCallback != null)
            {
                loadingValues.errorCallback();
            }
            DebugTools.LogError("CoasterStationVisuals - Error loading station for coaster " + loadingValues.coaster.parkEntityData.identificationName);
        }
    }

    /// <summary>
    /// Does nothing before InitializeValues, and always loads from the non-water resources folder
    /// whatever the park mode.
    /// </summary>
    public void ChangeStationVisuals(string stationIdentificationName, Action<ParkEntity> successCallback = null, ParkEntity coaster = null, Action errorCallback = null)
    {
        if (!HasBeenInitialized())
        {
            return;
        }

        DestroyCurrentModel();

        // Raised before loading so that basic loads are rejected until this variant is placed;
        // this call's own load passes because isModifierLoad is true.
        hasModifierLoadBeenRequested = true;
        GameObject stationModelPrefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + CoasterEditor.CoasterStationResourcesFolder + stationIdentificationName);

        var loadingValues = new StationVisualsLoadingValues
        {
            isModifierLoad = true,
            coaster = coaster,
            successCallback = successCallback,
            errorCallback = errorCallback,
            isFirstAttempt = true
        };

        if (stationModelPrefab == null)
        {
            hasModifierLoadBeenRequested = false;
            if (errorCallback != null)
            {
                errorCallback();
            }
            DebugTools.LogError("CoasterStationVisuals - Error loading station for coaster " + coaster.parkEntityData.identificationName);
        }
        else
        {
            OnStationPrefabLoaded(loadingValues, stationModelPrefab);
        }
    }

    private void FindAndAssignCurrentModel()
    {
        var children = new List<Transform>();
        // The results include this object's own transform and inactive descendants, in hierarchy
        // order, so the first transform with a MeshRenderer wins.
        gameObject.transform.GetComponentsInChildren(true, children);
        if (children.Count > 0)
        {
            for (var i = 0; i < children.Count; i++)
            {
                if (children[i].GetComponent<MeshRenderer>() != null)
                {
                    stationModel = children[i].gameObject;
                    break;
                }
            }
        }
    }

    private void DestroyCurrentModel()
    {
        if (stationModel != null)
        {
            // Unity's Destroy takes effect at the end of the frame, while the reference is cleared
            // immediately so a new model can be assigned.
            Destroy(stationModel);
            stationModel = null;
        }
    }
}
