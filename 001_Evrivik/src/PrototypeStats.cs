/*
 * Shows smoothed frame time, frame rate and the device's graphics and system memory sizes in the
 * attached Text, smoothing every frame but rewriting the label about once per second.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class PrototypeStats : MonoBehaviour
{
    private const float UPDATE_TIMER = 1f;

    private float deltaTime;
    private float timer;

    private int graphicsMemorySize;
    private int systemMemorySize;

    private Text fpsText;

    void Awake()
    {
        timer = UPDATE_TIMER;

        graphicsMemorySize = SystemInfo.graphicsMemorySize;
        systemMemorySize = SystemInfo.systemMemorySize;

        fpsText = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame moves the average 10% toward the latest frame time, e.g. 0.016 becomes 0.017
        // after a 0.026 s frame.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        if (timer > 0f)
        {
            // Substract timer
            timer -= Time.deltaTime;
        }
        else
        {
            float ms = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;

            string text = string.Format("{0:0.0} ms ({1:0.} fps)", ms, fps);

            fpsText.text = text + " / VRAM: " + graphicsMemorySize + " Mb / Sys mem: " + systemMemorySize + " Mb";

            timer = UPDATE_TIMER;
        }
    }
}
