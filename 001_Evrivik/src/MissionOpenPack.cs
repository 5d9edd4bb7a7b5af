/*
 * Generates a pack-opening mission from an estimate of the packs the player can open now. The
 * estimate is raised to at least the table minimum. GetOpenablePackCount adds the daily reward and
 * its video, resolved missions with a card pack, a resolved challenge pack, and packs the hard
 * currency can buy.
 */
using System;
using UnityEngine;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameSystem;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.Player;
using Evrivik.RCTM;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Shops;

public class MissionOpenPack : MissionObjective, IEventObserver
{
	public MissionOpenPack () : base ()
	{}

	public override void Generate ()
	{
		if( !mission.missionTable.tutoOrStart ) {
			int count = GetOpenablePackCount();
			int max = GetMaxObjective1();

			count = Mathf.Min(count, max);

			int min = GetMinObjective1();

			// Applied after the cap, so the minimum wins if it exceeds the maximum.
			count = Mathf.Max( count, min );

			objective1 = (ulong)count;
		}
	}

	static private readonly string CardPack_02 = "CardPack_02";
	
	protected int GetOpenablePackCount()
	{
		int count = 0;

		// Daily Reward.
		bool validToPlayVideos	= RewardVideosManager.Instance.CanPlayVideos();
		TimeSpan? nextDailyTime = DailyReward.GetNextDailyRewardTime();
		// A daily reward due within half a minute counts one pack, plus one more when videos can
		// play. Otherwise, an unshown reward video counts one pack when videos can play.
		if( nextDailyTime != null && nextDailyTime.Value.TotalMinutes < 0.5f ) {
			count++;

			if(validToPlayVideos) {
				count++;
			}
		} else if(!Account.Instance.DailyRewardVideoShown && validToPlayVideos) {
			count++;
		}

		// Missions.
		Mission[] missions = MissionManager.Instance.Missions;
		// Reads exactly the first three slots, so Missions must hold at least three entries.
		for(int i = 0; i < 3; i++) {
			Mission mission = missions[i];
			if(mission != null && mission.state == MissionState.Resolved && !string.IsNullOrEmpty(mission.cardPackId)) {
				count += mission.GetCardPackNumber(false);
			}
		}

		// Chains.
		ChallengeManager challengeManager = ChallengeManager.Instance;
		ChallengeTable currentChallenge = challengeManager.GetCurrentChallenge();
		if( currentChallenge != null && challengeManager.IsGoalValid && challengeManager.CurrentChallengeState == ChallengeManager.ChallengeState.Resolved && !string.IsNullOrEmpty(currentChallenge.cardPack) ) {
			count++;
		}

		// Tickets.
		ShopPack shopPack = Shop.GetShopPackOfId(CardPack_02);
		if(shopPack != null && shopPack.priceType == CurrencyTypeEnum.Ticket) {
			// Floors hard currency divided by the CardPack_02 price, so 250 at price 100 adds 2.
			count += Mathf.FloorToInt( (float) Wallet.Instance.HardCurrency / shopPack.price );
		}

		return count;
	}
}
