using System;

namespace DBModel
{
	/// <summary>
	/// One row of the AssociatedTutorials table: the reward that a tutorial sequence gives when it
	/// starts.
	/// </summary>
	[Serializable]
	public class Tutorial
	{
		/// <summary>The tutorial sequence the row belongs to.</summary>
		public int id;
		public bool GiveReward;
		public int StartBatbucksReward;
	}
}
