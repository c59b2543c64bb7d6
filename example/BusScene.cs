// The start does Unity's part: it builds the bus scene in code as the scene file would, runs its frames and hands it
// the player's input. Art and sounds are blank placeholders: named Sprite and AudioClip objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class BusScene
{
    /// <summary>
    /// Sixty frames a game second; Perform's wait turns seconds into frames with it, so wait 0.5
    /// gives 0.5 × 60 = 30 frames.
    /// </summary>
    public const float FrameLength = 1f / 60f;

    /// <summary>
    /// Inactive root for the template objects, the choice button and the checklist entry, kept
    /// apart from the Bus tree so they never show or wake; Find can still reach them by name, but
    /// click, hover and leave turn them down because they are not active.
    /// </summary>
    private static Transform prefabs;

    /// <summary>Starts the game on the bus: the scene's objects, awake, enabled and started.</summary>
    public static void Load()
    {
        // Here loading destroys every live root object first, so all that follows is made after
        // the clear and is kept.
        SceneManager.LoadScene("Bus");
        // Runs, with no arguments, each static method of the game's assembly that carries
        // RuntimeInitializeOnLoadMethod, before any scene object exists.
        foreach (var method in typeof(NotebookPanelUI).Assembly.GetTypes()
                     .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
            method.Invoke(null, null);

        // Built inactive so that nothing made under it gets Awake while its serialized fields are
        // still empty; the SetActive(true) at the end wakes the whole tree once every field is
        // set.
        var root = new GameObject("Bus", typeof(RectTransform));
        root.SetActive(false);
        var scene = root.transform;
        prefabs = Make("Prefabs", null).transform;
        prefabs.gameObject.SetActive(false);

        var audio = Make<AudioManager>("AudioManager", scene);
        Set(audio, "musicSource", Make<AudioSource>("Music", audio.transform), "sfxSource", Make<AudioSource>("SFX", audio.transform));
        var busAudio = Make<BusAudioManager>("BusAudio", scene);
        Set(busAudio, "busSource", Make<AudioSource>("BusEngine", busAudio.transform));
        Make<SceneTransition>("SceneTransition", scene);
        Set(Make<GameFlowManager>("GameFlow", scene), "currentBiome",
            new BiomeData { name = "Desert", busPassTexture = Art("DesertPass") });
        Make<DialogueManager>("DialogueManager", scene);
        var passengers = Make<PassengerManager>("Passengers", scene);
        // By GameFlowManager's rule, winning needs Mira approved, since her pass has no
        // misspelling, and Grub denied, since his pass reads Toadd for the species Toad.
        Set(passengers, "passengers", new List<Passenger>
        {
            Passenger(passengers.transform, "Mira", "Cat", null, "Old Town", null, "P-1042"),
            Passenger(passengers.transform, "Grub", "Toad", "Toadd", "Harbor", null, "P-2231"),
        });
        Make<EventSystem>("EventSystem", scene);

        // Each builder creates one UI script under the scene root and fills its serialized fields
        // with the objects it makes.
        BuildDialoguePanel(scene);
        BuildPassInspection(scene);
        BuildNotebook(scene);
        BuildPauseMenu(scene);

        var endScreen = Make<EndScreenUI>("EndScreen", scene);
        var endPanel = Make("EndPanel", endScreen.transform);
        Set(endScreen, "panel", endPanel, "panelTransform", endPanel.transform,
            "conditionTMP", Make<TextMeshProUGUI>("ConditionText", endPanel.transform));
        // Hidden while the root is still inactive, so nothing on the end panel wakes when the root
        // is activated; it wakes only when something later shows it.
        endPanel.SetActive(false);

        // Activation wakes objects in hierarchy order, each object's scripts (Awake, then
        // OnEnable) before its children; the frame that follows calls every pending Start before
        // any Update, so Start methods can use the Instance values set in Awake.
        root.SetActive(true);
        PlayerLoop.RunFrame(FrameLength);
    }

    /// <summary>
    /// Makes one passenger: a data asset with art named after the passenger (Mira gets
    /// MiraPortrait, MiraPhoto and MiraSketch), an opening node with three greetings and two
    /// choices, a one-line ejection node and a pass icon child.
    /// </summary>
    private static Passenger Passenger(Transform parent, string name, string species, string misspelledSpecies,
        string destination, string misspelledDestination, string passId)
    {
        // displayName is private in PassengerData, so it is filled through Set after the
        // initializer has set the public fields.
        var data = Set(new PassengerData
        {
            name = name, species = species, misspelledSpecies = misspelledSpecies, destination = destination,
            misspelledDestination = misspelledDestination, passId = passId,
            portraitSprite = Art(name + "Portrait"), passPhoto = Art(name + "Photo"), sketch = Art(name + "Sketch"),
        }, "displayName", name);
        var destinationNode = Node($"To {destination}, of course.");
        var opening = Node($"Hi, I'm {name}. Here's my pass.", $"{name}. Long ride, huh?", $"Evening. {name}, at your service.");
        opening.choices.Add(new DialogueChoice { choiceText = "Where are you headed?", nextNode = destinationNode });
        // This choice has no next node, which DialogueManager treats as the end of the
        // conversation.
        opening.choices.Add(new DialogueChoice { choiceText = "Have a nice trip." });

        var passenger = Make<Passenger>("Passenger" + name, parent);
        return Set(passenger, "data", data, "openingNode", opening, "ejectionNode", Node("Fine, I'm getting off!"),
            "busPassIcon", Make(name + "PassIcon", passenger.transform));
    }

    /// <summary>
    /// A node with the given lines and no choices, which the player clicks past.
    /// </summary>
    private static DialogueNodeData Node(params string[] texts) => new() { dialogueTexts = texts.ToList() };

    private static void BuildDialoguePanel(Transform scene)
    {
        var panel = Make<DialoguePanelUI>("DialoguePanel", scene);
        var p = panel.transform;
        var background = Make("DialogueBackground", p);
        var nameRoot = Make("NameRoot", p);
        // The choice button template sits under the inactive prefabs root; its Label child carries
        // the words by which Find can locate a shown choice button.
        var choiceButton = Make<Button>("ChoiceButton", prefabs);
        Make<TextMeshProUGUI>("Label", choiceButton.transform);
        var inspect = Make<Button>("InspectPass", p);
        Set(panel, "passengerNameRoot", nameRoot, "passengerNameText", Make<TextMeshProUGUI>("SpeakerName", nameRoot.transform),
            "passengerPortrait", Make<Image>("Portrait", p), "dialogueText", Make<TextMeshProUGUI>("DialogueText", p),
            "choiceButtonPrefab", choiceButton.gameObject, "choiceButtonContainer", Make("Choices", p).transform,
            "continueButton", Make<Button>("ContinueButton", p), "inspectPassButton", inspect,
            "earPhoneRect", Make<RectTransform>("Earphone", p), "dialogueBackground", background,
            "inspectPassRect", inspect.GetComponent<RectTransform>());
    }

    private static void BuildPassInspection(Transform scene)
    {
        var inspection = Make<PassInspectionPanelUI>("PassInspection", scene);
        var pass = Make("PassPanel", inspection.transform);
        var p = pass.transform;
        Set(inspection, "passPhotoImage", Make<Image>("PassPhoto", p), "nameText", Make<TextMeshProUGUI>("PassName", p),
            "speciesText", Make<TextMeshProUGUI>("PassSpecies", p), "passIdText", Make<TextMeshProUGUI>("PassId", p),
            "destinationText", Make<TextMeshProUGUI>("PassDestination", p), "passBackgroundImage", Make<Image>("PassBackground", p),
            "passPanel", pass, "approvedButton", Make<Button>("Approve", p), "deniedButton", Make<Button>("Deny", p),
            "approvedStamp", Make<Image>("ApprovedStamp", p), "deniedStamp", Make<Image>("DeniedStamp", p));
    }

    private static void BuildNotebook(Transform scene)
    {
        var notebook = Make<NotebookPanelUI>("Notebook", scene);
        var panel = Make("NotebookPanel", notebook.transform);
        var n = panel.transform;
        var pages = Make<RectTransform>("Pages", n);
        var checklist = Make("Checklist", n);
        var entry = Make<Toggle>("ChecklistEntry", prefabs);
        Make<TextMeshProUGUI>("Label", entry.transform);
        Make<Image>("Sketch", entry.transform);
        Set(notebook, "notebookPanel", panel, "leftPageImage", Make<Image>("LeftPage", pages),
            "rightPageImage", Make<Image>("RightPage", pages), "pagesContainer", pages,
            "coverImage", Make<Image>("Cover", n), "backCoverImage", Make<Image>("BackCover", n),
            "pageSprites", new List<Sprite> { Art("Page1"), Art("Page2"), Art("Page3"), Art("ChecklistPage") },
            "frontCoverSprite", Art("FrontCover"), "backCoverSprite", Art("BackCoverArt"),
            "coverRightCorner", Corner("CoverRightCorner", n), "innerRightCorner", Corner("InnerRightCorner", n),
            "innerLeftCorner", Corner("InnerLeftCorner", n), "backCoverLeftCorner", Corner("BackCoverLeftCorner", n),
            "cornerSprite", Art("Corner"), "cornerHoverSprite", Art("CornerHover"),
            "cornerLeftSprite", Art("CornerLeft"), "cornerLeftHoverSprite", Art("CornerLeftHover"),
            "checklistOverlay", checklist, "checklistEntryContainer", Make("Entries", checklist.transform).transform,
            "checklistEntryPrefab", entry.gameObject);
        // The HUD is a sibling of the notebook under the scene root; its button and the close
        // button call the notebook's Open and Close through onClick.
        Make<Button>("NotebookButton", Make("HUD", scene).transform).onClick.AddListener(notebook.Open);
        Make<Button>("CloseNotebook", n).onClick.AddListener(notebook.Close);
    }

    /// <summary>
    /// The cast holds because Make gives every object a RectTransform.
    /// </summary>
    private static RectTransform Corner(string name, Transform parent) => (RectTransform)Make<Image>(name, parent).transform;

    private static void BuildPauseMenu(Transform scene)
    {
        var pause = Make<PauseMenuManager>("PauseMenu", scene);
        var panel = Make("PausePanel", pause.transform);
        // One click clip is shared by the UIButtonSound of all three pause buttons.
        var click = new AudioClip { name = "Click" };
        // Each name is also the button's object name, so click Resume, click Settings and click
        // Quit find these buttons by name and invoke the paired action.
        var buttons = new (string, UnityAction)[] { ("Resume", pause.Resume), ("Settings", pause.ToggleSettings), ("Quit", pause.QuitToMainMenu) };
        foreach (var (name, action) in buttons)
        {
            var button = Make<Button>(name, panel.transform);
            button.onClick.AddListener(action);
            Set(button.gameObject.AddComponent<UIButtonSound>(), "clickSound", click);
        }

        var settings = Make<SettingsManager>("SettingsPanel", panel.transform);
        var s = settings.transform;
        Set(settings, "musicSlider", Make<Slider>("MusicVolume", s), "sfxSlider", Make<Slider>("SFXVolume", s),
            "fullscreenToggle", Make<Toggle>("Fullscreen", s), "backButton", Make<Button>("Back", s));
        // Turned off before the root wakes, so the SettingsManager gets no Awake until the
        // settings panel is first shown.
        settings.gameObject.SetActive(false);
        Set(pause, "pausePanel", panel, "settingsPanel", settings.gameObject);
    }

    /// <summary>
    /// A named placeholder; Show prints the name of an Image's sprite, so these names are what the
    /// output shows.
    /// </summary>
    private static Sprite Art(string name) => new() { name = name };

    /// <summary>
    /// Each object is built with a RectTransform; under an inactive parent, nothing added to it
    /// wakes yet.
    /// </summary>
    private static GameObject Make(string name, Transform parent)
    {
        var gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.transform.parent = parent;
        return gameObject;
    }

    private static T Make<T>(string name, Transform parent) where T : Component
    {
        var gameObject = Make(name, parent);
        // Reuses a component the object already has, which is how Make<RectTransform> returns the
        // built-in transform instead of adding a second one.
        return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }

    /// <summary>Sets serialized fields as the scene file would, from pairs of a field's name and its value.</summary>
    private static T Set<T>(T target, params object[] fields) where T : UnityEngine.Object
    {
        // Fields are found on the runtime type, public or private; a name the type lacks gives
        // null from GetField and the call throws, as does an odd count of arguments.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, fields[i + 1]);
        return target;
    }

    // ─────────────────────────── THE PLAYER'S INPUT ───────────────────────────

    /// <summary>Delivers one action of the player, then runs a frame; an unknown action is said and skipped.</summary>
    public static void Perform(string line)
    {
        // Splitting at the first space keeps the rest as one argument: set MusicVolume 0.5 gives
        // the verb set and the argument MusicVolume 0.5, which Deliver splits again at its last
        // space.
        string[] words = line.Trim().Split(' ', 2);
        // A blank line is ignored without running a frame.
        if (words[0] == "") return;
        string argument = words.Length > 1 ? words[1].Trim() : "";
        int frames = Deliver(words[0], argument);
        // An unknown action runs no frame, so game time does not move for it.
        if (frames == 0) Console.Error.WriteLine($"skipped: {line.Trim()}");
        for (int i = 0; i < frames; i++) PlayerLoop.RunFrame(FrameLength);
    }

    // The number of frames to run; 0 where the action is unknown.
    private static int Deliver(string verb, string argument)
    {
        // A click with no name presses the left button with the pointer over no object; the press
        // lasts this one frame, since RunFrame clears presses at its end.
        if (verb == "click" && argument == "")
        {
            EventSystem.current.pointerOver = null;
            Mouse.current.leftButton.Press();
            return 1;
        }
        if (verb == "talk")
        {
            // Looks only among the active passengers, by display name, as in talk Mira; no match
            // gives 0 and the line is reported as skipped.
            var passenger = PassengerManager.Instance.GetActivePassengers().Find(p => p.Data.DisplayName == argument);
            passenger?.StartDialogue();
            return passenger != null ? 1 : 0;
        }
        if (verb == "press")
        {
            // Only these three keys are known; any other name gives null and so 0.
            var key = argument switch
            {
                "escape" => Keyboard.current.escapeKey,
                "tab" => Keyboard.current.tabKey,
                "p" => Keyboard.current.pKey,
                _ => null,
            };
            key?.Press();
            return key != null ? 1 : 0;
        }
        // Rounded to whole frames, with at least one: wait 0.5 gives 30 frames, and wait 0.001 or
        // a negative time gives 1; text that is not a number gives 0.
        if (verb == "wait")
            return float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)
                ? Math.Max(1, (int)Math.Round(seconds / FrameLength)) : 0;

        string value = null;
        // For set, the last word is the value and the rest names the control, so set Fullscreen
        // off gives Fullscreen and off; with no space, cut is -1, value stays null and SetControl
        // refuses it.
        if (verb == "set" && argument.LastIndexOf(' ') is var cut and > 0)
        {
            value = argument[(cut + 1)..];
            argument = argument[..cut];
        }
        // Find tries an exact object name first, shown or hidden, taking the earliest created
        // among duplicates; otherwise it takes a shown label with that exact text whose parent has
        // a Button or Toggle, so a choice can be clicked by its words.
        var target = Find(argument);
        if (target == null) return 0;
        switch (verb)
        {
            // show and set come before the visibility check, so they also work on hidden objects.
            case "show":
                Show(argument, target);
                return 1;
            case "set":
                return SetControl(target, value) ? 1 : 0;
        }
        if (!target.activeInHierarchy) return 0;   // the player can't point at what isn't shown
        var trigger = target.GetComponent<EventTrigger>();
        switch (verb)
        {
            // Sets the pointer target and presses the mouse, then does what the control itself
            // does: a Button's onClick only while interactable, a Toggle flips, and an
            // EventTrigger gets PointerClick; all of this happens before the frame runs.
            case "click":
                EventSystem.current.pointerOver = target;
                Mouse.current.leftButton.Press();
                var button = target.GetComponent<Button>();
                if (button != null && button.interactable) button.onClick.Invoke();
                var toggle = target.GetComponent<Toggle>();
                if (toggle != null) toggle.isOn = !toggle.isOn;
                trigger?.Execute(EventTriggerType.PointerClick, new BaseEventData());
                return 1;
            // Hover and leave only move the pointer target and send PointerEnter or PointerExit to
            // an EventTrigger; they press nothing.
            case "hover":
                EventSystem.current.pointerOver = target;
                trigger?.Execute(EventTriggerType.PointerEnter, new BaseEventData());
                return 1;
            case "leave":
                EventSystem.current.pointerOver = null;
                trigger?.Execute(EventTriggerType.PointerExit, new BaseEventData());
                return 1;
        }
        // A found object with any other verb gives 0.
        return 0;
    }

    // Drags a slider to the value, or turns a toggle on or off.
    private static bool SetControl(GameObject target, string value)
    {
        // A control with both a Slider and a Toggle is treated as a slider; a slider needs a
        // number in invariant culture (0.5, not 0,5), and a toggle needs exactly on or off.
        var slider = target.GetComponent<Slider>();
        if (slider != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            slider.value = number;
        else if (target.GetComponent<Toggle>() is { } toggle && value is "on" or "off")
            toggle.isOn = value == "on";
        else
            return false;
        return true;
    }

    // An object by its name, else the button or toggle whose label says it.
    private static GameObject Find(string name) =>
        GameObject.All.FirstOrDefault(g => g.name == name)
        ?? GameObject.All.Where(g => g.activeInHierarchy && g.GetComponent<TextMeshProUGUI>()?.text == name)
            .Select(g => g.transform.parent?.gameObject)
            .FirstOrDefault(g => g?.GetComponent<Button>() != null || g?.GetComponent<Toggle>() != null);

    // Prints what the player would see of the object.
    private static void Show(string name, GameObject target)
    {
        // The line starts with shown or hidden, then adds what each present component shows in a
        // fixed order, e.g. MusicVolume: shown, value 0.5; the 0.## format trims numbers, so 1
        // prints as 1.
        var seen = new List<string> { target.activeInHierarchy ? "shown" : "hidden" };
        if (target.GetComponent<TextMeshProUGUI>() is { } text) seen.Add($"\"{text.text}\"");
        if (target.GetComponent<Image>() is { } image) seen.Add($"sprite {image.sprite?.name ?? "none"}{(image.enabled ? "" : " (disabled)")}");
        if (target.GetComponent<Button>() is { interactable: false }) seen.Add("not interactable");
        if (target.GetComponent<Slider>() is { } slider) seen.Add($"value {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}");
        if (target.GetComponent<Toggle>() is { } toggle) seen.Add(toggle.isOn ? "on" : "off");
        if (target.GetComponent<AudioSource>() is { } source) seen.Add($"volume {source.volume.ToString("0.##", CultureInfo.InvariantCulture)}");
        Console.WriteLine($"{name}: {string.Join(", ", seen)}");
    }
}
