/*
 * Holds the display strings for one save-game choice, namely level, park value, coins and tickets,
 * plus a savegamePlayfabID string. The class has no behaviour.
 */
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.UI;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Sound;
using UnityEngine;

namespace Evrivik.RCTM.Views
{
	public class ChooseSaveGameData
	{
		public string savegameLevelText;
		public string savegameParkValueText;
		public string savegameCoinsText;
		public string savegameTicketsText;

		public string savegamePlayfabID;
	}
}
