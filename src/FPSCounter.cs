/*
 * Shows two frame-time figures every frame from unscaled time: a running average since the last
 * ResetCounter, and a smoothed current frame time.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    public Text fpsText;

    private float totalDeltaTime = 0;
    private float frameDeltaTime;
    private float avgMSec, avgFps, frameMSec, frameFps;

    private int frameCount;
    private string text; 
    private StringBuilder stringBuilder;
    
    private void Update()
    {
        frameCount += 1;
        totalDeltaTime += Time.unscaledDeltaTime;
        // Exponential moving average weighting each new frame 10%: a 16 ms smoothed value and a 26
        // ms frame give 17 ms.
        frameDeltaTime += ((Time.unscaledDeltaTime - frameDeltaTime) * 0.1f);
        
        avgMSec = totalDeltaTime / frameCount * 1000;
        avgFps = 1f / (totalDeltaTime/ frameCount);
        frameMSec = frameDeltaTime * 1000;
        frameFps = 1f / frameDeltaTime;
        
        // The 0. format rounds fps to a whole number.
        stringBuilder = new StringBuilder().AppendFormat("Avg: {0:0.0} ms ({1:0.} fps)" + "\n" + "Frame: {2:0.0} ms ({3:0.} fps)", avgMSec, avgFps, frameMSec, frameFps);
        
        fpsText.text = stringBuilder.ToString();
    }
    
    public void ResetCounter()
    {
        frameCount = 0;
        totalDeltaTime = 0;
        frameDeltaTime = 0;
    }
}
