using System.Collections;
using Copper.Utils;
using UnityEngine;

/// <summary>
/// Class for animating the tiles on a texture.
/// </summary>

class AnimateTiledTexture : MonoBehaviour
{
	const string TEXTURE_NAME = "_Illum_ST";
	//Columns and Rows of the texture
	[SerializeField] int columns = 2, rows = 2;
	
	//Total number of frames per seconds
	public float framesPerSecond = 10.0f;

	int index;
	IEnumerator updateCoroutine;
	Renderer[] allRenderers;
	int textureNameID;
	Vector4 size;
	MaterialPropertyBlock materialPropertyBlock;

	public void Initialize (MaterialPropertyBlock materialPropertyBlockEntity)
	{
		textureNameID = Shader.PropertyToID(TEXTURE_NAME);
		materialPropertyBlock = materialPropertyBlockEntity;
		// Each tile's share of the texture, e.g. 4 columns gives 0.25.
		size = new Vector4(1.0f / columns , 1.0f / rows,0, 0);
		allRenderers = GetComponentsInChildren<Renderer>();
		if (allRenderers == null || allRenderers.Length == 0)
		{
			allRenderers = new Renderer[1];
			allRenderers[0] = GetComponent<Renderer>();
		}
		materialPropertyBlock.SetVector(textureNameID, size);
		for (int i = 0; i < allRenderers.Length; i++)
		{
			allRenderers[i].SetPropertyBlock(materialPropertyBlock);
		}
		StartUpdatingTiling();
	}
	
	public void OnDestroy ()
	{
		StopUpdatingTiling();
	}

	public void StartUpdatingTiling ()
	{
		// This guard keeps a second coroutine from starting while one is running.
		if (updateCoroutine == null)
		{
			updateCoroutine = updateTiling();
			CoroutineRunner.RunCoroutine(updateCoroutine);
		}
	}
	
	//Stops the tiling animation.
	public void StopUpdatingTiling ()
	{
		if (updateCoroutine != null)
		{
			CoroutineRunner.StopCoroutine(updateCoroutine);
			updateCoroutine = null;
			if (materialPropertyBlock != null)
			{
				// Resets to the first tile's scale with zero offset.
				materialPropertyBlock.SetVector(textureNameID, size);
				for (int i = 0; i < allRenderers.Length; i++)
				{
					allRenderers[i].SetPropertyBlock(materialPropertyBlock);
				}
			}
		}
	}

	//Starts the tiling animation.
	IEnumerator updateTiling ()
	{
		// The frame rate is read once here, so changes only apply after the animation restarts.
		var waitForSecondsInstance = new WaitForSeconds(1f / framesPerSecond);
		while (materialPropertyBlock != null)
		{
			//Increment and reset the tile index
			index++;
			if (index >= rows * columns)
			{
				index = 0;
			}
			
			//Calculate index offset
			float columnOffset = index / columns;
			
			// Calculate index tiling offset, apply it, and wait for next tile
			var offset = new Vector4(size.x, size.y, (float)index / columns - columnOffset, columnOffset / rows);
			// The row is index / columns by integer division; for a 2x2 sheet at index 3 that is
			// row 1, giving tiling (0.5, 0.5) and offset (0.5, 0.5).
			materialPropertyBlock.SetVector(textureNameID, offset);
			for (int i = 0; i < allRenderers.Length; i++)
			{
				allRenderers[i].SetPropertyBlock(materialPropertyBlock);
			}
			
			yield return waitForSecondsInstance;
		}
	}
}
