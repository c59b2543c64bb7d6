/*
 * Shows a paged notebook with a front cover, inner page spreads, a back cover and a passenger
 * checklist on which the player marks suspects. Spread 0 is the front cover and the last spread is
 * the back cover; each spread between them shows two page sprites. Four corner objects lift when
 * hovered and turn the page forward or back when clicked. Open and Close show or hide the panel,
 * free or lock the cursor, and keep the current spread in a static field between openings. Marks
 * are kept in a set that other code reads through IsMarked and clears through OnPassengerRemoved.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotebookPanelUI : MonoBehaviour
{

    [Header("Panel")]
    [SerializeField] private GameObject notebookPanel;

    [Header("Page Display")]
    [SerializeField] private Image leftPageImage;
    [SerializeField] private Image rightPageImage;
    [SerializeField] private RectTransform pagesContainer;
    [SerializeField] private Image coverImage;
    [SerializeField] private Image backCoverImage;

    [Header("Pages")]
    [Tooltip("Inner pages only, in pairs: 0+1, 2+3 … Last page = checklist.")]
    [SerializeField] private List<Sprite> pageSprites;
    [SerializeField] private Sprite frontCoverSprite;
    [SerializeField] private Sprite backCoverSprite;

    [Header("Corner Peels")]
    [SerializeField] private RectTransform coverRightCorner;   
    [SerializeField] private RectTransform innerRightCorner;   
    [SerializeField] private RectTransform innerLeftCorner;    
    [SerializeField] private RectTransform backCoverLeftCorner;

    [SerializeField] private Sprite cornerSprite;
    [SerializeField] private Sprite cornerHoverSprite;
    [SerializeField] private Sprite cornerLeftSprite;
    [SerializeField] private Sprite cornerLeftHoverSprite;
    [SerializeField] private float cornerHoverLiftPixels = 12f;
    [SerializeField] private float cornerAnimationSpeed = 8f;

    [Header("Checklist Overlay")]
    [SerializeField] private GameObject checklistOverlay;
    [SerializeField] private Transform checklistEntryContainer;
    [SerializeField] private GameObject checklistEntryPrefab;

    /// <summary>
    /// Static so the last viewed spread survives from one Open to the next, and across instances of
    /// this component.
    /// </summary>
    private static int savedSpreadIndex = 0;
    private int currentSpreadIndex = 0;
    /// <summary>
    /// Spread count is set in Awake: the inner spreads plus the two covers.
    /// </summary>
    private int totalSpreadCount;

    /// <summary>
    /// Passengers currently ticked on the checklist; checklist toggles are built from it and write
    /// back to it.
    /// </summary>
    private readonly HashSet<Passenger> suspectSet = new HashSet<Passenger>();
    /// <summary>
    /// Checklist rows made by the last refresh, kept so the next refresh can destroy them.
    /// </summary>
    private readonly List<GameObject> entryObjects = new List<GameObject>();

    /// <summary>
    /// A value type, so changing an array element through a local copy needs the copy written back
    /// into the array.
    /// </summary>
    private struct CornerState
    {
        public RectTransform rectTransform;
        public Vector2 restPosition;
        public bool isHovered;
    }

    /// <summary>
    /// The order is fixed: 0 front cover right, 1 inner right, 2 inner left, 3 back cover left.
    /// Indices 0 and 1 turn forward, and indices 2 and 3 use the left-hand sprites.
    /// </summary>
    private CornerState[] cornerStates;

    public static NotebookPanelUI Instance { get; private set; }
    public static bool IsNotebookOpen { get; private set; }

    /// <summary>
    /// Runs each time play starts, before the first scene loads, so a spread index saved in an
    /// earlier session is not reused.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics() => savedSpreadIndex = 0;

    private void Awake()
    {
        Instance = this;
        IsNotebookOpen = false;
        notebookPanel.SetActive(false);
        // Pairs are rounded up, then two covers are added. For example, 5 sprites give
        // CeilToInt(2.5) = 3 inner spreads plus 2, so 5 spreads: 0 is the cover, 1 to 3 are inner
        // and 4 is the back.
        totalSpreadCount = Mathf.CeilToInt(pageSprites.Count / 2f) + 2;
    }

    private void Start()
    {
        cornerStates = new CornerState[]
        {
            new CornerState { rectTransform = coverRightCorner    },
            new CornerState { rectTransform = innerRightCorner    },
            new CornerState { rectTransform = innerLeftCorner     },
            new CornerState { rectTransform = backCoverLeftCorner },
        };

        for (int i = 0; i < cornerStates.Length; i++)
        {
            // A missing corner is skipped here and in AnimateCorner, so it has no triggers and no
            // animation.
            if (cornerStates[i].rectTransform == null) continue;
            cornerStates[i].restPosition = cornerStates[i].rectTransform.anchoredPosition;

            // A per-iteration copy, because a C# for-loop variable is shared, so lambdas that
            // captured i would all see its final value.
            int capturedIndex = i;
            bool isRightCorner = i <= 1;
            AddCornerTriggers(
                cornerStates[i].rectTransform.gameObject,
                () => SetCornerHovered(capturedIndex, true),
                () => SetCornerHovered(capturedIndex, false),
                isRightCorner ? TurnPageForward : TurnPageBack
            );
        }
    }

    private void Update()
    {
        if (cornerStates == null) return;
        for (int i = 0; i < cornerStates.Length; i++)
            AnimateCorner(i);
    }

    public void Open()
    {
        if (IsNotebookOpen) return;
        IsNotebookOpen = true;

        notebookPanel.SetActive(true);
        SetCursor(false);

        // Restores the spread that was open when the notebook was last closed.
        currentSpreadIndex = savedSpreadIndex;
        // Recomputes the panel layout now rather than at the end of the frame, so the spread is
        // drawn into an up-to-date layout.
        LayoutRebuilder.ForceRebuildLayoutImmediate(notebookPanel.GetComponent<RectTransform>());
        ShowSpread();
    }

    public void Close()
    {
        if (!IsNotebookOpen) return;

        // Saving before closing makes the next Open return to this spread.
        savedSpreadIndex = currentSpreadIndex;  
        IsNotebookOpen = false;

        notebookPanel.SetActive(false);
        SetCursor(locked: true);
    }

    public bool IsMarked(Passenger passenger) => suspectSet.Contains(passenger);

    public void OnPassengerRemoved(Passenger passenger) => suspectSet.Remove(passenger);

    /// <summary>
    /// Passing false frees and shows the cursor so the corners can be clicked; passing true locks
    /// and hides it for gameplay.
    /// </summary>
    private static void SetCursor(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    private void SetCornerHovered(int cornerIndex, bool hovered)
    {
        // Copy, modify, write back: assigning to the local alone would not change the struct
        // stored in the array.
        var state = cornerStates[cornerIndex];
        state.isHovered = hovered;
        cornerStates[cornerIndex] = state;

        var img = state.rectTransform?.GetComponent<Image>();
        if (img != null)
        {
            bool isLeftCorner = cornerIndex >= 2;
            var sprite = hovered
                ? (isLeftCorner ? cornerLeftHoverSprite : cornerHoverSprite)
                : (isLeftCorner ? cornerLeftSprite : cornerSprite);
            // A null sprite leaves the corner's current image unchanged.
            if (sprite != null) img.sprite = sprite;
        }
    }

    private void AddCornerTriggers(GameObject targetObject, Action onEnter, Action onExit, Action onClick)
    {
        // Reuses an EventTrigger that is already present, and appends the three entries to
        // whatever it already holds.
        var trigger = targetObject.GetComponent<EventTrigger>();
        if (trigger == null) trigger = targetObject.AddComponent<EventTrigger>();
        Bind(EventTriggerType.PointerEnter, _ => onEnter());
        Bind(EventTriggerType.PointerExit, _ => onExit());
        Bind(EventTriggerType.PointerClick, _ => onClick());

        // Local function that captures trigger, so every binding goes onto the same component.
        void Bind(EventTriggerType eventType, UnityAction<BaseEventData> callback)
        {
            var entry = new EventTrigger.Entry { eventID = eventType };
            entry.callback.AddListener(callback);
            trigger.triggers.Add(entry);
        }
    }

    private void AnimateCorner(int cornerIndex)
    {
        if (cornerStates[cornerIndex].rectTransform == null) return;
        // A hovered corner aims 12 pixels above its rest position by default; otherwise it aims at
        // rest.
        Vector2 targetPosition = cornerStates[cornerIndex].isHovered
            ? cornerStates[cornerIndex].restPosition + Vector2.up * cornerHoverLiftPixels
            : cornerStates[cornerIndex].restPosition;

        // Each frame covers a fraction deltaTime × speed of the remaining gap. At 60 fps and speed
        // 8 that is about 0.13, so the corner eases in. Vector2.Lerp clamps the fraction at 1, and
        // with scaled time at 0 the corners stay still.
        cornerStates[cornerIndex].rectTransform.anchoredPosition = Vector2.Lerp(
            cornerStates[cornerIndex].rectTransform.anchoredPosition,
            targetPosition,
            Time.deltaTime * cornerAnimationSpeed
        );
    }

    private void TurnPageForward()
    {
        // Stops at the back cover; TurnPageBack likewise stops at the front cover.
        if (currentSpreadIndex >= totalSpreadCount - 1) return;
        currentSpreadIndex++;
        ShowSpread();
    }

    private void TurnPageBack()
    {
        if (currentSpreadIndex <= 0) return;
        currentSpreadIndex--;
        ShowSpread();
    }

    private void ShowSpread()
    {
        bool isFrontCover = currentSpreadIndex == 0;
        bool isBackCover = currentSpreadIndex == totalSpreadCount - 1;
        bool isCoverSpread = isFrontCover || isBackCover;

        // Inner pages show only between the covers, and each cover image shows only on its own
        // spread.
        pagesContainer?.gameObject.SetActive(!isCoverSpread);
        coverImage?.gameObject.SetActive(isFrontCover);
        backCoverImage?.gameObject.SetActive(isBackCover);

        if (isFrontCover && coverImage != null) coverImage.sprite = frontCoverSprite;
        if (isBackCover && backCoverImage != null) backCoverImage.sprite = backCoverSprite;

        if (!isCoverSpread)
        {
            // Spread 1 maps to pages 0 and 1, spread 2 to pages 2 and 3, and so on.
            int leftPageIndex = (currentSpreadIndex - 1) * 2;
            int rightPageIndex = leftPageIndex + 1;

            leftPageImage.sprite = leftPageIndex < pageSprites.Count ? pageSprites[leftPageIndex] : null;
            rightPageImage.sprite = rightPageIndex < pageSprites.Count ? pageSprites[rightPageIndex] : null;

            leftPageImage.enabled = leftPageImage.sprite != null;
            rightPageImage.enabled = rightPageImage.sprite != null;

            // True on the spread holding the last sprite. With 5 sprites, spread 3 (right index 5
            // ≥ 4) shows the checklist and spread 2 (right index 3) does not. With 4 sprites,
            // spread 2 (right index 3 ≥ 3) shows it.
            bool showClipboard = rightPageIndex >= pageSprites.Count - 1;
            checklistOverlay.SetActive(showClipboard);
            if (showClipboard) RefreshChecklistEntries();
        }
        else
        {
            checklistOverlay.SetActive(false);
        }

        // Each cover shows only its own corner, and inner spreads show both inner corners. From
        // the last inner spread, the inner right corner turns to the back cover.
        SetCornerActive(coverRightCorner, isFrontCover);
        SetCornerActive(innerRightCorner, !isCoverSpread && currentSpreadIndex < totalSpreadCount - 1);
        SetCornerActive(innerLeftCorner, !isCoverSpread && currentSpreadIndex > 0);
        SetCornerActive(backCoverLeftCorner, isBackCover);

        // Open can call this before Start has built the array. Hover is cleared because a corner
        // that was just hidden may not get its exit event and would otherwise stay lifted.
        if (cornerStates == null) return;
        for (int i = 0; i < cornerStates.Length; i++)
            SetCornerHovered(i, false);
    }

    private void SetCornerActive(RectTransform corner, bool active)
    {
        if (corner != null) corner.gameObject.SetActive(active);
    }

    private void RefreshChecklistEntries()
    {
        // Rows are rebuilt from scratch on each visit to the checklist spread; Destroy removes the
        // old ones at the end of the frame.
        foreach (var entryObject in entryObjects) Destroy(entryObject);
        entryObjects.Clear();

        // With no passenger manager the checklist stays empty.
        if (PassengerManager.Instance == null) return;

        foreach (Passenger passenger in PassengerManager.Instance.GetActivePassengers())
        {
            var entryObject = Instantiate(checklistEntryPrefab, checklistEntryContainer);

            // Look for components at any depth inside the prefab
            var toggle = entryObject.GetComponentInChildren<Toggle>();
            var label = entryObject.GetComponentInChildren<TextMeshProUGUI>();

            // A prefab lacking either component gives no row; the instance is destroyed and the
            // passenger skipped.
            if (toggle == null || label == null)
            {
                Debug.LogWarning("NotebookUI: checklistEntryPrefab is missing a Toggle or TextMeshProUGUI!");
                Destroy(entryObject);
                continue;
            }

            label.text = passenger.Data.DisplayName;
            // Set before the listener is added, so restoring a saved tick does not run the handler
            // below.
            toggle.isOn = suspectSet.Contains(passenger);

            // Optional — sketch image if the prefab has one
            var sketch = entryObject.transform.Find("Sketch")?.GetComponent<Image>();
            if (sketch != null) sketch.sprite = passenger.Data.sketch;

            var capturedPassenger = passenger;
            toggle.onValueChanged.AddListener(isChecked =>
            {
                // Ticking adds the passenger to the suspect set and unticking removes it. HashSet
                // ignores a duplicate add or a missing remove.
                if (isChecked) suspectSet.Add(capturedPassenger);
                else suspectSet.Remove(capturedPassenger);
            });

            entryObjects.Add(entryObject);
        }
    }

}
