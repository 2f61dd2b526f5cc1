/*
 * Plays a small set of sound effects through one AudioSource from static calls. Start caches the
 * AudioSource and copies the clips set on the component into static fields, so the static play
 * methods rely on Start having run; each call swaps the clip and restarts the source, cutting off
 * whatever was playing.
 */
using UnityEngine;

public class A_AudioController : MonoBehaviour
{
    private static AudioSource voice;
    [SerializeField] private AudioClip ac_click;
    private static AudioClip ac_click_s;
    [SerializeField] private AudioClip ac_select;
    private static AudioClip ac_select_s;
    [SerializeField] private AudioClip ac_place;
    private static AudioClip ac_place_s;
    [SerializeField] private AudioClip ac_rotate;
    private static AudioClip ac_rotate_s;
    [SerializeField] private AudioClip ac_success;
    private static AudioClip ac_success_s;
    [SerializeField] private AudioClip ac_failure;
    private static AudioClip ac_failure_s;

    /// <summary>
    /// The static fields are shared, so any later instance's Start overwrites them with its own
    /// source and clips.
    /// </summary>
    private void Start()
    {
        voice = GetComponent<AudioSource>();

        ac_select_s = ac_select;
        ac_place_s = ac_place;
        ac_rotate_s = ac_rotate;
        ac_click_s = ac_click;
        ac_success_s = ac_success;
        ac_failure_s = ac_failure;
    }

    private void Update()
    {
        
    }

    /// <summary>
    /// Calls made before any instance has run Start find voice still unassigned.
    /// </summary>
    public static void playSelect() { voice.clip = ac_select_s; voice.Play(); }
    public static void playPlace() { voice.clip = ac_place_s; voice.Play(); }
    public static void playRotate() { voice.clip = ac_rotate_s; voice.Play(); }
    public static void playClick() { voice.clip = ac_click_s; voice.Play(); }
    public static void playSuccess() { voice.clip = ac_success_s; voice.Play(); }
    public static void playFailure() { voice.clip = ac_failure_s; voice.Play(); }
}
