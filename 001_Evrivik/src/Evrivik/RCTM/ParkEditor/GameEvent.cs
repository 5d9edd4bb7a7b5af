/*
 * Declares the event ids and payload structs for the park editor, the coaster builder and the
 * terraform editor. The payloads are structs with public fields, so they are copied when passed by
 * value. A default payload holds null references and false flags. Nothing in these types ties a
 * payload to a particular event id.
 */
using UnityEngine;

namespace Evrivik.RCTM.ParkEditor
{
    /// <summary>
    /// Created with new ParkChangedEventParameter(), parkEntiyChanged is null and both save flags
    /// are false, so a sender must set each field it needs.
    /// </summary>
    public struct ParkChangedEventParameter
    {
        public ParkEntity parkEntiyChanged;
        public bool shouldCauseServerSave;
        public bool shouldSaveWorld;
    }

    public struct ParkEntityConstructionEventParamter
    {
        public bool isPreviewingCoasterBlueprint;
        public ParkEntity parkEntityUnderConstruction;
    }

    public struct CoasterBlueprintAssignationEventParameter
    {
        public ParkEntity entity;
        public BlueprintCoasterData bpData;
    }

    public struct BuildingNewParkEntityCommandStruct
    {
        public BaseCardData parkEntityData;
        public bool shouldReopenMiniGamePopup;
    }

    /// <summary>
    /// Vector2 is a Unity value type, so pos is copied along with the struct.
    /// </summary>
    public struct DragBuildingNewParkEntityCommandStruct
    {
        public BaseCardData parkEntityData;
        public Vector2 pos;

    }

    /// <summary>
    /// Values run from ConfirmButtonPressed = 0 to CoasterTrackDeletedInEditor = 30. Adding a
    /// member anywhere but the end renumbers every later one.
    /// </summary>
    public enum ParkEditorEvent
    {
        ConfirmButtonPressed = 0,
        CancelButtonPressed,
        RotateButtonPressed,
        ParkChanged,
        MovingParkEntityStart,
        PaintingPathStart,
        MovingParkEntityEnded,
        PaintingPathEnded,
        PaintingFenceStarted,
        PaintingFenceEnded,
        BuildingNewParkEntity,
        DragBuildingNewParkEntity,
        BeginConstructionOnParkEntity,
        DeleteButtonPressed,
        SellButtonPressed,
        ExpansionSlotPurchased,
        CoasterBuilderEnter,
        BuildingCoasterStart,
        BuildingCoasterEnded,
        CoasterTrackDeleted,
        CardUpgraded,
        ParkEntitySelected,
        SwapEntity,
        ParkEditorModeTapAndDragRemoveStarted,
        ParkEditorModeTapAndDragRemoveEnded,
        SimulationCalculationFinished,
        PresimFinished,
        ApplyCoasterCustomBlueprint,
        BuildMoreButtonPressed,
        BuyMoreButtonPressed,
        CoasterTrackDeletedInEditor
    }

    /// <summary>
    /// Members are numbered from CameraToggleOn = 0 to FlattenTrack = 23.
    /// </summary>
    public enum CoasterBuildingEvent
    {
        CameraToggleOn = 0,
        CoasterBuildingToggleOn,
        ExitCoasterBuilder,
        ExitCoasterBuilderFromRunTestMode,
        SwitchCoasterBuilderModeEditToRunTestMode,
        SwitchCoasterBuilderModeRunTestToEditMode,
        OpenSpecialInsertSelectionView,
        OpenTrainModifierSelectionSelectionView,
        OpenStationModifierSelectionView,
        AddSpecialInsert,
        ChangeTrainModifier,
        ChangeStationModifier,
        DeselectSuperNode,
        SelectLastSuperNode,
        RemoveSpecialInsert,
        RemoveNode,
        UnselectNode,
        ToggleInfluenceType,
        ToggleBlockMeshes,
        MirrorSpecialPiece,
        ToggleTrackMeshes,
        UndoLastAction,
        DeleteTrack,
        FlattenTrack
    };

    /// <summary>
    /// Here CameraToggleOn is 2 and PaintingPathStart is 6. In CoasterBuildingEvent CameraToggleOn
    /// is 0, and in ParkEditorEvent PaintingPathStart is 5, so integers cannot be passed between
    /// these enums.
    /// </summary>
    public enum TerraformEditorEvent
    {
        PaintPathToggleOn = 0,
        PaintGrassToggleOn,
        CameraToggleOn,
        FenceToggleOn,
        CancelButtonPressed,
        WorldChanged,
        PaintingPathStart,
        PaintingPathEnded,
        UpdatedPathFindingBlocks
    }

}
