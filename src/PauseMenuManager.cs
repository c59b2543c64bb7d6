/*
 * Pauses and resumes the game from Escape, Tab or P, or from UI buttons. Pausing stops game time,
 * shows the pause panel, frees the cursor and pauses bus audio. Resuming undoes each step and
 * locks the cursor again only when neither a dialogue nor the notebook is open. The class also
 * toggles a settings panel and returns to the main menu, through the scene transition when one
 * exists.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PauseMenuManager : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject pausePanel;
    [SerializeField] private GameObject settingsPanel;

    public static bool IsPaused { get; private set; }

    private void Start()
    {
        pausePanel.SetActive(false);
    }

    private void Update()
    {
        // Without a keyboard device, key polling is skipped, but the buttons still work.
        if (Keyboard.current == null)
        {
            return;
        }

        bool pausePressed = Keyboard.current.escapeKey.wasPressedThisFrame
            || Keyboard.current.tabKey.wasPressedThisFrame
            || Keyboard.current.pKey.wasPressedThisFrame;

        if (pausePressed)
        {
            TogglePause();
        }
    }

    public void TogglePause()
    {
        if (IsPaused) Resume();
        else Pause();
    }

    private void Pause()
    {
        IsPaused = true;
        // A time scale of 0 makes scaled deltaTime 0, which freezes time-driven movement such as
        // the notebook corners.
        Time.timeScale = 0f;
        pausePanel.SetActive(true);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        BusAudioManager.Instance?.Pause();
    }

    public void Resume()
    {
        IsPaused = false;
        Time.timeScale = 1f;
        pausePanel.SetActive(false);

        // Dialogue and the notebook both need a free cursor, so it stays unlocked if either is
        // still open.
        if (DialogueManager.IsDialogueActive || NotebookPanelUI.IsNotebookOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        BusAudioManager.Instance?.Resume();
    }

    public void ToggleSettings()
    {
        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    public void Back()
    {
        settingsPanel.SetActive(false);
    }

    public void QuitToMainMenu()
    {
        // IsPaused and the time scale outlive scene loads, so both are reset before leaving.
        IsPaused = false;
        Time.timeScale = 1f;
        if (SceneTransition.Instance != null)
            SceneTransition.Instance.LoadScene("MainMenu");
        else
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }
}
