/*
 * Sets a gift-sending objective from the number of friends who can receive a gift. Outside
 * tutorial or start tables, that number is capped at the max and kept only if it reaches the min.
 * GetSendableGiftCount returns 0 unless Facebook is connected and gifting info exists.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.Social;
using UnityEngine;

public class MissionSend : MissionObjective, IEventObserver
{
	public	override void Generate()
	{
		if (mission.missionTable.tutoOrStart == false)
		{
			int counter = GetSendableGiftCount();
			int max = GetMaxObjective1();
			counter = Mathf.Min(counter, max);
			int min = GetMinObjective1();
			if (min <= counter)
			{
				objective1 = (ulong)counter;
			}
		}
	}

	protected int GetSendableGiftCount()
	{
		int counter = 0;

		if(SocialPlatformsManager.Instance.IsFacebookConnected())
		{
			PlayerGiftingInfo giftingInfo = SocialInventoryManager.Instance.PlayerGiftingInfo;
			if(giftingInfo != null)
			{
				int totalFriendsCount = 0;
				List<FriendInfo> facebookFriends = SocialPlatformsManager.Instance.GetFriendsList();
				for (int i = 0, count = facebookFriends.Count; i < count; i++)
				{
					FriendInfo friend = facebookFriends[i];
					if(giftingInfo.CanGiftPlayer(friend))
					{
						totalFriendsCount++;
					}
				}

				// The count of known friends is the number of entries in the player-to-date
				// mapping.
				int oldFriendsCount = giftingInfo.mappingPlayerIDToDateTime.Count;

				// With 10 giftable friends and 7 mapped entries, the result is 3.
				if(oldFriendsCount < totalFriendsCount)
				{
					// Add the new friends
					return totalFriendsCount - oldFriendsCount;
				}
				else
				{
					// Count the number of games requested that are over
					int requestsOverCount = 0;
					// Only entries with a non-empty date and a positive delta count as finished. A
					// null delta becomes zero and is not counted.
					foreach (KeyValuePair<string, string> item in giftingInfo.mappingPlayerIDToDateTime)
					{
						if(item.Value != string.Empty)
						{
							if(giftingInfo.GetDelta(JsonUtilityX.String2DateTime(item.Value)).GetValueOrDefault().TotalSeconds > 0)
							{
								requestsOverCount++;
							}
						}
					}

					// With 10 giftable friends and 4 finished entries, the result is 6. If the
					// finished entries equal or exceed the giftable count, the method returns 0.
					if(requestsOverCount < totalFriendsCount)
					{
						return totalFriendsCount - requestsOverCount;
					}
				}
			}
		}

		return counter;
    }
}
