using UnityEngine;

/// <summary>
/// A set of park tile textures (the regular one or a season's), loaded from the Resources folder.
/// </summary>
public class TexturePack : ScriptableObject
{
	[SerializeField] private Texture2D defaultTexture;

	public Texture2D GetDefaultTexture()
	{
		return defaultTexture;
	}
}
