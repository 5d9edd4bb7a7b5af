using System;
using System.Collections.Generic;
using UnityEngine;

namespace Copper.Module.ViewManagerSystem
{
	/// <summary>
	/// One registered view: its id (a ViewEnum value or a raw int id, as the callers name views),
	/// the prefab brought up for it, and how the view manager treats it.
	/// </summary>
	[Serializable]
	public class ViewRegistration
	{
		public int id;
		public GameObject prefab;
		/// <summary>Stays open through RemoveAllViews(false) (HUDs).</summary>
		public bool stayAlive;
		/// <summary>Counts for ViewManager.IsOverlayOpen (popups and modals).</summary>
		public bool overlay;
	}

	/// <summary>
	/// The list of the game's views and their ids, handed to ViewManager.RegisterViews by GameInit.
	/// </summary>
	public class ViewRegistrar : MonoBehaviour
	{
		[SerializeField]
		public List<ViewRegistration> views = new List<ViewRegistration>();
	}
}
