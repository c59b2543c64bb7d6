/*
 * Runs the on-screen dialogue box, which types out a line of a dialogue node one character at a
 * time, then shows either a continue button or one button per choice. Show opens the panel and
 * also brings up the pass inspection panel for a speaker, DisplayNode swaps in the next node while
 * the panel stays open, and Hide closes both. Player input reaches it three ways: the continue
 * button, a click on the background EventTrigger, and any left click outside UI caught in Update.
 * Each way finishes the typing on the first click and raises OnContinue on the next. Choices and
 * pass inspection are reported through events rather than handled here.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Other code reaches the panel through the static Instance, which is set in Awake, so only the
/// last panel to wake is reachable.
/// </summary>
public class DialoguePanelUI : MonoBehaviour
{
    public static DialoguePanelUI Instance { get; private set; }

    [Header("Speaker Info")]
    [SerializeField] private GameObject passengerNameRoot;
    [SerializeField] private TextMeshProUGUI passengerNameText;
    [SerializeField] private Image passengerPortrait;

    [Header("Dialogue")]
    [SerializeField] private TextMeshProUGUI dialogueText;

    [Header("Choice Buttons")]
    [SerializeField] private GameObject choiceButtonPrefab;
    [SerializeField] private Transform choiceButtonContainer;

    [Header("Action Buttons")]
    [SerializeField] private Button continueButton;
    [SerializeField] private Button inspectPassButton;

    [Header("Earphone")]
    [SerializeField] private RectTransform earPhoneRect;

    [Header("Click-to-Continue")]
    [SerializeField] private GameObject dialogueBackground;

    [Header("Inspect Pass Hover")]
    [SerializeField] private RectTransform inspectPassRect;

    [SerializeField] private float textSpeed = 0.05f;
    [SerializeField] private float earphonePulseDuration = 0.35f;

    [SerializeField] private float hoverLiftY   = 38f;
    [SerializeField] private float hoverDuration = 0.12f;

    /// <summary>
    /// Buttons spawned for the current node's choices. While this list is not empty, Update and the
    /// background click do nothing, so the player has to pick a choice.
    /// </summary>
    private readonly List<GameObject> activeChoiceButtons = new();

    private bool isTyping;
    /// <summary>
    /// The text picked at random when the node is shown. It is stored so that skipping the
    /// typewriter shows the same variant instead of picking a new one.
    /// </summary>
    private string currentResolvedText;
    private DialogueNodeData currentNode;
    /// <summary>
    /// Resting Y of the inspect button, which the hover lift and the slide-in both return to.
    /// </summary>
    private float inspectBaseY;

    public event System.Action OnContinue;
    public event System.Action<DialogueNodeData> OnChoiceSelected;
    public event System.Action OnInspectPass;

    /// <summary>
    /// The panel hides itself here and stays hidden until Show activates it. Activating it runs
    /// OnEnable, which wires up the listeners.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        inspectPassButton.onClick.AddListener(OnInspectClicked);
        continueButton.onClick.AddListener(HandleContinueClicked);
        AddHoverTriggers();
        AddBackgroundClickTrigger();
    }

    private void OnDisable()
    {
        inspectPassButton.onClick.RemoveAllListeners();
        continueButton.onClick.RemoveListener(HandleContinueClicked);
        RemoveHoverTriggers();
        RemoveBackgroundClickTrigger();
    }

    private void Update()
    {
        // Only process while the dialogue panel is open
        if (Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame) return;
        // A click that lands on UI is left to the background EventTrigger. This handler only takes
        // clicks over no UI, so one click does not advance the dialogue twice.
        if (activeChoiceButtons.Count > 0) return;   // choices are on screen — don't advance

        var inspector = PassInspectionPanelUI.Instance;
        // Clicks are ignored while the pass card is mid-animation, so a collapse or expand is
        // never interrupted.
        if (inspector != null && inspector.IsAnimating) return;

        // Pass is open — click outside the card collapses it back to the boarding pass icon
        if (inspector != null && inspector.IsExpanded)
        {
            // Only a click outside every UI element collapses the card. Once collapsed,
            // ShowInspectButton slides the inspect button back in.
            if (!EventSystem.current.IsPointerOverGameObject())
                inspector.CollapsePass(ShowInspectButton);
            return;
        }

        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;
        HandleContinueClicked();
    }

    // ─────────────────────────── PUBLIC ───────────────────────────

    /// <summary>showPassengerButtons — true for passenger dialogue, false for anonymous/entry nodes.</summary>
    public void Show(DialogueNodeData node, PassengerData speakerData, bool showPassengerButtons, Passenger passenger = null)
    {
        currentNode         = node;
        // The text is resolved before anything is displayed, so TypeText and SkipTypewriterEffect
        // both work from currentResolvedText.
        currentResolvedText = node.GetRandomDialogueText();

        SetPassengerButtonsVisible(showPassengerButtons);

        // Capture base Y before showing (panel may have an existing animation offset)
        if (inspectPassRect != null)
            inspectBaseY = inspectPassRect.anchoredPosition.y;

        gameObject.SetActive(true);
        UpdateSpeakerInfo(speakerData);
        StartCoroutine(TypeText(currentResolvedText));
        UpdateContinueButton();

        if (speakerData != null)
        {
            Debug.Log($"[DialoguePanelUI] Calling ShowForDialogue — PassInspectionPanelUI.Instance={(PassInspectionPanelUI.Instance != null ? "found" : "NULL")}");
            // The pass inspection panel is offered only when there is a speaker. Anonymous or
            // entry nodes skip it.
            PassInspectionPanelUI.Instance?.ShowForDialogue(speakerData, passenger);
        }
        else
        {
            Debug.Log("[DialoguePanelUI] speakerData is null — skipping ShowForDialogue");
        }
    }

    public void Hide()
    {
        // This stops any typing coroutine, so a hidden panel never goes on to spawn choice
        // buttons.
        StopAllCoroutines();
        ClearChoices();
        gameObject.SetActive(false);
        PassInspectionPanelUI.Instance?.HideForDialogue();
    }

    /// <summary>Display a node without opening the panel (for continuing a conversation).</summary>
    public void DisplayNode(DialogueNodeData node, PassengerData speakerData)
    {
        currentNode         = node;
        currentResolvedText = node.GetRandomDialogueText();
        // Any typing still running for the previous node is stopped first, and its choices are
        // removed, before the new text starts.
        StopAllCoroutines();
        ClearChoices();
        UpdateSpeakerInfo(speakerData);
        StartCoroutine(TypeText(currentResolvedText));
        UpdateContinueButton();
    }

    public void SetPassengerButtonsVisible(bool visible)
    {
        if (inspectPassRect != null)
        {
            Debug.Log($"[DialoguePanelUI] SetPassengerButtonsVisible({visible}) via inspectPassRect '{inspectPassRect.name}' — current active={inspectPassRect.gameObject.activeSelf}");
            // When inspectPassRect is assigned, its GameObject is toggled. Otherwise the button's
            // own GameObject is toggled instead.
            inspectPassRect.gameObject.SetActive(visible);
            Debug.Log($"[DialoguePanelUI] After SetActive({visible}) — activeSelf={inspectPassRect.gameObject.activeSelf}, parent active={inspectPassRect.gameObject.activeInHierarchy}");
        }
        else
        {
            Debug.Log($"[DialoguePanelUI] SetPassengerButtonsVisible({visible}) — inspectPassRect is NULL, inspectPassButton={(inspectPassButton != null ? inspectPassButton.name : "NULL")}");
            inspectPassButton?.gameObject.SetActive(visible);
        }
    }
    
    /// <summary>
    /// Fades in the inspect button from below.
    /// Called when the pass card finishes collapsing.
    /// </summary>
    public void ShowInspectButton()
    {
        if (inspectPassRect == null) return;

        var p = inspectPassRect.anchoredPosition;
        // The button is placed hoverLiftY below its rest position, then springs up. For example,
        // with a base of 0 and the default lift of 38, it starts at -38 and rises to 0 over 0.24
        // s.
        p.y = inspectBaseY - hoverLiftY;
        inspectPassRect.anchoredPosition = p;

        inspectPassRect.gameObject.SetActive(true);
        inspectPassRect.DOAnchorPosY(inspectBaseY, hoverDuration * 2f).SetEase(Ease.OutBack);
    }

    // ─────────────────────────── INSPECT HOVER ───────────────────────────

    private void OnInspectClicked()
    {
        if (inspectPassRect == null) return;
        // Any running hover tween is killed before the button is hidden, so it cannot keep moving
        // the hidden rect.
        inspectPassRect.DOKill();
        inspectPassRect.gameObject.SetActive(false);
        OnInspectPass?.Invoke();
    }

    private void OnInspectHoverEnter()
    {
        if (inspectPassRect == null) return;
        // Killing the current tween lets enter and exit interrupt each other cleanly. With
        // defaults, entering lifts the button from its base to base + 38 over 0.12 s.
        inspectPassRect.DOKill();
        inspectPassRect.DOAnchorPosY(inspectBaseY + hoverLiftY, hoverDuration).SetEase(Ease.OutBack);
    }

    private void OnInspectHoverExit()
    {
        if (inspectPassRect == null) return;
        inspectPassRect.DOKill();
        inspectPassRect.DOAnchorPosY(inspectBaseY, hoverDuration).SetEase(Ease.OutBack);
    }

    // Adds EventTrigger hover entries to inspectPassRect so hover detection
    // matches exactly the button's visible rect.
    private void AddHoverTriggers()
    {
        if (inspectPassRect == null) return;
        var trigger = inspectPassRect.GetComponent<EventTrigger>();
        if (trigger == null) trigger = inspectPassRect.gameObject.AddComponent<EventTrigger>();
        // Existing entries are cleared first, so repeated enable cycles don't stack duplicate
        // enter and exit callbacks.
        trigger.triggers.Clear();

        var enter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        enter.callback.AddListener(_ => OnInspectHoverEnter());
        trigger.triggers.Add(enter);

        var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
        exit.callback.AddListener(_ => OnInspectHoverExit());
        trigger.triggers.Add(exit);
    }

    private void RemoveHoverTriggers()
    {
        if (inspectPassRect == null) return;
        var trigger = inspectPassRect.GetComponent<EventTrigger>();
        if (trigger != null) trigger.triggers.Clear();
    }

    // ─── Background click (click-to-continue) ────────────────────────────────

    private void AddBackgroundClickTrigger()
    {
        if (dialogueBackground == null) return;
        var trigger = dialogueBackground.GetComponent<EventTrigger>();
        if (trigger == null) trigger = dialogueBackground.AddComponent<EventTrigger>();
        // The entry list is cleared first, so each enable cycle leaves exactly one click entry.
        trigger.triggers.Clear();
        var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
        entry.callback.AddListener(_ => OnBackgroundClicked());
        trigger.triggers.Add(entry);
    }

    private void RemoveBackgroundClickTrigger()
    {
        if (dialogueBackground == null) return;
        var trigger = dialogueBackground.GetComponent<EventTrigger>();
        if (trigger != null) trigger.triggers.Clear();
    }

    private void OnBackgroundClicked()
    {
        if (activeChoiceButtons.Count > 0) return;   // choices handle their own input

        var inspector = PassInspectionPanelUI.Instance;
        if (inspector != null && inspector.IsAnimating) return;
        if (inspector != null && inspector.IsExpanded)
        {
            // A background click while the card is open only collapses it, just as in Update, and
            // does not advance the dialogue.
            inspector.CollapsePass(ShowInspectButton);
            return;
        }
        HandleContinueClicked();
    }
    
    private void HandleContinueClicked()
    {
        // Clicking while text is typing completes the text. Only a click after typing has finished
        // raises OnContinue.
        if (isTyping)
        {
            SkipTypewriterEffect();
        }
        else
        {
            OnContinue?.Invoke();
        }
    }

    private void UpdateSpeakerInfo(PassengerData speakerData)
    {
        bool hasSpeaker = speakerData != null;
        // The name root is hidden for anonymous nodes. The portrait is shown only when the speaker
        // has a sprite.
        passengerNameRoot?.SetActive(hasSpeaker);

        if (hasSpeaker)
        {
            passengerNameText.text = speakerData.DisplayName;
            bool hasPortrait = speakerData.portraitSprite != null;
            passengerPortrait.gameObject.SetActive(hasPortrait);
            if (hasPortrait)
                passengerPortrait.sprite = speakerData.portraitSprite;
        }
        else
        {
            passengerNameText.text = string.Empty;
            passengerPortrait.gameObject.SetActive(false);
        }
    }

    private void UpdateContinueButton()
    {
        // The continue button is hidden for nodes with choices, since those advance through choice
        // buttons instead.
        bool hasChoices = currentNode.choices != null && currentNode.choices.Count > 0;
        continueButton.gameObject.SetActive(!hasChoices);
    }

    private void StartEarphoneAnim()
    {
        if (earPhoneRect == null) return;
        earPhoneRect.DOKill();
        earPhoneRect.localScale = Vector3.one;
        // The earphone pulses between scale 1 and 1.01, yo-yoing with no end (-1 loops), until
        // StopEarphoneAnim kills the tween.
        earPhoneRect.DOScale(1.01f, earphonePulseDuration).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    private void StopEarphoneAnim()
    {
        if (earPhoneRect == null) return;
        earPhoneRect.DOKill();
        // The scale is reset to 1 after the kill, so an interrupted pulse never leaves the icon
        // slightly enlarged.
        earPhoneRect.localScale = Vector3.one;
    }

    private IEnumerator TypeText(string text)
    {
        isTyping             = true;
        dialogueText.text    = string.Empty;
        StartEarphoneAnim();

        for (int i = 0; i < text.Length; i++)
        {
            // The text grows by one character per textSpeed seconds. At the default of 0.05, a
            // 40-character line takes about 2 s.
            dialogueText.text = text.Substring(0, i + 1);
            yield return new WaitForSeconds(textSpeed);
        }

        isTyping = false;
        StopEarphoneAnim();
        
        // Choice buttons appear only after the full line is visible. The typed path and the skip
        // path both end here.
        if (currentNode.choices != null && currentNode.choices.Count > 0)
            DisplayChoices();
    }

    private void SkipTypewriterEffect()
    {
        // StopAllCoroutines ends TypeText early. This method then takes over its closing steps:
        // full text, earphone stop, and choices.
        StopAllCoroutines();
        dialogueText.text = currentResolvedText;
        isTyping          = false;
        StopEarphoneAnim();

        if (currentNode.choices != null && currentNode.choices.Count > 0)
            DisplayChoices();
    }

    private void DisplayChoices()
    {
        foreach (var choice in currentNode.choices)
        {
            GameObject btn = Instantiate(choiceButtonPrefab, choiceButtonContainer);
            btn.GetComponentInChildren<TextMeshProUGUI>().text = choice.choiceText;

            // Each button's listener passes its own choice's nextNode to OnChoiceSelected. The
            // listener does not open that node itself.
            var nextNode = choice.nextNode;
            btn.GetComponent<Button>().onClick.AddListener(() => OnChoiceSelected?.Invoke(nextNode));

            activeChoiceButtons.Add(btn);
        }
    }

    private void ClearChoices()
    {
        foreach (var btn in activeChoiceButtons)
            Destroy(btn);
        // Clearing the list re-enables click-to-continue. Destroy itself takes effect later in the
        // frame.
        activeChoiceButtons.Clear();
    }
}
