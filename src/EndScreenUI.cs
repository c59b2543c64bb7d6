/*
 * Shows the end-of-game panel when GameFlowManager reports a win or loss, with the result text set
 * from that flag. The panel then scrolls into place and audio fades out alongside it. After a
 * pause, the scene loads MainMenu_Rework. The scroll, audio fade and wait all run as coroutines
 * started from Show.
 */
using System.Collections;
using UnityEngine;
using TMPro;

// Attach this script to the EndScreen TMP object.
// Make sure the TMP object you want to animate is assigned to Panel Transform and Panel.
// When the scroll finishes, the script returns to the main menu.
internal class EndScreenUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject panel;
    [SerializeField] private Transform panelTransform;
    [SerializeField] private TextMeshProUGUI conditionTMP;

    [Header("Scroll Settings")]
    [SerializeField] private float startY = 900f;
    [SerializeField] private float endY = 450f;
    [SerializeField] private float scrollDuration = 8f;
    [SerializeField] private float lingerDuration = 5f;
    [SerializeField] private float silenceDuration = 2f;

    private void Awake()
    {
        // The handler is subscribed in Awake and removed in OnDestroy, so the static event never
        // calls a destroyed instance.
        GameFlowManager.OnGameEnded += Show;
    }

    private void OnDestroy()
    {
        GameFlowManager.OnGameEnded -= Show;
    }

    private void Show(bool playerWon)
    {
        conditionTMP.text = playerWon ? "Congrats, you won!" : "Aww, you lost!";
        panel.SetActive(true);
        StartCoroutine(ScrollThenReturn());
    }

    private IEnumerator ScrollThenReturn()
    {
        Vector3 pos = panelTransform.localPosition;
        pos.y = startY;
        panelTransform.localPosition = pos;

        // The fade runs in parallel with the scroll and spans scroll plus linger. With the
        // defaults of 8 + 5 s, volume reaches zero at 13 s, then silenceDuration adds 2 s before
        // the menu loads, for 15 s in all.
        StartCoroutine(FadeOutAudio(scrollDuration + lingerDuration,
            AudioManager.Instance.GetMusicVolume(), AudioManager.Instance.GetSFXVolume()));

        float elapsed = 0f;
        while (elapsed < scrollDuration)
        {
            elapsed += Time.deltaTime;
            // Clamping keeps the panel from overshooting endY on the last frame. With defaults, it
            // moves from 900 to 450 over 8 s.
            float t = Mathf.Clamp01(elapsed / scrollDuration);
            pos.y = Mathf.Lerp(startY, endY, t);
            panelTransform.localPosition = pos;
            yield return null;
        }

        pos.y = endY;
        panelTransform.localPosition = pos;

        yield return new WaitForSeconds(lingerDuration);

        // Let the song wind down before returning to menu
        yield return new WaitForSeconds(silenceDuration);

        SceneTransition.Instance.LoadScene("MainMenu_Rework");
    }

    private IEnumerator FadeOutAudio(float duration, float fromMusic, float fromSFX)
    {
        // Bus audio gets its own fade over the same duration, if that manager exists.
        BusAudioManager.Instance?.FadeOut(duration);
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            AudioManager.Instance.SetMusicVolume(Mathf.Lerp(fromMusic, 0f, t));
            AudioManager.Instance.SetSFXVolume(Mathf.Lerp(fromSFX, 0f, t));
            yield return null;
        }
        // Both volumes are pinned to zero once the loop ends, whatever the last lerp step left.
        AudioManager.Instance.SetMusicVolume(0f);
        AudioManager.Instance.SetSFXVolume(0f);
    }
}
