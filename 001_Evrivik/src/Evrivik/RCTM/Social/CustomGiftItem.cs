using System;

namespace Evrivik.RCTM.Social {

	/// <summary>
	/// Represents Item in Gift 
	/// </summary>
	[Serializable]
	public class CustomGiftItem {

		/// <summary>
		/// Card Id
		/// </summary>
		public string cardId; 

		/// <summary>
		/// Card level
		/// </summary>
		public int cardLevel;

		/// <summary>
		/// Card amount
		/// </summary>
		public int cardAmount;
	}
}
