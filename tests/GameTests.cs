/*
 * Plays the bus scene through BusScene.Perform with text actions such as talk, click, press, set
 * and wait, then checks the scene's objects, texts and static state. Helpers find objects by name
 * in GameObject.All, and Log captures what the game prints by swapping Console.Out while the
 * actions run.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The scripts keep static state (pause, notebook, dialogue, the game's end, the scene's objects).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game on the bus and plays it through the start's own input, as the player does.
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test begins from a freshly loaded bus
    /// scene.
    /// </summary>
    public GameTests() => BusScene.Load();

    // A test that stops half-way must not leave the notebook open or the game paused for the next.
    public void Dispose()
    {
        NotebookPanelUI.Instance.Close();
        // The pause menu is only resumed when paused, so a test that never paused calls nothing on
        // it.
        if (PauseMenuManager.IsPaused) Find("PauseMenu").GetComponent<PauseMenuManager>().Resume();
    }

    private static void Play(params string[] actions)
    {
        foreach (var action in actions) BusScene.Perform(action);
    }

    // What the game logs while the actions are played.
    private static string Log(params string[] actions)
    {
        var log = new StringWriter();
        var standardOutput = Console.Out;
        Console.SetOut(log);
        try { Play(actions); }
        finally { Console.SetOut(standardOutput); }
        return log.ToString();
    }

    /// <summary>
    /// First throws when no object has the name, so a misspelt name fails the test instead of
    /// giving null.
    /// </summary>
    private static GameObject Find(string name) => GameObject.All.First(g => g.name == name);
    /// <summary>
    /// Uses activeInHierarchy, not activeSelf, so an object counts as shown only while its parents
    /// are active too.
    /// </summary>
    private static bool Shown(string name) => Find(name).activeInHierarchy;
    private static string Text(string name) => Find(name).GetComponent<TextMeshProUGUI>().text;
    private static PassengerData Pass(string name) => Passenger(name).Data;
    /// <summary>
    /// Searches everyone who boarded, so it still finds a passenger after removal has deactivated
    /// them.
    /// </summary>
    private static Passenger Passenger(string name) =>
        PassengerManager.Instance.Passengers.First(p => p.Data.DisplayName == name);

    [Fact]
    public void PauseMenuButtonPlaysItsClickOnTheSfxSource()
    {
        Assert.Contains("[Audio] SFX plays Click", Log("press escape", "click Resume"));
    }

    [Fact]
    public void SettingsShowTheVolumesAndSetThemAndFullscreen()
    {
        // The volume is set before settings open, so reading 0.8 from the slider shows that the
        // panel picks up the current volume.
        AudioManager.Instance.SetMusicVolume(0.8f);
        Play("press escape", "click Settings");
        Assert.Equal(0.8f, Find("MusicVolume").GetComponent<Slider>().value);

        // Each set moves a named slider or toggle, and the asserts check that the change reached
        // AudioManager and Screen.
        Play("set MusicVolume 0.3", "set SFXVolume 0.6", "set Fullscreen off");
        Assert.Equal(0.3f, AudioManager.Instance.GetMusicVolume());
        Assert.Equal(0.6f, AudioManager.Instance.GetSFXVolume());
        Assert.False(Screen.fullScreen);

        Play("click Back");
        Assert.False(Shown("SettingsPanel"));
    }

    [Fact]
    public void PauseStopsTimeAndResumeOrQuitEndsIt()
    {
        // Tab pauses as escape does, and the pause must freeze time, free the cursor and log the
        // engine pausing.
        string log = Log("press tab");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Shown("PausePanel"));
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Contains("BusEngine paused", log);

        Play("click Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("PausePanel"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // P is a third pause key, and quitting from the pause must load MainMenu, clear the pause
        // and restore timeScale to 1.
        Play("press p", "click Quit");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(PauseMenuManager.IsPaused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void DialogueTypesOutFollowsAChoiceAndContinueEndsIt()
    {
        // Waiting 0.1 s catches the greeting mid-typing, and a bare click then completes the line
        // instead of advancing.
        Play("talk Mira", "wait 0.1");
        string typed = Text("DialogueText");
        Play("click");
        string said = Text("DialogueText");
        Assert.Contains(said, new[] { "Hi, I'm Mira. Here's my pass.", "Mira. Long ride, huh?", "Evening. Mira, at your service." });
        // The typed text must be a non-empty, shorter prefix of the full line.
        Assert.True(typed.Length > 0 && typed.Length < said.Length && said.StartsWith(typed));

        // Waiting 2 s lets the answer finish typing before its text is compared.
        Play("click Where are you headed?", "wait 2");
        Assert.Equal("To Old Town, of course.", Text("DialogueText"));

        Play("click ContinueButton");
        Assert.False(DialogueManager.IsDialogueActive);
        Assert.False(Shown("DialoguePanel"));
    }

    [Fact]
    public void PassIsInspectedAndStampedAndADeniedPassengerLeaves()
    {
        // Stamping from the dialogue sets the pass, shows the approved stamp and hides the pass
        // icon.
        Play("talk Mira", "click Approve");
        Assert.Equal(StampType.Approved, Pass("Mira").Stamp);
        Assert.True(Shown("ApprovedStamp"));
        Assert.False(Shown("MiraPassIcon"));

        // Mira's dialogue is closed with her farewell choice first, and the final wait lets Grub's
        // pass finish expanding.
        Play("click", "click Have a nice trip.", "talk Grub", "click InspectPass", "wait 1");
        Assert.True(PassInspectionPanelUI.Instance.IsExpanded);
        Assert.Equal("Toadd", Text("PassSpecies"));
        Assert.Equal("DesertPass", Find("PassBackground").GetComponent<Image>().sprite.name);

        // Denial is not immediate: after the wait and a click Grub protests while still aboard,
        // and only the next click removes them.
        Play("click Deny", "wait 3", "click");
        Assert.Equal("Fine, I'm getting off!", Text("DialogueText"));
        Assert.Contains(Passenger("Grub"), PassengerManager.Instance.GetActivePassengers());
        Play("click");
        Assert.Equal(StampType.Denied, Pass("Grub").Stamp);
        Assert.DoesNotContain(Passenger("Grub"), PassengerManager.Instance.GetActivePassengers());
        // Removal deactivates the passenger's object, so PassengerGrub is no longer shown.
        Assert.False(Shown("PassengerGrub"));
    }

    [Fact]
    public void NotebookTurnsToTheChecklistWhereASuspectIsMarked()
    {
        Play("click NotebookButton");
        Assert.True(Shown("Cover"));
        Assert.Equal("FrontCover", Find("Cover").GetComponent<Image>().sprite.name);

        // The cover's right corner opens the inner pages, and the inner right corner turns to the
        // checklist.
        Play("click CoverRightCorner", "click InnerRightCorner");
        Assert.True(Shown("Checklist"));
        var entries = GameObject.All.Where(g => g.name == "ChecklistEntry(Clone)");
        // One cloned entry per passenger, in this order.
        Assert.Equal(new[] { "Mira", "Grub" }, entries.Select(e => e.GetComponentInChildren<TextMeshProUGUI>().text));

        // Clicking a name marks only that passenger.
        Play("click Grub");
        Assert.True(NotebookPanelUI.Instance.IsMarked(Passenger("Grub")));
        Assert.False(NotebookPanelUI.Instance.IsMarked(Passenger("Mira")));

        // Closing and reopening keeps the page the notebook was on.
        Play("click CloseNotebook", "click NotebookButton");
        Assert.True(Shown("Checklist"));

        BusScene.Load();   // the scene reloads while the notebook is open
        // After the reload, the button must still show the panel.
        Play("click NotebookButton");
        Assert.True(Shown("NotebookPanel"));
    }

    [Theory]
    [InlineData("Approve", "Deny", "Congrats, you won!")]
    [InlineData("Deny", "Approve", "Aww, you lost!")]
    public void EndScreenSaysWhetherTheStampsWereRightThenReturnsToTheMenu(string mira, string grub, string verdict)
    {
        // The end panel stays hidden while one pass is unstamped.
        Stamp("Mira", mira);
        Assert.False(Shown("EndPanel"));
        Stamp("Grub", grub);
        // The short wait lets an Update run, where GameFlowManager sees every pass stamped and no
        // dialogue open.
        Play("wait 0.1");
        Assert.True(Shown("EndPanel"));
        // Approving Mira and denying Grub wins, and the reverse loses, which matches
        // GameFlowManager's forgery rule.
        Assert.Equal(verdict, Text("ConditionText"));

        // After 14 s the scene is still Bus, and by 16 s it has moved to MainMenu_Rework.
        Play("wait 14");
        Assert.Equal("Bus", SceneManager.GetActiveScene().name);
        Play("wait 2");
        Assert.Equal("MainMenu_Rework", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// A denial needs the wait and two clicks, for the protest and the exit, while an approval
    /// needs a click and the farewell choice.
    /// </summary>
    private static void Stamp(string name, string stamp)
    {
        Play("talk " + name, "click " + stamp);
        if (stamp == "Deny") Play("wait 3", "click", "click");
        else Play("click", "click Have a nice trip.");
    }

    // ─────────────────────────── THE RULES THE JOBS REST ON ───────────────────────────

    [Fact]
    public void NotebookPagesStopAtTheCovers()
    {
        // On the front cover nothing lies behind, so both left corners stay hidden.
        Play("click NotebookButton");
        Assert.False(Shown("InnerLeftCorner"));
        Assert.False(Shown("BackCoverLeftCorner"));

        // Three turns from the inner pages reach the back cover, where both right corners hide.
        Play("click CoverRightCorner", "click InnerRightCorner", "click InnerRightCorner", "click InnerRightCorner");
        Assert.True(Shown("BackCover"));
        Assert.False(Shown("InnerRightCorner"));
        Assert.False(Shown("CoverRightCorner"));

        // Turning back from the back cover lands on the checklist.
        Play("click BackCoverLeftCorner");
        Assert.True(Shown("Checklist"));
    }

    [Fact]
    public void AStampedPassStaysStamped()
    {
        // A second stamp after the first is ignored.
        Play("talk Mira", "click Approve", "click Deny");
        Assert.Equal(StampType.Approved, Pass("Mira").Stamp);
        Assert.False(Shown("DeniedStamp"));

        Play("click", "click Have a nice trip.", "talk Mira");
        Assert.True(Shown("ApprovedStamp"));
        // Reopening Mira's dialogue shows the existing stamp, with Deny disabled.
        Assert.False(Find("Deny").GetComponent<Button>().interactable);
    }

    [Fact]
    public void ClicksWaitForChoicesAndThePassAndCollapseTheExpandedPass()
    {
        // The second click does not end the dialogue while the two choice buttons are waiting.
        Play("talk Mira", "click", "click");
        Assert.True(DialogueManager.IsDialogueActive);
        Assert.Equal(2, GameObject.All.Count(g => g.name == "ChoiceButton(Clone)"));

        // A click while the pass is expanding is ignored, and the dialogue stays open.
        Play("click Where are you headed?", "wait 2", "click InspectPass", "click");
        Assert.True(DialogueManager.IsDialogueActive);

        // Once the pass is expanded, a click collapses it instead of advancing, and a second later
        // InspectPass is shown again.
        Play("wait 1", "click");
        Assert.True(DialogueManager.IsDialogueActive);
        Play("wait 1");
        Assert.False(PassInspectionPanelUI.Instance.IsExpanded);
        Assert.True(Shown("InspectPass"));
    }

    [Fact]
    public void ResumeKeepsTheCursorFreeWhileADialogueOrTheNotebookIsOpen()
    {
        // Resuming during a dialogue leaves the cursor unlocked, whereas a plain resume locks it.
        Play("talk Mira", "press escape", "click Resume");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // The same holds while the notebook is open.
        Play("click", "click Have a nice trip.", "click NotebookButton", "press escape", "click Resume");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
    }
}
