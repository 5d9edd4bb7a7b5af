// Stand-in for the engine's post-processing stack (UnityEngine.PostProcessing): the camera behaviour and its profile, with no image effect.
namespace UnityEngine.PostProcessing
{
    /// <summary>The effect settings of a camera, loaded as an asset.</summary>
    public class PostProcessingProfile : ScriptableObject
    {
    }

    /// <summary>The camera component that applies a profile; here it keeps the profile and draws nothing.</summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public static class GraphicsUtils
    {
        /// <summary>Destroys an object that the stack created.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }
}
