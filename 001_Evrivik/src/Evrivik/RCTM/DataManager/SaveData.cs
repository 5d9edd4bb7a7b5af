using System;

using Evrivik.RCTM.Social;

namespace Evrivik.RCTM.DataManager
{

	/// <summary>
	/// Base for one saved file. S is the concrete subclass itself, so the static helpers can create
	/// and return the right type.
	/// </summary>
	[Serializable]
	public abstract class SaveData<T, S> where S : SaveData<T, S>, new()
	{
		public abstract string SAVE_PATH { get; }

		protected SaveData ()
		{

		}

		//if we want to save the file to playfab
		public virtual bool SaveToPlayfab
		{
			get { return false; }
		}

		//If we want this file to be saved to the cloud - default not
		public virtual bool IsPrivate
		{
			get { return true; }
		}

		//if we want this file to be shared to the world - default not
		public virtual bool IsShared
		{
			get { return false; }
		}

		/// <summary>
		/// Registers this file's SAVE_PATH as a public key. Nothing is registered when the path is
		/// null or empty.
		/// </summary>
		protected void AddAsPublicToServerSaveSystem()
		{
			string publicSaveKey = SAVE_PATH;
			if (!string.IsNullOrEmpty (publicSaveKey))
			{
				SocialPlatformsUtil.AddPublicKey(SAVE_PATH);
			}
		}

		protected abstract S CompileSaveData (T objectToSave);

		public virtual void Save ()
		{
            SaveManager.Save<T, S>(this);
		}

		public virtual void FriendlySave ()
		{
			SaveManager.SaveFriend<T,S>(this);
		}

		public void ResetSaveData ()
		{
			SaveManager.ResetSaveFile<T,S>(this);
		}

		/// <summary>
		/// Makes a new S and fills it, so S needs a parameterless constructor, which the new()
		/// constraint requires.
		/// </summary>
		public static S CreateSaveDataObject (T objectToSave)
		{
			return new S().CompileSaveData(objectToSave);
		}

		public void FillSaveDataObject (T objectToSave)
		{
			// The returned object is discarded, and this instance is filled in place.
			CompileSaveData (objectToSave);
		}

		public static S LoadSaveData (bool isFriendly = false, string path = null)
		{
			return SaveManager.Load<T, S> (isFriendly, path);
		}
	}
}
