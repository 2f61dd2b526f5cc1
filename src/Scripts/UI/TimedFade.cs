/*
 * Fades out a canvas group and lowers its audio volume after delay seconds or on the first key
 * press, whichever comes first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TimedFade : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup cg;

    [SerializeField]
    private float delay = 5f;

    private bool finished;

    private AudioSource voice;

    private void Awake()
    {
        finished = false;
        voice = GetComponent<AudioSource>();
        voice.volume = 1f;
    }

    private void Update()
    {
        if(Input.anyKeyDown)
        {
            if (finished) return;
            // Cancels the pending timer so that two fades never run together.
            StopAllCoroutines();
            StartCoroutine(fadeOut());
        }
    }

    void Start()
    {
        StartCoroutine(timedRemove(delay));
    }

    private IEnumerator timedRemove(float t)
    {
        cg.alpha = 1f;
        yield return new WaitForSeconds(t);
        StartCoroutine(fadeOut());
    }

    private IEnumerator fadeOut()
    {
        finished = true;
        A_AudioController.playSelect();
        while(cg.alpha > 0f)
        {
            cg.alpha -= Time.deltaTime;
            // Volume ends near 0.2 rather than at silence.
            voice.volume = cg.alpha + 0.2f;
            yield return null;
        }
        cg.alpha = 0f;
        // Stops the hidden group from catching clicks.
        cg.blocksRaycasts = false;

    }
}
