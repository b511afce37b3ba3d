/*
 * A serializable pair of a choice's displayed text and the DialogueChoiceAction it stands for.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxlaRen.HexagonalCapFactory;

[System.Serializable]
public class SimpleDialogueChoice
{
    public string text;
    public DialogueChoiceAction action;

    public SimpleDialogueChoice(string text, DialogueChoiceAction action)
    {
        this.text = text;
        this.action = action;
    }
}
