/*
 * Makes an Image and/or Text pulse between color1 and color2. When a material is assigned, that
 * material is put on the Image while the component is enabled instead, and the Image's original
 * material comes back on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorSwapper : MonoBehaviour
{
    public Image image;
    public Text text;

    public Color color1;
    public Color color2;

    public float speed;

    public Material colorSwapperMaterial;

    private Material defaultMaterial;

    private void Awake()
    {
        // Components are looked up only when neither field was assigned in the Inspector.
        if (!image && !text)
        {
            image = GetComponent<Image>();
            text = GetComponent<Text>();
        }

        if (image)
            defaultMaterial = image.material;
    }

    private void Update()
    {
        if (image && !colorSwapperMaterial)
        {            
            // PingPong of speed times time bounces between 0 and 1. With speed 0.5 it takes 2
            // seconds to go from color1 to color2 and 2 more to come back.
            image.color = Color.Lerp(color1, color2, Mathf.PingPong(speed * Time.time, 1));
        }
        if (text)
        {
            text.color = Color.Lerp(color1, color2, Mathf.PingPong(speed * Time.time, 1));
        }
    }

    private void OnEnable()
    {
        if (image && colorSwapperMaterial)
        {
            image.material = colorSwapperMaterial;
        }
    }

    private void OnDisable()
    {
        if (image)
        {
            if (colorSwapperMaterial)
            {
                image.material = defaultMaterial;
            }
            else
            {
                // Without a material, disabling leaves the Image and Text on color1, not on
                // whatever shade the pulse had reached.
                image.color = color1;
            }
        }
        if (text)
        {
            text.color = color1;
        }
    }
}
