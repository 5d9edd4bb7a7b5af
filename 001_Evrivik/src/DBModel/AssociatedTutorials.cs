/*
 * Builds the tutorial dictionary on the first read of dicAssociatedTutorials and returns the same
 * cached instance after that.
 */
using System.Collections.Generic;
using Evrivik.RCTM.Social;

namespace DBModel
{
	/// <summary>
	/// The AssociatedTutorials table by tutorial sequence, read through GameDataManager on first use.
	/// </summary>
	public static class AssociatedTutorials
	{
		private const string AssociatedTutorialsTable = "AssociatedTutorials";

		private static Dictionary<int, Tutorial> associatedTutorials;

		public static Dictionary<int, Tutorial> dicAssociatedTutorials
		{
			get
			{
				if (associatedTutorials == null)
				{
					// Assigned before the read, so a null table still caches an empty dictionary
					// and the table is not read again.
					associatedTutorials = new Dictionary<int, Tutorial>();
					List<Tutorial> rows = GameDataManager.GetListFromDatabase<Tutorial>(AssociatedTutorialsTable);
					if (rows != null)
					{
						foreach (Tutorial row in rows)
						{
							associatedTutorials[row.id] = row;
						}
					}
				}
				return associatedTutorials;
			}
		}
	}
}
