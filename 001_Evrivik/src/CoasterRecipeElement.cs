/*
 * Puts a given sprite on a serialized Image; a null sprite leaves the current one unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoasterRecipeElement : MonoBehaviour
{
    [SerializeField]
    private Image image = null;

    public void AssignSprite(Sprite sprite)
    {
        if (sprite != null)
        {
            image.sprite = sprite;
        }
    }
}
