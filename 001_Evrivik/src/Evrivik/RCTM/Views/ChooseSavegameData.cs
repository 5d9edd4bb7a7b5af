using Copper.DebugSystem;
using Copper.Module.Authentication;
using Copper.Module.ViewManagerSystem;
using Evrivik.RCTM.Achievement;
using Evrivik.RCTM.Cardulum;
using Evrivik.RCTM.Commands;
using Evrivik.RCTM.UI;
using Copper.Game.iOS;
using Evrivik.RCTM.Controller.Authentication;
using Evrivik.RCTM.Data;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Decoration;
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using Evrivik.RCTM.Game.iOS;
using Evrivik.RCTM.Game.Steamworks;
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using Evrivik.RCTM.Misc;
using Evrivik.RCTM.MissionSystem;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.Profile;
using Evrivik.RCTM.Save;
using Evrivik.RCTM.Sound;
using Evrivik.RCTM.Tutorial;
using Evrivik.RCTM.UI.Buttons.HUD;
using Evrivik.RCTM.UserProfiling;
using UnityEngine;
using Copper.Module.PlayFabAuthentication;

namespace Evrivik.RCTM.Views
{
	/// <summary>
	/// Display strings for one save-game choice, already formatted for the UI.
	/// </summary>
	public class ChooseSaveGameData
	{
		public string savegameLevelText;
		public string savegameParkValueText;
		public string savegameCoinsText;
		public string savegameTicketsText;

		/// <summary>
		/// Identifies which PlayFab account the save belongs to.
		/// </summary>
		public string savegamePlayfabID;
	}
}
