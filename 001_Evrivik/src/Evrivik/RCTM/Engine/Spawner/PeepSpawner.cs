/*
 * Keeps a number of guest models in the scene that follows the simulated guest count, and spawns
 * or removes staff models as staff buildings gain or lose their path to the entrance. Update stays
 * idle until the initial-spawn coroutine sets HasStoppedSpawningInitialPeepsInPark. After that,
 * each frame it recomputes a spawn rate from the simulated count and spawns one guest when its
 * countdown runs out. Spawn and Despawn keep kid, teen and adult tallies that
 * GetAmountOfPeepsDistribution scales to the HUD figure. Game-state events clear guests on
 * entering the park editor, and on leaving it they recompute and respawn the initial crowd, so
 * CalculateInitialPeepsInPark must run before SpawnInitialPeepsOnPark.
 */
using System;
using Assets.Scripts.AI.Peeps.Events;
using Copper.Module.ViewManagerSystem;
using Copper.Utils;
using Evrivik.RCTM.AI;
using Evrivik.RCTM.AI.Peeps;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.Engine;
using Evrivik.RCTM.Engine.Spawner;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Influence;
using Evrivik.RCTM.ParkEditor;
using Evrivik.RCTM.Social;
using Evrivik.RCTM.Views;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace Evrivik.RCTM.Engine.Spawner
{
	public class PeepSpawner : MonoBehaviour, IEventObserver
	{
		/// <summary>
		/// Checked after each initial guest in SpawnInitialPeepsOnPark; setting it ends that loop
		/// early, and any guests not yet placed stay counted in initialPeepsInPark.
		/// </summary>
		public bool ShouldStopSpawningInitialPeepsInPark { get; set; }
		/// <summary>
		/// Gates Update: it is false from Start until SpawnInitialPeepsOnPark finishes.
		/// </summary>
		public bool HasStoppedSpawningInitialPeepsInPark { get; private set; }

		private const float MINIMUM_VISUAL_PEEP_MODIFIER = 0.65f;

		public static int MAXIMUM_PEEPS_SIMULTANEOUSLY_CALCULATING_PATH = 100;
		/// <summary>
		/// Scales how much the spawn rate rises when fewer guests are shown than targeted, in
		/// UpdateGenerationValues.
		/// </summary>
		private static float GenerationGain = 100f;
		/// <summary>
		/// Shared across instances and reset to zero on ParkExited and on leaving the park editor.
		/// </summary>
		public static int peepsCalculatingPathCount = 0;

		public DemoPeepVariations peepVariations;
		public SpawnSettings spawnSettings;

		private bool isInParkEditorMode;

		private Transform peepContainerTransform;

		/// <summary>
		/// Seconds until the next regular spawn; Update counts it down and UpdateNextSpawnTime or
		/// UpdateGenerationValues refill it.
		/// </summary>
		private float spawnTime;
		private const float spawnTimeAfterParkChange = 0.5f;
		/// <summary>
		/// Taken from SpawnSettings, and cut to half, rounded up, by CalculateInitialPeepsInPark in
		/// a friend's park.
		/// </summary>
		private int maxVisiblePeeps;
		/// <summary>
		/// Initial guests still to be placed; it drops by one per initial spawn and is added to the
		/// child count in GetNumberOfVisualPeeps.
		/// </summary>
		private int initialPeepsInPark = 0;

		/// <summary>
		/// Round-robin cursor into initialPeepsRandomSpawnLocations, wrapping to zero at the end of
		/// the list.
		/// </summary>
		private int initialPeepsRandomSpawnLocationIndex = 0;

		public GameObject PeepContainer { get { return peepContainer; } }
		public GameObject EntertainerContainer { get { return staffContainer; } }

		public object world { get; private set; }

		private GameObject peepContainer;
		private GameObject staffContainer;
		private List<WorldBlock> initialPeepsRandomSpawnLocations = new List<WorldBlock>();

		public int GetCurrentAmountOfVisualPeeps()
		{
            return amountKids + amountTeens + amountAdults;
		}

		/// <summary>
		/// Tallies of spawned guests by age, raised in Spawn, lowered in Despawn without going
		/// below zero, and zeroed by DespawnAllPeeps.
		/// </summary>
		private int amountKids;
		private int amountTeens;
		private int amountAdults;
		/// <summary>
		/// Shares of the HUD-versus-scene gap given to teens and kids in
		/// GetAmountOfPeepsDistribution; adults take what is left.
		/// </summary>
		public float amountTeensDisplayPercentage = 0.25f;
		public float amountKidsDisplayPercentage = 0.25f;

		private MainHUDView mainHudView;

		/// <summary>
		/// Returns per-age counts whose total matches the HUD guest figure, padding or trimming the
		/// real tallies by the gap between the two.
		/// </summary>
		public void GetAmountOfPeepsDistribution(out int amountOfKids, out int amountOfTeens, out int amountOfAdults)
		{
			if (mainHudView == null || mainHudView.gameObject == null)
			{
				// Fetches the HUD view again when the cached one is missing or its GameObject has
				// been destroyed.
				mainHudView = ViewManager.Instance.GetStayAliveView<MainHUDView>((int)ViewEnum.MainHUD);

				if (mainHudView == null)
				{
					DebugTools.LogError("Couldn't find MainHUDView!");
				}
			}

			int amountOfPeepsToShow = mainHudView.GetCurrentPeepAmountValue();
			int amountOfActualPeeps = amountKids + amountTeens + amountAdults;
			// Positive when the HUD shows more guests than are spawned, negative when the scene
			// holds more.
			int amountOfPeepsToFakeShow = amountOfPeepsToShow - amountOfActualPeeps;

			amountOfKids = amountKids;
			amountOfTeens = amountTeens;
			amountOfAdults = amountAdults;

			if (amountOfPeepsToFakeShow > 0)
			{
				// For a gap of 80 at 0.25, kids gain RoundToInt(20) = 20.
				int amountToAdd = Mathf.RoundToInt((amountKidsDisplayPercentage)*amountOfPeepsToFakeShow);
				amountOfKids += amountToAdd;

				// With equal shares the one rounded amount is given to teens as well, so the gap
				// drops by twice that amount; in the example it falls from 80 to 40.
				if (amountKidsDisplayPercentage != amountTeensDisplayPercentage)
				{
					int oldAmountToAdd = amountToAdd;

					amountToAdd = Mathf.RoundToInt((amountTeensDisplayPercentage)*amountOfPeepsToFakeShow);
					amountOfTeens += amountToAdd;

					amountOfPeepsToFakeShow -= amountToAdd + oldAmountToAdd;
				}
				else
				{
					amountOfTeens += amountToAdd;

					amountOfPeepsToFakeShow -= (2 * amountToAdd);
				}

				// Adults take whatever remains; if rounding used up more than the gap, adults are
				// left unchanged.
				if (amountOfPeepsToFakeShow > 0)
				{
					amountOfAdults += amountOfPeepsToFakeShow;
				}
			}
			else if (amountOfPeepsToFakeShow < 0)
			{
				// The division is integer division, which truncates toward zero before FloorToInt
				// runs. For kids 6, teens 6, adults 10 against a HUD figure of 10, the gap is -12
				// and this gives -4; kids and teens each fall to 2, leaving -4 for adults, who
				// drop to 6, for a total of 10.
				int minimumAmountToRemove = Mathf.FloorToInt(amountOfPeepsToFakeShow/3);

				if (amountOfKids - minimumAmountToRemove >= 0)
				{
					amountOfKids += minimumAmountToRemove;
					amountOfPeepsToFakeShow -= minimumAmountToRemove;
				}

				if (amountOfTeens - minimumAmountToRemove >= 0)
				{
					amountOfTeens += minimumAmountToRemove;
					amountOfPeepsToFakeShow -= minimumAmountToRemove;
				}

				if (amountOfKids < 0)
				{
					int amountToRemove = amountOfKids + Mathf.FloorToInt(amountOfKids/2);
					amountOfPeepsToFakeShow += amountToRemove;
					amountOfKids -= amountToRemove;
				}

				if (amountOfTeens < 0)
				{
					int amountToRemove = amountOfTeens + Mathf.FloorToInt(amountOfTeens/2);
					amountOfPeepsToFakeShow += amountToRemove;
					amountOfTeens -= amountToRemove;
				}

				// Adults are trimmed only if that keeps them at zero or above; otherwise they keep
				// their count.
				if (amountOfAdults + amountOfPeepsToFakeShow >= 0)
				{
					amountOfAdults += amountOfPeepsToFakeShow;
				}
			}
				
			// Final clamps keep every output at zero or above, whatever the steps before produced.
			if (amountOfKids < 0)
			{
				amountOfKids = 0;
			}
			if (amountOfTeens < 0)
			{
				amountOfTeens = 0;
			}
			if (amountOfAdults < 0)
			{
				amountOfAdults =  0;
			}
		}

		private float peepGeneration;
		private float basePeepGeneration;
		private float targetVisualPeeps;
		private float logTargetVisualPeeps;
		private bool shouldForceSpawnTimeUpdate;

		/// <summary>
		/// Exposes the last values computed by UpdateGenerationValues: the target guest count and
		/// its natural log.
		/// </summary>
		public void GetVisualPeepsParametersForThoughts(out float targetVisualPeeps, out float logTargetVisualPeeps)
		{
			targetVisualPeeps = this.targetVisualPeeps;
			logTargetVisualPeeps = this.logTargetVisualPeeps;
		}

		private void Awake()
		{
			// The settings constructor reads the generation data, so the visible cap and base rate
			// come from data rather than the field defaults.
			spawnSettings = new SpawnSettings();
			maxVisiblePeeps = spawnSettings.maxVisiblePeeps;

			peepContainer = new GameObject("peepContainer");
			peepContainerTransform = peepContainer.transform;
			peepContainerTransform.position = Vector3.zero;
			staffContainer = new GameObject("staffContainer");
			staffContainer.transform.position = Vector3.zero;
			peepGeneration = spawnSettings.basePeepsGenerationRate;

			// Subscribes to the three event types handled in HandleEvent; OnDestroy removes the
			// same subscription.
			EventSystem.Register(this, typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(InfluenceSystemEvent));
		}

		public void Start()
		{
			// Holds Update idle until the initial-spawn coroutine finishes.
			HasStoppedSpawningInitialPeepsInPark = false;
		}

		void Update()
		{
			// No spawning while variations are unassigned, the initial crowd is still being
			// placed, or the park editor is open.
			if (peepVariations == null || !HasStoppedSpawningInitialPeepsInPark || isInParkEditorMode)
			{
				return;
			}

            // Builds the seasonal entertainer lookup from the list while no non-seasonal
            // entertainer is set. Once one is found this branch no longer runs, and
            // SpawnStaffAsync stops waiting for it.
            if (peepVariations.peepEntertainers != null && peepVariations.peepNonSeasonalEntertainer == null && peepVariations.peepEntertainers.Count > 0)
			{
				foreach (EntertainerPeepData entertainerPeepData in peepVariations.peepEntertainers)
				{
					if (entertainerPeepData.isSeasonal)
					{
						if (entertainerPeepData.typeKey == FilterEnum.None)
						{
							DebugTools.LogError("PeepSpawner::Awake - seasonal entertainer is missing seasonal key!");
							continue;
						}

						peepVariations.peepSeasonalEntertainers.Add(entertainerPeepData.typeKey, entertainerPeepData.gameObject);
					}
					else
					{
						peepVariations.peepNonSeasonalEntertainer = entertainerPeepData.gameObject;
					}
				}
			}
			else if (peepVariations.peepNonSeasonalEntertainer == null)
			{
				DebugTools.LogError("PeepSpawner::Awake - entertainer list is empty! The model probably needs fixing!");
			}

			// Refreshes the target and rate every frame so the countdown below reacts to the
			// simulated guest count.
			UpdateGenerationValues();

			// When the countdown has run out, a regular spawn resets it through
			// UpdateNextSpawnTime. If the scene is already at either cap, it stays at zero or
			// below and is checked again next frame.
			if (spawnTime <= 0)
			{
				int numberOfEntitiesInPeepContainer = peepContainerTransform.childCount;
				// Only guests are children of this container; staff live in staffContainer, so
				// they do not count toward either cap.
				if (numberOfEntitiesInPeepContainer < maxVisiblePeeps && numberOfEntitiesInPeepContainer < (int)targetVisualPeeps)
				{
					Spawn();
				}
			}
			else
			{
				spawnTime -= Time.deltaTime;
			}
		}

		/// <summary>
		/// Must run before SpawnInitialPeepsOnPark. The result is the target clamped to at least 1
		/// and at most the visible cap; a target of 0 still yields one initial guest.
		/// </summary>
		public void CalculateInitialPeepsInPark()
		{
			if (SystemManager.IsVisitingFriendPark())
			{
				maxVisiblePeeps = Mathf.CeilToInt(maxVisiblePeeps * 0.5f);
				UpdateGenerationValues();
			}

			initialPeepsInPark = Math.Min(maxVisiblePeeps, Math.Max(1, (int)targetVisualPeeps));
		}

		/// <summary>
		/// Coroutine that gathers spawn blocks reachable from the entrance, then places every
		/// pending initial guest in one frame, cycling through those blocks.
		/// </summary>
		public IEnumerator SpawnInitialPeepsOnPark()
		{
			if(initialPeepsInPark > 0)
			{
				HasStoppedSpawningInitialPeepsInPark = false;

				initialPeepsRandomSpawnLocations.Clear();
				initialPeepsRandomSpawnLocationIndex = 0;

				World world = ParkManager.currentParkManager.GetWorld();

				// Sampling grid: with an expansion size of 20, the step is 10 and the centre
				// column is 40, so columns 30, 40 and 50 are tried against rows 30, 20 and 10.
				int searchIncrementeSize = (ParkExpansionManager.PARK_EXPANSION_SIZE / 2);
				int median = ParkExpansionManager.PARK_EXPANSION_SIZE * 2;

				WorldBlock curBlock = null;

				// The entrance is always the first candidate, so the list is never empty when
				// guests are placed.
				initialPeepsRandomSpawnLocations.Add(world.EntranceBlock);

				for (int xOffset = -searchIncrementeSize; xOffset < ParkExpansionManager.PARK_EXPANSION_SIZE; xOffset += searchIncrementeSize)
				{
					for(int i = (2 * ParkExpansionManager.PARK_EXPANSION_SIZE) - searchIncrementeSize; i > 0; i-=searchIncrementeSize)
					{
						int curXValue = median + xOffset;

						curBlock = world[curXValue, i];

						if (curBlock != null && curBlock.ConnectedToEntrance)
						{
							initialPeepsRandomSpawnLocations.Add(curBlock);
						}
						else
						{
							// When a sampled block is unusable, it searches up and down one step
							// at a time, then left and right, and keeps the first block connected
							// to the entrance.
							bool foundBlock = false;
							for (int yOffset = 1; yOffset < searchIncrementeSize; ++yOffset)
							{
								curBlock = world[curXValue, i - yOffset];
								if (curBlock != null && curBlock.ConnectedToEntrance)
								{
									initialPeepsRandomSpawnLocations.Add(curBlock);
									foundBlock = true;
									break;
								}
								else
								{
									curBlock = world[curXValue, i + yOffset];
									if (curBlock != null && curBlock.ConnectedToEntrance)
									{
										initialPeepsRandomSpawnLocations.Add(curBlock);
										foundBlock = true;
										break;
									}
								}
							}

							if (!foundBlock)
							{
								for (int yOffset = 1; yOffset < searchIncrementeSize; ++yOffset)
								{
									curBlock = world[curXValue + yOffset, i];
									if (curBlock != null && curBlock.ConnectedToEntrance)
									{
										initialPeepsRandomSpawnLocations.Add(curBlock);
										break;
									}
									else
									{
										curBlock = world[curXValue - yOffset, i];
										if (curBlock != null && curBlock.ConnectedToEntrance)
										{
											initialPeepsRandomSpawnLocations.Add(curBlock);
											break;
										}
									}
								}
							}
						}


						// Yields a frame whenever the row is a multiple of 5, spreading the grid
						// search over several frames.
						if (i % 5 == 0)
						{
							yield return null;
						}
					}
				}

				// In the main park, adds one connected block near the middle of each unlocked
				// expansion, searching diagonally outward when the middle block is not connected.
				if (SystemManager.IsPlayingMainPark())
				{
					ParkExpansion[] expansions = ParkManager.currentParkManager.GetParkExpansions();
					int expansionsCount = expansions.Length;

					for(int expansionIndex = 0; expansionIndex < expansionsCount; ++expansionIndex)
					{
						ParkExpansion parkExpansion = expansions[expansionIndex];

						if (parkExpansion.IsLocked())
						{
							continue;
						}

						int centerOfExpansionX = parkExpansion.bottomLeftX;
						int centerOfExpansionY = parkExpansion.bottomLeftY;

						int expansionBottomLeftX = centerOfExpansionX + searchIncrementeSize;
						int expansionBottomLeftY = centerOfExpansionY + searchIncrementeSize;

						curBlock = world[expansionBottomLeftX, expansionBottomLeftY];

						if (curBlock.ConnectedToEntrance)
						{
							initialPeepsRandomSpawnLocations.Add(curBlock);
						}
						else
						{
							bool foundBlock = false;
							for (int xOffset = 1; !foundBlock && xOffset < searchIncrementeSize; ++xOffset)
							{
								for (int yOffset = 1; yOffset < searchIncrementeSize; ++yOffset)
								{
									curBlock = world[expansionBottomLeftX + xOffset, expansionBottomLeftY + yOffset];
									if (curBlock.ConnectedToEntrance)
									{
										initialPeepsRandomSpawnLocations.Add(curBlock);
										foundBlock = true;
										break;
									}
									else
									{
										curBlock = world[expansionBottomLeftX - xOffset, expansionBottomLeftY - yOffset];
										if (curBlock.ConnectedToEntrance)
										{
											initialPeepsRandomSpawnLocations.Add(curBlock);
											foundBlock = true;
											break;
										}
									}
								}
							}
						}
					}
				}

				// Copied because each SpawnInitialPeepInPark call lowers initialPeepsInPark, which
				// would otherwise shrink the loop bound.
				int peepsToSpawn = initialPeepsInPark;

				for (int i = 0; i < peepsToSpawn; ++i)
				{
					SpawnInitialPeepInPark();

					if (ShouldStopSpawningInitialPeepsInPark)
					{
						break;
					}
				}
			}

			// Set on every path, including when there was nothing to spawn, so Update starts
			// running afterwards.
			HasStoppedSpawningInitialPeepsInPark = true;
		}

		/// <summary>
		/// Started on ParkEntered. After three seconds it places any initial guests still pending,
		/// one per frame, then clears the location list so later random spawns fall back to the
		/// entrance.
		/// </summary>
		private IEnumerator FinishSpawningInitialPeepsInPark()
		{
			if (initialPeepsInPark > 0)
			{
				yield return new WaitForSeconds(3f);

				int peepsToSpawn = initialPeepsInPark;

				for (int i = 0; i < peepsToSpawn; ++i)
				{
					SpawnInitialPeepInPark();

					yield return null;
				}
			}

			initialPeepsRandomSpawnLocations.Clear();

			yield return new WaitForSeconds(60f);
		}

		/// <summary>
		/// Spawns at the next location in the cycle and lowers the pending count that
		/// GetNumberOfVisualPeeps adds.
		/// </summary>
		private void SpawnInitialPeepInPark()
		{
			Spawn(true);

			initialPeepsInPark -= 1;
		}

		/// <summary>
		/// Children are copied to a list first because destroying them changes the container's
		/// child indices; the loop then yields every 50 destructions to spread the cost.
		/// </summary>
		private IEnumerator DespawnAllPeeps()
		{
			List<Transform> peepTransforms = new List<Transform>();

			int childCount = peepContainerTransform.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				Transform child = peepContainerTransform.GetChild(i);

				peepTransforms.Add(child);
			}

			yield return null;

			for(int i = 0; i < childCount; ++i)
			{
				Transform t = peepTransforms[i];

				// Unity's null check skips any peep already destroyed during the frame waited
				// above.
				if(t != null)
				{
					DestroyImmediate(t.gameObject);
				}

				if(i > 0 && i % 50 == 0)
				{
					yield return null;
				}
			}

			peepTransforms.Clear();

			// Tallies are zeroed once the container has been emptied so the distribution starts
			// again from nothing.
			amountAdults = 0;
			amountTeens = 0;
			amountKids = 0;
		}

		public void HandleEvent(IComparable gameEvent, object data)
		{
			if (gameEvent is GameStateEvent)
			{
				switch ((GameStateEvent) gameEvent)
				{
					case GameStateEvent.ParkEntered:
						{
							// Places any initial guests left pending, after a delay.
							CoroutineRunner.RunCoroutine(FinishSpawningInitialPeepsInPark());
							break;
						}
					case GameStateEvent.ParkExited:
						{
							peepsCalculatingPathCount = 0;
							isInParkEditorMode = false;
							break;
						}
					case GameStateEvent.ParkEditorModeState:
						{
							// Entering the editor stops Update from spawning and removes every
							// guest over several frames; staff are left in place.
							isInParkEditorMode = true;
							CoroutineRunner.RunCoroutine(DespawnAllPeeps());
							break;
						}
					case GameStateEvent.QuitParkEditorModeState:
						{
							isInParkEditorMode = false;

							// The pending count is recomputed first, and the stop flag cleared, so
							// the coroutine started below places a full crowd.
							CalculateInitialPeepsInPark();

							ShouldStopSpawningInitialPeepsInPark = false;
							peepsCalculatingPathCount = 0;
							CoroutineRunner.RunCoroutine(SpawnInitialPeepsOnPark());

							break;
						}
				}
			}
			else if (gameEvent is ParkEditorEvent)
			{
				if((ParkEditorEvent)gameEvent == ParkEditorEvent.ParkChanged)
				{
					// Makes the next UpdateGenerationValues shorten the countdown even when the
					// simulated guest count has not changed.
					shouldForceSpawnTimeUpdate = true;
				}
			}
			else if(gameEvent is InfluenceSystemEvent)
			{
				if((InfluenceSystemEvent)gameEvent == InfluenceSystemEvent.EntityConnectionToEntranceChangedStatus)
				{
					// This cast assumes the event always carries an
					// InfluenceSystemEventCommandStruct payload.
					InfluenceSystemEventCommandStruct influenceData = (InfluenceSystemEventCommandStruct) data;

					if(influenceData.parkEntity != null)
					{
						ParkEntity parkEntity = influenceData.parkEntity;

						// Only buildings carrying a StaffBrick are handled: a newly connected one
						// gets an entertainer or janitor, and a disconnected one has its staff
						// destroyed.
						StaffBrick staffBrick = parkEntity.construction.GetBrick<StaffBrick>();
						if(staffBrick != null)
						{
							if(parkEntity.ConnectedToEntrance)
							{
								StaffPeepComponent.StaffType staffType = StaffPeepComponent.StaffType.None;
								if(ParkEntityIdentityHelper.IsParkEntityEntertainer(parkEntity))
								{
									staffType = StaffPeepComponent.StaffType.Entertainer;
								}
								else if(ParkEntityIdentityHelper.IsParkEntityJanitorBooth(parkEntity))
								{
									staffType = StaffPeepComponent.StaffType.Janitor;
								}

								// If neither helper matches, the type stays None and
								// SpawnStaffAsync logs an error and stops.
								SpawnStaff(parkEntity,  staffType);
							}
							else
							{
								if(!parkEntity.ConnectedToEntrance && staffBrick.staff != null)
								{
									staffBrick.staff.Destroy();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Hides or shows guests and staff together; while the guest container is inactive, Spawn
		/// returns without creating anything.
		/// </summary>
		public void PeepsActivate(bool activate)
		{
			peepContainer.SetActive(activate);
			staffContainer.SetActive(activate);
		}

		public void SpawnStaff(ParkEntity staffBuilding, StaffPeepComponent.StaffType staffType)
		{
			CoroutineRunner.RunCoroutine(SpawnStaffAsync(staffBuilding, staffType));
		}

		/// <summary>
		/// Coroutine so an entertainer request can wait frames until Update has filled in the
		/// non-seasonal entertainer.
		/// </summary>
		private IEnumerator SpawnStaffAsync(ParkEntity staffBuilding, StaffPeepComponent.StaffType staffType)
		{
			// Returns at once for buildings whose data is not influenceable or that are no longer
			// connected to the entrance.
			if (staffContainer == null || !(staffBuilding.parkEntityData is InfluenceablePEData))
			{
				yield break;
			}

			if (!staffBuilding.ConnectedToEntrance)
			{
				yield break;
			}

			GameObject staffToSpawn = null;

			switch (staffType)
			{
				case StaffPeepComponent.StaffType.Entertainer:
				{
					while (peepVariations.peepNonSeasonalEntertainer == null)
					{
						yield return null;
					}

                    staffToSpawn = GetEntertainerVariation(staffBuilding);
                    break;
				}
				case StaffPeepComponent.StaffType.Janitor:
				{
					staffToSpawn = peepVariations.peepJanitor;
					break;
				}
				case StaffPeepComponent.StaffType.None:
					DebugTools.LogError("PeepSpawner::SpawnStaff - ATTEMPTING TO SPAWN A STAFF WITH STAFFTYPE == NONE");
					yield break;
			}

			if (staffToSpawn == null)
			{
				DebugTools.LogError("PeepSpawner::SpawnStaff - unable to find staff to spawn for type " + staffType + "; check your data and data models are consistent");
				yield break;
			}

			// Of the entrance's walkable neighbours that are connected and either editable or a
			// park-entrance tile, the last one in the list is used as the spawn point.
			WorldBlock block = null;

			if (staffBuilding.ConnectedToEntrance)
			{
				List<WorldBlock> listWalkables = staffBuilding.GetEntrance().GetWalkableNeighbours();
				for (int i = 0; i < listWalkables.Count; ++i)
                {
                    WorldBlock walkable = listWalkables[i];

					if (walkable.ConnectedToEntrance)
					{
						if (walkable.IsUserEditable() || walkable.IsParkEntranceTile())
						{
							block = walkable;
						}
					}
				}
			}

			GameObject peep = Instantiate(staffToSpawn, block.GetEntrancePosition(), Quaternion.identity);

			peep.transform.parent = staffContainer.transform;

			StaffPeepComponent peepComponent = peep.AddComponent<StaffPeepComponent>();
			peepComponent.SetStaffProfile(staffBuilding, staffType);
			peepComponent.SetupComponent();

			// The new component is handed to the building's StaffBrick for both janitors and
			// entertainers, which lets a later disconnection destroy it.
			StaffBrick staffBrick = staffBuilding.construction.GetBrick<StaffBrick>();
			if (staffBrick != null)
			{
				staffBrick.AssignEntertainer(peepComponent);
			}
		}

		/// <summary>
		/// With randomly set, the guest is placed at the next stored spawn location and given
		/// randomised life parameters. Otherwise it appears at the entrance, resets the spawn
		/// countdown and may show the entrance thought.
		/// </summary>
		public void Spawn(bool randomly = false)
		{
			if (!peepContainer.activeInHierarchy)
			{
				return;
			}

			PeepGenerationProfileData generationProfileData;
			RidePriceRatioBonusData bonus;
			PeepGenerationFoodPreferenceData foodPref;

			// Draws the age profile, ride-price bonus and food preference for the new guest.
			DefaultProfilesDistribution.GetPeepGenerationData(out generationProfileData, out bonus, out foodPref);

			float peepHeight = 0f;

			GameObject peepObj = null;

			// Repeats the draw, logging each time, until a prefab is returned.
			do
			{
				peepObj = GetPeepVariation(generationProfileData.profileValue, out peepHeight);

				if (peepObj == null)
				{
					DebugTools.LogError("Error spawning peep for profile " + generationProfileData.profileValue.ToString() + "; trying again.");
				}
			} while(peepObj == null);
			
			// Only the six listed profiles are counted; any other profile value spawns without
			// touching a tally.
			switch(generationProfileData.profileValue)
			{
				case PeepAgeProfileTypeEnum.KidLow:
				case PeepAgeProfileTypeEnum.KidMedium:
					amountKids++;
					break;
                
                case PeepAgeProfileTypeEnum.TeenHigh:
				case PeepAgeProfileTypeEnum.TeenVeryHigh:
					amountTeens++;
					break;

				case PeepAgeProfileTypeEnum.AdultMedium:
				case PeepAgeProfileTypeEnum.AdultHigh:
					amountAdults++;
					break;
			}

			WorldBlock block = null;

			// Stored locations are used in round-robin order, so with 4 locations the fifth
			// initial guest reuses the first.
			if (randomly && initialPeepsRandomSpawnLocations.Count > 0)
			{
				block = initialPeepsRandomSpawnLocations[initialPeepsRandomSpawnLocationIndex];

				++initialPeepsRandomSpawnLocationIndex;

				if (initialPeepsRandomSpawnLocationIndex >= initialPeepsRandomSpawnLocations.Count)
				{
					initialPeepsRandomSpawnLocationIndex = 0;
				}
			}

			if (block == null)
			{
				World world = ParkManager.currentParkManager.GetWorld();

				block = world.EntranceBlock;
			}

			GameObject peep = Instantiate(peepObj, block.GetEntrancePosition(), Quaternion.identity);

			peep.transform.parent = peepContainerTransform;

			// Apply walking speed modifier to animations
			Animator walkAnimator = peep.GetComponentInChildren<Animator>();
			if (walkAnimator != null)
			{
				// Multiplies the animator speed so walk animations match the simulated walking
				// speed.
				walkAnimator.speed *= SimulationParameters.GetPeepWalkingSpeed();
			}

			GuestPeepComponent peepComponent = peep.AddComponent<GuestPeepComponent>();
			peepComponent.SetupComponent();
			peepComponent.SetGuestProfile(generationProfileData.profileValue, bonus.priceRatioBonus, foodPref.foodPrefValue);

			peepComponent.PeepHeight = peepHeight;

			if (randomly)
			{
				peepComponent.RandomizeLifeParameters();
			}
			else
			{
				// Only regular spawns restart the countdown; initial guests leave it alone.
				UpdateNextSpawnTime();

				PeepThoughtEventArgs.ThoughtType displayedThought = PeepsThoughtsDisplayManager.Instance.GetParkEntranceThought();

				if (displayedThought != PeepThoughtEventArgs.ThoughtType.None)
				{
					PeepThoughtEventArgs args = new PeepThoughtEventArgs();

					args.type = displayedThought;

					peepComponent.ExpressIdea(args);
				}
			}
		}

		/// <summary>
		/// Returns the seasonal prefab matching the building's seasonal key, or the non-seasonal
		/// prefab for non-seasonal buildings; anything else logs and yields null.
		/// </summary>
		private GameObject GetEntertainerVariation(ParkEntity entertainerBuilding)
		{
			if (entertainerBuilding.parkEntityData is EntertainerData)
			{
				if (entertainerBuilding.parkEntityData.seasonal != FilterEnum.None)
				{
					GameObject entertainerVariation;
					if(peepVariations.peepSeasonalEntertainers.TryGetValue(entertainerBuilding.parkEntityData.seasonal, out entertainerVariation) && entertainerVariation != null)
					{
						return entertainerVariation;
					}

					DebugTools.LogError("PeepSpawner::GetEntertainerVariation - Trying to get seasonal entertainer that can't be found, nothing will be spawned!");
				}
				else
				{
					return peepVariations.peepNonSeasonalEntertainer;
				}
			}

			DebugTools.LogError("PeepSpawner::GetEntertainerVariation - Trying to get entertainer for non-entertainer building, nothing will be spawned!");

			return null;
		}

		/// <summary>
		/// Picks a random prefab from the list for the profile's age group and reports its height:
		/// 3 for kids and 5 for teens and adults. The result is null only when the age matches no
		/// case.
		/// </summary>
		private GameObject GetPeepVariation(PeepAgeProfileTypeEnum profileData, out float peepHeight)
		{
			GameObject variation = null;
			peepHeight = 0f;

			PeepCategory category = new PeepCategory(profileData);

			if(category != null)
			{
				switch(category.age)
				{
					case PeepCategory.PeepAge.Kid:
						variation = peepVariations.peepKids[UnityEngine.Random.Range(0, peepVariations.peepKids.Count)];
						peepHeight = 3f;
						break;
					case PeepCategory.PeepAge.Teen:
						variation = peepVariations.peepTeens[UnityEngine.Random.Range(0, peepVariations.peepTeens.Count)];
						peepHeight = 5f;
						break;
					case PeepCategory.PeepAge.Adult:
						variation = peepVariations.peepAdults[UnityEngine.Random.Range(0, peepVariations.peepAdults.Count)];
						peepHeight = 5f;
						break;
				}
			}

			return variation;
		}

		/// <summary>
		/// Takes the rootValue-th root of the park value and returns the relative excess of
		/// setPrice over it, divided by a further 100. With value 10000, root 2 and price 150, the
		/// root is 100 and the result is (150 - 100) / 10000 = 0.005; a zero root returns 0.
		/// </summary>
		private float ComputeParkPriceRatio(ulong parkValue, float rootValue, float setPrice)
		{
			float parkRootValue = (float)Math.Pow(parkValue, 1/rootValue);

			if(parkRootValue == 0)
			{
				return 0;
			}

			double priceRatio = (setPrice - parkRootValue) / (parkRootValue * 100d);

			return (float)priceRatio;
		}

		private float GetEntancePriceBonus(float parkPriceRatio)
		{
			// The bonus is the ratio with its sign flipped, so a price above the park's root value
			// gives a negative bonus.
			return parkPriceRatio * -1;
		}

		private void UpdateNextSpawnTime()
		{
			// Treats peepGeneration as spawns per 3600 seconds; a rate of 1200 gives a 3-second
			// wait.
			spawnTime = 3600f / peepGeneration;
		}

		/// <summary>
		/// The target is half the simulated guest count, using integer division, capped by
		/// maxPeepsInPark. With 301 guests the target is 150. With 100 shown, the factor is 1 +
		/// 50*100/150, about 34.3, so the rate is about 301*34.3 ≈ 10334 and the wait is about 0.35
		/// s. When the scene is at or above the target, the factor is 1.
		/// </summary>
		protected void UpdateGenerationValues()
		{
			int peepsInPark = AI.SimulationManager.Instance.GetPeepsInThePark();

			targetVisualPeeps = Math.Min(spawnSettings.maxPeepsInPark, peepsInPark / 2);

			int numberOfEntitiesInPeepContainer = peepContainerTransform.childCount;

			// A target of 0 gives negative infinity here.
			logTargetVisualPeeps = (float)Math.Log(targetVisualPeeps);
			float diffLogTargetAndVisualPeeps = targetVisualPeeps > 0 ? 1 + ((Math.Max(targetVisualPeeps-numberOfEntitiesInPeepContainer, 0)*GenerationGain)/targetVisualPeeps) : 1;

			float oldBaseValue = basePeepGeneration;

			basePeepGeneration = peepsInPark;

			peepGeneration = basePeepGeneration * (diffLogTargetAndVisualPeeps);

			// The countdown is only ever shortened here, never lengthened, and only when the
			// simulated count changed or a park change forced it. A zero rate gives an infinite
			// wait, which Min ignores.
			if(basePeepGeneration != oldBaseValue || shouldForceSpawnTimeUpdate)
			{
				spawnTime = Math.Min(spawnTime, 3600/peepGeneration);
				shouldForceSpawnTimeUpdate = false;
			}
		}

		/// <summary>
		/// Lowers the tally for the guest's age without going below zero. If the shown count plus
		/// pending initial guests is then below the target, a replacement is spawned at once.
		/// </summary>
		public void Despawn(PeepComponent peepDespawning)
		{
			if (peepDespawning == null)
			{
				return;
			}

			if (peepDespawning is GuestPeepComponent)
			{
				GuestPeepComponent guestPeepDespawning = (GuestPeepComponent) peepDespawning;

				switch (guestPeepDespawning.PeepProfileType)
				{
					case PeepAgeProfileTypeEnum.KidLow:
					case PeepAgeProfileTypeEnum.KidMedium:
					{
						if (amountKids > 0)
						{
							amountKids -= 1;
						}
						break;
					}
					case PeepAgeProfileTypeEnum.TeenHigh:
					case PeepAgeProfileTypeEnum.TeenVeryHigh:
					{
						if (amountTeens > 0)
						{
							amountTeens -= 1;
						}
						break;
					}
					case PeepAgeProfileTypeEnum.AdultMedium:
					case PeepAgeProfileTypeEnum.AdultHigh:
					{
						if (amountAdults > 0)
						{
							amountAdults -= 1;
						}
						break;
					}
				}

				if (GetNumberOfVisualPeeps() < targetVisualPeeps)
				{
					Spawn();
				}
			}
		}

		public void OnDestroy()
		{
			// A missing container means Awake never completed, so there is nothing to destroy and
			// no subscription to remove.
			if (peepContainer == null)
			{
				return;
			}

			Destroy(peepContainer);
			Destroy(staffContainer);

			EventSystem.Unregister(this, typeof(ParkEditorEvent), typeof(GameStateEvent), typeof(InfluenceSystemEvent));
		}

		/// <summary>
		/// Includes initial guests not yet placed, so replacement spawns in Despawn do not
		/// overshoot while the initial crowd is still pending.
		/// </summary>
		public int GetNumberOfVisualPeeps()
		{
			return peepContainerTransform.childCount + initialPeepsInPark;
		}
	}
}
