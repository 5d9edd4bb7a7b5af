/*
 * Turns a CardInventory into flat, column-style lists for saving: each owned card becomes one
 * index across three lists, and each boxed park entity becomes one index across sixteen lists
 * holding its name, instance number, price, flags, color card IDs and skin ID. CompileSaveData
 * clears and refills these lists and returns the same instance. The constructor registers the
 * instance as public with the server save system, and GetUpgradedCardsTotalValue reads the total
 * upgrade value from whichever of two stored fields is set.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.DataManager;
using UnityEngine;

public class CardInventorySaveData : SaveData<CardInventory, CardInventorySaveData> {
	/// <summary>
	/// Only read as a fallback by GetUpgradedCardsTotalValue; CompileSaveData writes the ulong
	/// field instead.
	/// </summary>
	public float upgradedCardsTotalValue;
	public ulong upgradedCardsTotalValueUL;
	/// <summary>
	/// parkIDs, amounts and levels are parallel: the same index in each describes one owned card,
	/// so they must stay equal in length and order.
	/// </summary>
	public List<string> parkIDs = new List<string>();
	public List<int> amounts = new List<int>();
	public List<int> levels = new List<int>();
	public List<string> parkEntityNames = new List<string>();
	public List<int> parkEntityInstanceNumbers = new List<int>();
	public List<string> identificationName = new List<string>();
	public List<int> currentPrice = new List<int>();
	public List<bool> hasPathTextureBase = new List<bool>();
	public List<bool> isOpen = new List<bool>();
	public List<string> mainColorCardIds = new List<string>();
	public List<string> secondaryColorCardIds = new List<string>();
	public List<string> detailColorCardIds = new List<string>();
	public List<string> mainTrackColorCardIds = new List<string>();
	public List<string> secondaryTrackColorCardIds = new List<string>();
	public List<string> detailTrackColorCardIds = new List<string>();
	public List<string> mainTrainColorCardIds = new List<string>();
	public List<string> secondaryTrainColorCardIds = new List<string>();
	public List<string> detailTrainColorCardIds = new List<string>();
	public List<string> appliedSkinIds = new List<string>();

	/// <summary>
	/// Registration happens on construction, so every instance is flagged public for the server
	/// save system before any data is compiled.
	/// </summary>
	public CardInventorySaveData() {
		AddAsPublicToServerSaveSystem();
	}

	public override string SAVE_PATH {
		get { return SaveManager.FILENAME_CARD_INVENTORY; }
	}

	public override bool SaveToPlayfab {
		get { return true; }
	}

	public override bool IsPrivate {
		get { return false; }
	}

	protected override CardInventorySaveData CompileSaveData(CardInventory cardInventoryToSave) {
		List<OwnedCard> cards = cardInventoryToSave.Cards;
		// Clearing before refilling keeps repeated compiles from appending the same cards twice.
		parkIDs.Clear();
		amounts.Clear();
		levels.Clear();
		for(int i = 0, length = cards.Count; i < length; i++) {
			OwnedCard cardI = cards[i];
			parkIDs.Add(cardI.entityData.identificationName);
			amounts.Add(cardI.amount);
			levels.Add(cardI.Level);
		}

		List<ParkEntitySaveData> boxedParkEntities = cardInventoryToSave.GetAllBoxedParkEntities();
		// The sixteen boxed-entity lists are cleared together and filled in a single pass of the
		// loop below, so index i in each refers to the same entity.
		parkEntityNames.Clear();
		parkEntityInstanceNumbers.Clear();
		identificationName.Clear();
		currentPrice.Clear();
		hasPathTextureBase.Clear();
		isOpen.Clear();
		mainColorCardIds.Clear();
		secondaryColorCardIds.Clear();
		detailColorCardIds.Clear();
		mainTrackColorCardIds.Clear();
		secondaryTrackColorCardIds.Clear();
		detailTrackColorCardIds.Clear();
		mainTrainColorCardIds.Clear();
		secondaryTrainColorCardIds.Clear();
		detailTrainColorCardIds.Clear();
		appliedSkinIds.Clear();
		for(int i = 0, length = boxedParkEntities.Count; i < length; i++) {
			ParkEntitySaveData parkEntity = boxedParkEntities[i];
			parkEntityNames.Add(parkEntity.parkEntityName);
			parkEntityInstanceNumbers.Add(parkEntity.parkEntityInstanceNumber);
			identificationName.Add(parkEntity.identificationName);
			currentPrice.Add(parkEntity.currentPrice);
			hasPathTextureBase.Add(parkEntity.hasPathTextureBase);
			isOpen.Add(parkEntity.isOpen);
			mainColorCardIds.Add(parkEntity.mainColorCardId);
			secondaryColorCardIds.Add(parkEntity.secondaryColorCardId);
			detailColorCardIds.Add(parkEntity.detailColorCardId);
			mainTrackColorCardIds.Add(parkEntity.mainTrackColorCardId);
			secondaryTrackColorCardIds.Add(parkEntity.secondaryTrackColorCardId);
			detailTrackColorCardIds.Add(parkEntity.detailTrackColorCardId);
			mainTrainColorCardIds.Add(parkEntity.mainTrainColorCardId);
			secondaryTrainColorCardIds.Add(parkEntity.secondaryTrainColorCardId);
			detailTrainColorCardIds.Add(parkEntity.detailTrainColorCardId);
			appliedSkinIds.Add(parkEntity.appliedSkinId);
		}

		upgradedCardsTotalValueUL = cardInventoryToSave.UpgradedCardsTotalValue;

		return this;
	}

	public void ForceSave() {
		SaveManager.ForceSave(this);
	}

	public ulong GetUpgradedCardsTotalValue() {
		// Zero in the ulong field is taken to mean it was never set, so the float is truncated
		// instead: with 0 and 1500.7 stored, the result is 1500.
		if(upgradedCardsTotalValueUL == 0) {
			return (ulong)upgradedCardsTotalValue;
		}
		return upgradedCardsTotalValueUL;
	}
}
