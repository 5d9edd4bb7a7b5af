using System;

namespace Copper.Utils
{
	/// <summary>
	/// Ids for views opened one at a time under an id of their own (dialogs).
	/// </summary>
	public static class UUID
	{
		public static int Get()
		{
			return Guid.NewGuid().GetHashCode();
		}
	}
}
