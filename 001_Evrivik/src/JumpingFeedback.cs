/*
 * Bounces an image upward and squashes it vertically in a loop. The first Update is skipped and
 * the second records the resting position and scale as the base.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpingFeedback : MonoBehaviour
{
    public Image image;
    private Vector3 iconPos;
    private Vector3 iconScl;
    private bool init = true;
    private bool first = true;

    public void Update()
    {
        if (!this.init)
        {
            if (this.first)
            {
                this.iconPos = this.image.transform.localPosition;
                this.iconScl = this.image.transform.localScale;
            }
            // |cos(5t)| repeats about every 0.63 s and peaks at 4.2 units up, while the vertical
            // scale shrinks by up to 0.1.
            this.image.transform.localPosition = this.iconPos + Vector3.up * Mathf.Abs(4.2f * Mathf.Cos(5f * Time.time));
            this.image.transform.localScale = this.iconScl + Vector3.up * -Mathf.Abs(0.1f * Mathf.Cos(5f * Time.time));
            this.first = false;
        }
        this.init = false;
    }
}
