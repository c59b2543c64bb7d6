/*
 * Shows a passenger's bus pass during dialogue and lets the player stamp it approved or denied,
 * once per pass. Species and destination show their misspelled versions when the data flags them.
 * The pass tweens with DOTween between the collapsed pose recorded in Awake and a configured
 * expanded pose, and IsAnimating and IsExpanded let only one move run at a time. A denial waits a
 * set pause, collapses the pass if it is expanded, hides it and starts the passenger's ejection
 * dialogue. ShowForDialogue must run before any stamp, since the buttons act on the data and
 * passenger it stores.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PassInspectionPanelUI : MonoBehaviour
{
    public static PassInspectionPanelUI Instance { get; private set; }

    [Header("Pass Details")]
    [SerializeField] private Image passPhotoImage;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI speciesText;
    [SerializeField] private TextMeshProUGUI passIdText;
    [SerializeField] private TextMeshProUGUI destinationText;

    [Header("References")]
    [SerializeField] private Image passBackgroundImage;
    [SerializeField] private GameObject passPanel;

    [Header("Expand Settings")]
    [SerializeField] private Vector2 expandedAnchoredPosition = new Vector2(453f, 487f);
    [SerializeField] private Vector3 expandedScale = new Vector3(0.5f, 0.5f, 1f);
    [SerializeField] private float animDuration = 0.4f;

    [Header("Stamps")]
    [SerializeField] private Button approvedButton;
    [SerializeField] private Button deniedButton;
    [SerializeField] private Image approvedStamp;
    [SerializeField] private Image deniedStamp;

    [SerializeField] private float denyPauseDuration = 2f;

    private RectTransform panelRect;
    /// <summary>
    /// Collapsed pose is read in Awake from the panel's placement in the scene; collapse and hide
    /// return to it.
    /// </summary>
    private Vector2 collapsedPosition;
    private Vector3 collapsedScale;
    private PassengerData currentData;
    private Passenger currentPassenger;

    public bool IsAnimating { get; private set; }
    public bool IsExpanded { get; private set; }
    /// <summary>
    /// Reports whether the panel object is shown, independent of the expand state.
    /// </summary>
    public bool IsOpen => passPanel != null && passPanel.activeSelf;

    private void Awake()
    {
        Instance = this;
        panelRect = passPanel.GetComponent<RectTransform>();
        collapsedPosition = panelRect.anchoredPosition;
        collapsedScale = panelRect.localScale;
        passPanel.SetActive(false);
        approvedButton?.onClick.AddListener(OnApprovedClicked);
        deniedButton?.onClick.AddListener(OnDeniedClicked);
    }

    public void ShowForDialogue(PassengerData data, Passenger passenger)
    {
        currentData = data;
        currentPassenger = passenger;
        Populate(data);
        passPanel.SetActive(true);
        IsExpanded = false;
    }

    /// <summary>
    /// Cancels tweens on the panel, snaps it to the collapsed pose and clears both flags, so the
    /// next show starts collapsed and idle.
    /// </summary>
    public void HideForDialogue()
    {
        panelRect.DOKill();
        panelRect.anchoredPosition = collapsedPosition;
        panelRect.localScale = collapsedScale;
        passPanel.SetActive(false);
        IsExpanded = false;
        IsAnimating = false;
    }

    /// <summary>
    /// Does nothing while another move is running or when already expanded.
    /// </summary>
    public void ExpandPass()
    {
        if (IsAnimating || IsExpanded) return;
        IsAnimating = true;
        panelRect.DOKill();
        var seq = DOTween.Sequence();
        // Both tweens are joined into one sequence so position and scale move together over
        // animDuration; the flags change only when the sequence completes.
        seq.Join(panelRect.DOAnchorPos(expandedAnchoredPosition, animDuration).SetEase(Ease.OutCubic));
        seq.Join(panelRect.DOScale(expandedScale, animDuration).SetEase(Ease.OutCubic));
        seq.OnComplete(() => { IsExpanded = true; IsAnimating = false; });
    }

    /// <summary>
    /// onComplete runs only if the collapse actually starts. If it is refused because a move is
    /// running or the pass is not expanded, the callback never fires.
    /// </summary>
    public void CollapsePass(System.Action onComplete = null)
    {
        if (IsAnimating || !IsExpanded) return;
        IsAnimating = true;
        panelRect.DOKill();
        var seq = DOTween.Sequence();
        seq.Join(panelRect.DOAnchorPos(collapsedPosition, animDuration).SetEase(Ease.OutCubic));
        seq.Join(panelRect.DOScale(collapsedScale, animDuration).SetEase(Ease.OutCubic));
        seq.OnComplete(() => { IsExpanded = false; IsAnimating = false; onComplete?.Invoke(); });
    }

    private void Populate(PassengerData data)
    {
        nameText.text = data.DisplayName;
        speciesText.text = data.UsesMisspelledSpecies ? data.misspelledSpecies : data.species;
        passIdText.text = data.passId;
        destinationText.text = data.UsesMisspelledDestination ? data.misspelledDestination : data.destination;

        if (passBackgroundImage != null)
        {
            // The pass background changes only when the current biome supplies a texture;
            // otherwise the previous sprite stays.
            if (GameFlowManager.Instance?.CurrentBiome?.busPassTexture != null)
                passBackgroundImage.sprite = GameFlowManager.Instance.CurrentBiome.busPassTexture;
        }

        // A pass without a photo hides the photo image instead of showing a blank one.
        bool hasPhoto = data.passPhoto != null;
        passPhotoImage.gameObject.SetActive(hasPhoto);
        if (hasPhoto) passPhotoImage.sprite = data.passPhoto;

        RefreshStampUI(data.Stamp);
    }

    /// <summary>
    /// Shows the stamp that matches the state and disables both buttons once any stamp exists. For
    /// example, Approved shows the approved stamp, hides the denied one and locks both buttons.
    /// </summary>
    private void RefreshStampUI(StampType stamp)
    {
        bool isStamped = stamp != StampType.None;
        approvedStamp?.gameObject.SetActive(stamp == StampType.Approved);
        deniedStamp?.gameObject.SetActive(stamp == StampType.Denied);
        if (approvedButton != null) approvedButton.interactable = !isStamped;
        if (deniedButton != null) deniedButton.interactable = !isStamped;
    }

    private void OnApprovedClicked()
    {
        // Only an unstamped pass can be stamped; the stamp is stored on the data, not on the
        // panel.
        if (currentData == null || currentData.Stamp != StampType.None) return;
        currentData.Stamp = StampType.Approved;
        RefreshStampUI(currentData.Stamp);
        currentPassenger?.ToggleBusPassIcon(false);
    }

    private void OnDeniedClicked()
    {
        if (currentData == null || currentData.Stamp != StampType.None) return;
        currentData.Stamp = StampType.Denied;
        RefreshStampUI(currentData.Stamp);
        currentPassenger?.ToggleBusPassIcon(false);
        StartCoroutine(DenySequence());
    }

    private IEnumerator DenySequence()
    {
        // Marks the panel busy during the pause so expand and collapse are refused meanwhile.
        IsAnimating = true;
        yield return new WaitForSeconds(denyPauseDuration);
        // Cleared before collapsing, because CollapsePass refuses to start while IsAnimating is
        // true.
        IsAnimating = false;
        if (IsExpanded) CollapsePass(OnDeniedPassCollapsed);
        else OnDeniedPassCollapsed();
    }

    private void OnDeniedPassCollapsed()
    {
        // Held in a local so the ejection dialogue targets the passenger whose pass was denied,
        // after the hide.
        var passenger = currentPassenger;
        HideForDialogue();
        passenger?.StartEjectionDialogue();
    }
}
