/*
 * Loops an image around its resting transform using absolute-cosine offsets on position, scale and
 * rotation, or by stepping through a list of positions. The first Update is skipped, and the
 * second records the base position, scale and rotation.
 */
using UnityEngine;

public class LoopAnim : MonoBehaviour
{
    public Transform image;
    public Vector3 positionDirection = Vector3.one;
    public float positionDistance;
    public float positionSpeed = 0.6f;
    public Vector3[] positionList;
    public float positionListSpeed = 0.6f;
    public Vector3 scaleDirection = Vector3.one;
    public float scaleDistance = 0.5f;
    public float scaleSpeed = 0.6f;
    public Vector3 rotationDirection = Vector3.forward;
    public float rotationDistance = 360f;
    public float rotationSpeed = 0.05f;
    private Vector3 iconPos;
    private Vector3 iconScl;
    private Quaternion iconRot;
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
                this.iconRot = this.image.transform.localRotation;
            }
            if (this.positionList != null && this.positionList.Length > 0)
            {
                // A non-empty list replaces the base position. The index is round(|speed·t/π|) mod
                // length, so speed 0.6 at t = 10 gives 1.91, which rounds to 2.
                this.iconPos = this.positionList[Mathf.RoundToInt(Mathf.Abs(this.positionListSpeed * Time.time / 3.14159274f)) % this.positionList.Length];
            }
            this.image.transform.localPosition = this.iconPos + this.positionDirection * Mathf.Abs(this.positionDistance * Mathf.Cos(this.positionSpeed * Time.time));
            this.image.transform.localScale = this.iconScl + this.scaleDirection * Mathf.Abs(this.scaleDistance * Mathf.Cos(this.scaleSpeed * Time.time));
            // A distance of exactly 360 makes a continuous spin: Repeat(0.05·t, 1) completes one
            // turn every 20 s. Any other value swings between 0 and that many degrees.
            if (this.rotationDistance == 360f)
            {
                this.image.transform.localRotation = this.iconRot * Quaternion.Euler(this.rotationDirection * Mathf.Abs(this.rotationDistance * Mathf.Repeat(this.rotationSpeed * Time.time, 1f)));
            }
            else
            {
                this.image.transform.localRotation = this.iconRot * Quaternion.Euler(this.rotationDirection * Mathf.Abs(this.rotationDistance * Mathf.Cos(this.rotationSpeed * Time.time)));
            }
            this.first = false;
        }
        this.init = false;
    }
}
