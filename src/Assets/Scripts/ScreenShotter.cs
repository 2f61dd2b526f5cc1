/*
 * Captures the first numbered JPEG screenshot after ten seconds and one every two seconds after
 * that, with distinct file names.
 */
using UnityEngine;

public class ScreenShotter : MonoBehaviour
{
    private float shottimer = 10f;
    private int inc;

    void Start()
    {
        
    }

    void Update()
    {
            shottimer -= Time.deltaTime;

            if(shottimer < 0)
            {
                shottimer = 2f;
                ScreenCapture.CaptureScreenshot("ChoozySS_" + inc.ToString() + ".jpg");
                inc++;
            }
    }
}
