/*
 * Runs one conversation at a time: it opens the dialogue panel for a passenger and follows the
 * panel's continue, choice and inspect events. On the end it hides the panel, locks and hides the
 * cursor, then tells the passenger. IsDialogueActive is static and is read by other scripts, such
 * as GameFlowManager's end check.
 */
using UnityEngine;

public class DialogueManager : MonoBehaviour
{
    public static DialogueManager Instance { get; private set; }
    public static bool IsDialogueActive { get; private set; }

    private Passenger currentPassenger;

    private void Awake()
    {
        Instance = this;
        IsDialogueActive = false;
    }

    private void Start()
    {
        var panel = DialoguePanelUI.Instance;
        panel.OnContinue += EndDialogue;
        panel.OnChoiceSelected += OnChoiceSelected;
        panel.OnInspectPass += OnInspectPass;
    }

    /// <summary>Opens the dialogue panel on the node; while a conversation is open, shows the node in it.</summary>
    public void StartDialogue(DialogueNodeData node, Passenger passenger)
    {
        currentPassenger = passenger;
        // A call during a conversation swaps in the node and the current passenger without
        // reopening the panel or touching the cursor.
        if (IsDialogueActive)
        {
            DialoguePanelUI.Instance.DisplayNode(node, passenger.Data);
            return;
        }

        IsDialogueActive = true;
        DialoguePanelUI.Instance.Show(node, passenger.Data, true, passenger);
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void OnChoiceSelected(DialogueNodeData nextNode)
    {
        if (nextNode != null) DialoguePanelUI.Instance.DisplayNode(nextNode, currentPassenger.Data);
        else EndDialogue();
    }

    private void OnInspectPass()
    {
        PassInspectionPanelUI.Instance?.ExpandPass();
    }

    private void EndDialogue()
    {
        // The passenger is kept aside so that OnDialogueEnded runs after all state is reset; a
        // passenger that is removed, or that starts another dialogue, then finds no conversation
        // open.
        var passenger = currentPassenger;
        currentPassenger = null;
        IsDialogueActive = false;
        DialoguePanelUI.Instance.Hide();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        passenger?.OnDialogueEnded();
    }
}
