/*
 * Shows one floating text message at a time through a static entry point backed by the instance
 * registered in Awake. The coroutine fades the canvas group in over half a second, holds it for
 * one second, then fades it out over half a second. Throughout, the text drifts upward one unit
 * per second, and at the end it returns to its starting position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup cg;

    [SerializeField]
    private Text cgText;

    private static Popup instance;

    private static bool running;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        running = false;
        cg.alpha = 0f;
    }

    public static void runPopup(string pText, Color pColor)
    {
        // Calls made while a popup is running are dropped, not queued.
        if (running) return;
        instance.StartCoroutine(instance.runPopupSequence(pText, pColor));
        
    }

   

    private IEnumerator runPopupSequence(string pText, Color pColor)
    {
        Vector3 initpos = transform.position;
        cgText.text = pText;
        cgText.color = pColor;
        running = true;
        cg.alpha = 0f;
        while (cg.alpha < 1f)
        {
            yield return null;
            cg.alpha += Time.deltaTime * 2f;
            transform.position += Vector3.up * Time.deltaTime;
        }

        float timer = 1f;
        while(timer > 0f)
        {
            yield return null;
            timer -= Time.deltaTime;
            transform.position += Vector3.up * Time.deltaTime;
        }

        cg.alpha = 1f;
        while (cg.alpha > 0f)
        {
            yield return null;
            cg.alpha -= Time.deltaTime * 2f;
            transform.position += Vector3.up * Time.deltaTime;
        }

        cg.alpha = 0f;
        transform.position = initpos;
        running = false;
    }
}
