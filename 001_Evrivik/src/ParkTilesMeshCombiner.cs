/*
 * Merges the child tile meshes into one mesh on this object's MeshFilter, and switches back to the
 * separate child objects while entities are built or the park or terrain is edited.
 * InitializeParkTileList must run before InitializeParkTileCombiner, because combining reads the
 * filter array that the list step collects. After that, game state events drive the swap. Leaving
 * the park editor or returning to normal play combines the meshes. Entering building or the park
 * editor separates them. In terraform mode the split waits for a path-painting start plus one
 * second. The two mode flags hold the current form in place, and isCombined stops either step from
 * running twice.
 */
using System;
using System.Collections;
using System.Linq;
using Copper.Utils;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.ParkEditor;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ParkTilesMeshCombiner : MonoBehaviour, IEventObserver
{
	[SerializeField] private MeshRenderer groundRenderer;

	/// <summary>
	/// Only game state events are registered at init; terraform editor events are added and removed
	/// on demand in HandleEvent.
	/// </summary>
	private readonly Type[] eventsToListen = { typeof(GameStateEvent) };

	private bool initialized;
	private MeshFilter meshFilter;
	private MeshFilter[] meshFilters;
	private bool inTerraformMode;
	private bool inParkEditorMode;
	/// <summary>
	/// True while the merged mesh is shown and the child tile objects are inactive.
	/// </summary>
	private bool isCombined;
	private IEnumerator delaySeparateMeshesCoroutine;
	/// <summary>
	/// One cached wait object, reused by every delayed separation.
	/// </summary>
	private WaitForSeconds delayedSeparateMeshesWaitTime = new WaitForSeconds(1f);
	/// <summary>
	/// Reused between combines and reallocated only when the tile count changes.
	/// </summary>
	private CombineInstance[] combine;

	private ParkTiler parkTiler;

	private void Awake()
	{
		meshFilter = GetComponent<MeshFilter>();
	}

	private void OnDestroy()
	{
		if (parkTiler != null)
		{
			parkTiler.OnParkTileMaterialChanged -= OnParkTileMaterialChanged;
		}
	}

	public void Configure(ParkTiler parkTiler)
	{
		this.parkTiler = parkTiler;
		// The ground takes the tiler's current material now, and the subscription keeps it in step
		// afterwards; OnDestroy removes that subscription.
		groundRenderer.sharedMaterial = parkTiler.ParkTileMaterial;
		parkTiler.OnParkTileMaterialChanged += OnParkTileMaterialChanged;
	}

	private void OnParkTileMaterialChanged()
	{
		groundRenderer.sharedMaterial = parkTiler.ParkTileMaterial;
	}

	public void HandleEvent(IComparable gameEvent, object data)
	{
		// Events arriving before InitializeParkTileCombiner are ignored.
		if (!initialized)
			return;

		if (gameEvent is GameStateEvent gameStateEvent)
		{
			switch (gameStateEvent)
			{
				case GameStateEvent.QuitParkEditorModeState:
					// The flag is cleared before combining because CombineMeshes returns early
					// while it is set.
					inParkEditorMode = false;
					CombineMeshes();
					break;
				case GameStateEvent.NormalGameState:
					// A pending delayed split is cancelled first so it cannot separate the meshes
					// right after this combine.
					if (delaySeparateMeshesCoroutine != null)
					{
						CoroutineRunner.StopCoroutine(delaySeparateMeshesCoroutine);
						delaySeparateMeshesCoroutine = null;
					}
					inTerraformMode = false;
					CombineMeshes();
					break;
				case GameStateEvent.TerraformEditorState:
					// No split happens yet: the combiner only starts listening for terraform
					// events and separates once path painting begins.
					EventSystem.Register(this, typeof(TerraformEditorEvent));
					break;
				case GameStateEvent.EntityBuildingState:
					SeparateMeshes();
					break;
				case GameStateEvent.ParkEditorModeState:
					// SeparateMeshes runs before the flag is set because it does nothing while
					// inParkEditorMode is true; the flag then keeps the tiles separate until
					// QuitParkEditorModeState.
					SeparateMeshes();
					inParkEditorMode = true;
					break;
				case GameStateEvent.ParkEntered:
					// Clears both modes without combining or separating; the next state event
					// decides the mesh form.
					inParkEditorMode = false;
					inTerraformMode = false;
					break;
			}
		}
		else if (gameEvent is TerraformEditorEvent terraformEditorEvent)
		{
			if (terraformEditorEvent == TerraformEditorEvent.PaintingPathStart)
			{
				// Unregistering means only the first path-painting start in a terraform session
				// schedules a split, and stopping any earlier coroutine keeps at most one pending.
				EventSystem.Unregister(this, typeof(TerraformEditorEvent));
				if (delaySeparateMeshesCoroutine != null)
				{
					CoroutineRunner.StopCoroutine(delaySeparateMeshesCoroutine);
				}
				delaySeparateMeshesCoroutine = DelaySeparateMeshes();
				CoroutineRunner.RunCoroutine(delaySeparateMeshesCoroutine);
			}
		}
	}

	private IEnumerator DelaySeparateMeshes()
	{
		yield return delayedSeparateMeshesWaitTime;
		// The split happens before inTerraformMode is set, since SeparateMeshes is blocked by that
		// flag; the flag then blocks CombineMeshes until NormalGameState clears it.
		SeparateMeshes();
		inTerraformMode = true;
	}

	public void InitializeParkTileList()
	{
		// Includes inactive children, since combined tiles are deactivated. When the root's own
		// filter comes first it is dropped, so the merged mesh is not fed back into itself; e.g.
		// root plus 3 tiles gives 4 filters, trimmed to 3.
		meshFilters = GetComponentsInChildren<MeshFilter>(true);
		if (meshFilters != null && meshFilters.Length > 0 && meshFilters[0].gameObject == gameObject)
		{
			meshFilters = meshFilters.Skip(1).ToArray();
		}
	}

	public void InitializeParkTileCombiner()
	{
		if (initialized)
			return;

		initialized = true;

		// The first combine runs before event registration.
		CombineMeshes(true);

		EventSystem.Register(this, eventsToListen);
	}

	private void CombineMeshes(bool forceCombine = false)
	{
		if (!initialized)
			return;

		if (inParkEditorMode || inTerraformMode)
			return;

		if (isCombined)
			return;

		if (combine == null || combine.Length != meshFilters.Length)
		{
			combine = new CombineInstance[meshFilters.Length];
		}

		for (int i = 0, iLength = meshFilters.Length; i < iLength; i++)
		{
			// Each tile contributes its shared mesh with its world matrix and is then hidden,
			// leaving only the merged mesh drawn.
			var mesh = meshFilters[i];
			combine[i].mesh = mesh.sharedMesh;
			combine[i].transform = mesh.transform.localToWorldMatrix;

			mesh.gameObject.SetActive(false);
		}

		// The merged geometry gets its own new Mesh, which RemoveCombinedMesh destroys when
		// separating.
		meshFilter.mesh = new Mesh();
		meshFilter.mesh.CombineMeshes(combine);

		isCombined = true;
	}

	private void SeparateMeshes(bool forceSeparate = false)
	{
		if (!initialized)
			return;

		if (inTerraformMode || inParkEditorMode)
			return;

		if (!isCombined)
			return;

		RemoveCombinedMesh();

		for (int i = 0, iLength = meshFilters.Length; i < iLength; i++)
		{
			meshFilters[i].gameObject.SetActive(true);
		}

		isCombined = false;
	}

	private void RemoveCombinedMesh()
	{
		Destroy(meshFilter.mesh);
		meshFilter.mesh = null;
	}

	public void UpdateCombinedMesh()
	{
		// Rebuilds the merged mesh after tiles change; both steps still obey the mode flags and do
		// nothing in park editor or terraform mode.
		SeparateMeshes(true);
		CombineMeshes(true);
	}

	public void Dispose()
	{
		// The combiner stays marked initialized, so a later InitializeParkTileCombiner call
		// returns early.
		RemoveCombinedMesh();
		meshFilters = null;
		EventSystem.Unregister(this, eventsToListen);
	}
}
