using UnityEngine;

/// <summary>
/// Base of the landmark buildings placed in the park (casino, billboard, train station, mall...):
/// which landmark the building is, so that tutorials and markers can find it in the scene.
/// </summary>
public class LandmarkBuilding : MonoBehaviour
{
	public LandmarksIconMarkerManager.LandmarksMarker landmarkType;

	public LandmarkBuilding()
	{
	}

	/// <summary>
	/// Landmarks that listen to events register here; they call base.Start first.
	/// </summary>
	public virtual void Start()
	{
	}

	/// <summary>
	/// Landmarks unregister here; they call base.OnDestroy first.
	/// </summary>
	public virtual void OnDestroy()
	{
	}
}
