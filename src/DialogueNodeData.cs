/*
 * A dialogue step: a pool of lines, one picked at random on each display, and the choices that
 * lead onward.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogueNodeData : ScriptableObject
{
    [Tooltip("One of these is said each time the node is shown.")]
    public List<string> dialogueTexts = new();

    [Tooltip("No choices: the player clicks to continue.")]
    public List<DialogueChoice> choices = new();

    /// <summary>
    /// An empty list throws here: Range(0, 0) returns 0, an index past the end.
    /// </summary>
    public string GetRandomDialogueText() => dialogueTexts[Random.Range(0, dialogueTexts.Count)];
}

[System.Serializable]
public class DialogueChoice
{
    public string choiceText;
    [Tooltip("None ends the dialogue.")]
    public DialogueNodeData nextNode;
}
