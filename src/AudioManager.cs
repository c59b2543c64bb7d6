/*
 * Holds the scene's music and sound-effect sources; Awake makes the latest awoken instance the
 * shared Instance, through which callers read or set each source's volume and play one-shot
 * effects.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("Sources")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource sfxSource;

    private void Awake()
    {
        Instance = this;
    }

    public float GetMusicVolume() => musicSource.volume;
    public void SetMusicVolume(float volume) => musicSource.volume = volume;
    public float GetSFXVolume() => sfxSource.volume;
    public void SetSFXVolume(float volume) => sfxSource.volume = volume;

    public void PlaySFX(AudioClip clip)
    {
        sfxSource.PlayOneShot(clip);
    }
}
