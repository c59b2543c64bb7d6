/*
 * A passenger on the bus: it holds its data, its opening and ejection nodes and its pass icon, and
 * starts conversations through DialogueManager. After the ejection conversation ends, it asks
 * PassengerManager to remove it.
 */
using UnityEngine;

public class Passenger : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] private PassengerData data;

    [Header("Dialogue")]
    [SerializeField] private DialogueNodeData openingNode;
    [SerializeField] private DialogueNodeData ejectionNode;

    [Header("Bus Pass")]
    [SerializeField] private GameObject busPassIcon;

    private bool isLeaving;

    public PassengerData Data => data;

    public void ToggleBusPassIcon(bool visible)
    {
        busPassIcon?.SetActive(visible);
    }

    /// <summary>The player clicked this passenger.</summary>
    public void StartDialogue()
    {
        DialogueManager.Instance.StartDialogue(openingNode, this);
    }

    /// <summary>The pass was denied: the passenger has a last word, then leaves the bus.</summary>
    public void StartEjectionDialogue()
    {
        // Set before the dialogue opens so that OnDialogueEnded, called when the dialogue closes,
        // knows to remove this passenger.
        isLeaving = true;
        DialogueManager.Instance.StartDialogue(ejectionNode, this);
    }

    public void OnDialogueEnded()
    {
        if (isLeaving) PassengerManager.Instance.RemovePassenger(this);
    }
}
