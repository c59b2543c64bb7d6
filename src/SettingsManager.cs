/*
 * Links the music and effects volume sliders and the fullscreen toggle to the audio manager and
 * the screen mode. On each enable it loads the current values without raising change events, then
 * adds listeners. OnDisable removes those listeners, so reopening the panel never stacks duplicate
 * handlers. Back hides the object, which runs OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsManager : MonoBehaviour
{
    [Header("Sliders")]
    [SerializeField] private Slider musicSlider;
    [SerializeField] private Slider sfxSlider;

    [Header("Toggles")]
    [SerializeField] private Toggle fullscreenToggle;

    [Header("Buttons")]
    [SerializeField] private Button backButton;

    private void OnEnable()
    {
        if (AudioManager.Instance != null)
        {
            // SetValueWithoutNotify stops the loaded values from being sent straight back to the
            // audio manager.
            if (musicSlider != null)
                musicSlider.SetValueWithoutNotify(AudioManager.Instance.GetMusicVolume());
            if (sfxSlider != null)
                sfxSlider.SetValueWithoutNotify(AudioManager.Instance.GetSFXVolume());
        }

        if (fullscreenToggle != null)
            fullscreenToggle.SetIsOnWithoutNotify(Screen.fullScreen);

        // Added after the values are loaded, so only changes the player makes reach the handlers.
        if (musicSlider != null) musicSlider.onValueChanged.AddListener(OnMusicChanged);
        if (sfxSlider != null) sfxSlider.onValueChanged.AddListener(OnSFXChanged);
        if (fullscreenToggle != null) fullscreenToggle.onValueChanged.AddListener(OnFullscreenChanged);
        if (backButton != null) backButton.onClick.AddListener(Back);
    }

    private void OnDisable()
    {
        if (musicSlider != null) musicSlider.onValueChanged.RemoveListener(OnMusicChanged);
        if (sfxSlider != null) sfxSlider.onValueChanged.RemoveListener(OnSFXChanged);
        if (fullscreenToggle != null) fullscreenToggle.onValueChanged.RemoveListener(OnFullscreenChanged);
        if (backButton != null) backButton.onClick.RemoveListener(Back);
    }

    private void OnMusicChanged(float value)
    {
        // Without an audio manager, slider moves change only the slider.
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetMusicVolume(value);
    }

    private void OnSFXChanged(float value)
    {
        if (AudioManager.Instance != null)
            AudioManager.Instance.SetSFXVolume(value);
    }

    private void OnFullscreenChanged(bool value)
    {
        Screen.fullScreen = value;
    }

    public void Back()
    {
        gameObject.SetActive(false);
    }
}
