using System;
using Evrivik.RCTM.DeLorean;
using Evrivik.RCTM.Player;

namespace Evrivik.RCTM.Shops
{
	/// <summary>
	/// The free pack that comes back a set time (SimulationParameters' daily reward interval) after
	/// the last one was taken.
	/// </summary>
	public static class DailyReward
	{
		/// <summary>
		/// Time left until the next daily reward: zero when it is ready (or was never taken), null
		/// while the clock is unknown.
		/// </summary>
		public static TimeSpan? GetNextDailyRewardTime()
		{
			DateTime? now = TimeManager.Instance.GetDateTime();
			if (now == null)
			{
				return null;
			}
			DateTime? last = Account.Instance.LastDailyRewardDateTime;
			if (last == null)
			{
				return TimeSpan.Zero;
			}
			TimeSpan remaining = last.Value.AddHours(SimulationParameters.GetVIPDailyRewardTimeIntervalInHours()) - now.Value;
			return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
		}
	}
}
