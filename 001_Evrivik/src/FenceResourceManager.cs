/*
 * Loads the fence prefabs for the current game mode from Resources when the singleton is first
 * built, and tracks which ones loaded. It then recolours their shared materials as game-state
 * events arrive. The constructor picks the waterpark list or the regular list once, loads each
 * entry synchronously and hands it to OnFenceLoaded. That call fills the resource list, the
 * material list and the per-index loaded flags. AreAllFencesLoaded and GetFenceResource read that
 * state, and HandleEvent, AreAllFencesLoaded and Dispose change it after construction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.UI;

public class FenceResourceManager : IEventObserver
{
    /// <summary>
    /// None is -1, so the remaining shapes take the values 0 to 3 in declaration order.
    /// </summary>
    public enum FenceShape
    {
        None = -1,
        Straight,
        Corner,
        TShape,
        Cross
    }

    /// <summary>
    /// The position of each id is the index stored in fenceLoaded.
    /// </summary>
    public static string[] fenceIds = new string[]
    {
        "FenceResourceBamboo",
        "FenceResourceCandyCane",
        "FenceResourceCedar",
        "FenceResourceEaster",
        "FenceResourceEnergyGate",
        "FenceResourceGoldenFence",
        "FenceResourceIron",
        "FenceResourceRainbowFence",
        "FenceResourceRockyDyke",
        "FenceResourceValentines",
        "FenceResourceWooden",
        "FenceResourceSummer",
        "FenceResourceFlag",
        "FenceResourceBarbie",
        "FenceResourceHalloween"
    };

    public static string[] wpFenceIds = new string[]
    {
        "FenceResourceTiki"
    };

    private static readonly Type[] eventsToListen = { typeof(GameStateEvent) };

    private List<FenceResource> fenceResources;
    private List<Material> fencesSharedMaterials;
    /// <summary>
    /// One flag per id in the active list, indexed the same way, so a failed load leaves its flag
    /// false for good.
    /// </summary>
    private List<bool> fenceLoaded = new List<bool>();
    private int fenceCount;
    private bool allFencesLoaded;

    private static FenceResourceManager instance;

    private static string FENCES_RESOURCES_FOLDER_PATH = "Fences/FenceResources";
    private static string FENCES_RESOURCES_WP_FOLDER_PATH = "Fences/WPFenceResources";

    /// <summary>
    /// About 0.588 on each channel, a neutral grey.
    /// </summary>
    private static readonly Color HEATMAPS_GREY_TINT = new Color(150 / 255f, 150 / 255f, 150 / 255f);

    /// <summary>
    /// About 0.380, 0.659 and 1.0 for red, green and blue.
    /// </summary>
    private static readonly Color COASTER_EDITOR_BLUE_TINT = new Color(97 / 255f, 168 / 255f, 1f);

    public FenceResourceManager()
    {
        Initialize ();
    }

    private void Initialize ()
    {
        // The mode is read only here, so switching modes needs a fresh instance built through
        // Dispose and then Instance.
        bool isWatepark = Evrivik.RCTM.GameSystem.SystemManager.IsPlayingWaterPark ();

        fenceLoaded = new List<bool> ();

        // Every loop below and in AreAllFencesLoaded is bounded by this count, so the flag list
        // must be filled to this length first.
        fenceCount = isWatepark ? wpFenceIds.Length : fenceIds.Length;

        for (int i = 0; i < fenceCount; i++) {
            fenceLoaded.Add (false);
        }

        allFencesLoaded = false;

        fenceResources = new List<FenceResource> ();
        fencesSharedMaterials = new List<Material> ();

        FenceResource fenceResource = null;

        for (int i = 0; i < fenceCount; i++) {
            if (isWatepark) {
                fenceResource = Resources.Load<FenceResource> ( FENCES_RESOURCES_WP_FOLDER_PATH + "/" +
                                    wpFenceIds [i] ) ;
            } else {
                fenceResource = Resources.Load<FenceResource> ( FENCES_RESOURCES_FOLDER_PATH + "/" +
                                                                fenceIds [i] ) ;
            }

            if ( fenceResource == null ) {
                Evrivik.RCTM.Debugging.DebugTools.LogError ( "FenceResourceManager - Error loading fence " +
                                                             fenceIds [ i ] ) ;
                continue ;
            }

            // Resources.Load returns synchronously, so the callback runs right away with the index
            // boxed as its parameter.
            OnFenceLoaded ( i, fenceResource.gameObject ) ;
        }

        // Registration comes last, so tint events only reach a manager whose lists are already
        // built.
        EventSystem.Register ( this, eventsToListen ) ;
    }

    private void OnFenceLoaded ( object callbackParameter, GameObject prefab )
    {
        int fenceIndex = ( int ) callbackParameter ;

        if ( prefab != null ) 
        {
            FenceResource fenceResource = prefab.GetComponent < FenceResource > () ;

            // add fence resource to its list.
            if ( fenceResource != null ) 
            {
                // Only successful loads are appended, so list positions can drift from id
                // positions when a load fails; look fences up by FenceID instead.
                this.fenceResources.Add ( fenceResource ) ;

                // One material per resource, taken from its straight piece, so later tints reach
                // every renderer sharing that material.
                this.fencesSharedMaterials.Add ( fenceResource.GetStraightFenceResource().GetComponent<Renderer>().sharedMaterial );
            }

            this.fenceLoaded[ fenceIndex ] = true ;
        }
        else 
        {
            Evrivik.RCTM.Debugging.DebugTools.LogError ( "FenceResourceManager - Error loading fence " +
                                                         fenceIds [ fenceIndex ] ) ;
        }
    }

    public bool AreAllFencesLoaded ()
    {
        // Once true the result is cached and the scan is skipped; the scan stops at the first
        // false flag.
        if ( !allFencesLoaded )
        {
            allFencesLoaded = true;
            for ( int i = 0; i < fenceCount && allFencesLoaded; i++ )
            {
                allFencesLoaded &= fenceLoaded [ i ];
            }
        }

        if ( allFencesLoaded )
        {
            // The tint is reset every time this returns true, not only on the first success.
            RemoveTint () ;
        }

        return allFencesLoaded;
    }

    public FenceResource GetFenceResource ( int fenceID )
    {
        // This local counts the resources that actually loaded, which can be fewer than the field
        // of the same name.
        int fenceCount = fenceResources.Count ;
        for ( int i = 0; i < fenceCount; i++ )
        {
            if ( fenceResources [ i ].FenceID == fenceID )
                return fenceResources [ i ] ;
        }

        return null;
    }

#region IEventObserver implementation

    public void HandleEvent(IComparable gameEvent, object data)
    {
        // Events of any other kind, and other GameStateEvent values, are ignored.
        if (gameEvent is GameStateEvent) {
            switch ( (GameStateEvent)gameEvent ) 
            {
                case GameStateEvent.HeatmapsState:
                    TintGrey () ;
                break ;

                case GameStateEvent.CoasterBuildingState:
                    TintBlue() ;
                break ;

                case GameStateEvent.QuitCoasterBuildingState:
                case GameStateEvent.QuitHeatmapsState:
                    RemoveTint() ;
                break ;
            }
        }
    }

#endregion

    private void TintAllFences(Color tintColor, float tintLevel)
    {
        // Shared materials are changed in place, so every fence using them changes at once.
        for ( int i = 0 ; i < fencesSharedMaterials.Count ; ++i )
        {
            fencesSharedMaterials [i].SetColor ( Park.ColorPropertyID, tintColor ) ;
            fencesSharedMaterials [i].SetFloat ( Park.TogglePropertyID, tintLevel );
        }
    }

    private void TintBlue ()
    {
        TintAllFences ( COASTER_EDITOR_BLUE_TINT, 0f ) ;
    }
    
    private void TintGrey ()
    {
        TintAllFences ( HEATMAPS_GREY_TINT, 0f ) ;
    }

    private void RemoveTint ()
    {
        // White with 1 is the pair written for the untinted state, while both tints write 0.
        TintAllFences ( Color.white, 1f ) ;
    }

    /// <summary>
    /// After this, the next access to Instance builds a new manager that reloads everything and
    /// registers again.
    /// </summary>
    public static void Dispose ()
    {
        EventSystem.Unregister ( FenceResourceManager.Instance, eventsToListen ) ;

        instance.fenceResources = null ;

        instance.fencesSharedMaterials = null ;

        instance = null ;
    }

    public static FenceResourceManager Instance
    {
        get
        {
            if ( instance == null )
                instance = new FenceResourceManager () ;

            // Created lazily on first access; InitializeInstance does the same without returning
            // it.
            return instance ;
        }
    }

    public static void InitializeInstance()
    {
        if ( instance == null )
            instance = new FenceResourceManager();
    }
}
