/*
 * Controls the bus engine sound: Awake registers the shared Instance, Pause and Resume hold and
 * continue the source, and FadeOut runs a coroutine that lowers its volume to zero.
 */
using System.Collections;
using UnityEngine;

public class BusAudioManager : MonoBehaviour
{
    public static BusAudioManager Instance { get; private set; }

    [Header("Sources")]
    [SerializeField] private AudioSource busSource;

    private void Awake()
    {
        Instance = this;
    }

    public void Pause() => busSource.Pause();
    public void Resume() => busSource.UnPause();

    public void FadeOut(float duration)
    {
        StartCoroutine(Fade(duration));
    }

    private IEnumerator Fade(float duration)
    {
        float from = busSource.volume;
        float elapsed = 0f;
        // With a duration of zero or less, the loop is skipped and the volume drops to zero at
        // once.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            busSource.volume = Mathf.Lerp(from, 0f, elapsed / duration);
            yield return null;
        }
        busSource.volume = 0f;
    }
}
