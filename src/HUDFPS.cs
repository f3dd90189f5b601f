using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    // It calculates frames/second over each updateInterval,
    // so the display does not keep changing wildly.
    //
    // It is also fairly accurate at very low FPS counts (<10).
    // We do this not by simply counting frames per interval, but
    // by accumulating FPS for each frame. This way we end up with
    // correct overall FPS even if the interval renders something like
    // 5.5 frames.

    public float updateInterval = 1.0f;
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval
    private string display = string.Empty;

    void Start()
    {
        timeleft = updateInterval;   
    }
    
    void OnGUI()
    {
        GUILayout.Label(display);
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        // Sums per-frame rates rather than counting frames. Dividing by frames gives the mean,
        // e.g. 30 and 60 FPS frames average 45. Scaling by timeScale makes the reading drop in
        // slow motion.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        // Interval ended - update GUI text and start new interval
        if( timeleft <= 0.0 )
        {
            float fps = accum / frames;
            BuildSettings.Load();
            display = "v";
            // The shown FPS is rounded up and capped at 60.
            display += BuildSettings.settings.versionNumber + " - FPS: " + Mathf.Min(Mathf.Ceil(fps), 60);
            if (gc.net != null && gc.net.IsClient) {
                // Ping() is in seconds, so it is scaled to whole milliseconds.
                display += " - Ping: " + Mathf.RoundToInt(gc.net.Ping() * 1000) + "ms";
            }
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
