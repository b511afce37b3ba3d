/*
 * Writes the hex machine's run results into a text component as a numbered list, one GetSummary
 * line per CapRunResult. A null or empty list produces a nothing-processed message instead, and
 * Clear, also called from Awake, empties the text.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class MachineResultUI : MonoBehaviour
{
    [SerializeField] private TMP_Text resultText;

    private void Awake()
    {
        if (resultText == null)
        {
            resultText = GetComponent<TMP_Text>();
        }

        Clear();
    }

    public void ShowResults(IReadOnlyList<CapRunResult> results)
    {
        if (resultText == null)
            return;

        if (results == null || results.Count == 0)
        {
            resultText.text = "Машина ничего не обработала.";
            return;
        }

        StringBuilder sb = new StringBuilder();
        sb.AppendLine("HEX-MACHINE RESULT");
        sb.AppendLine();

        for (int i = 0; i < results.Count; i++)
        {
            // Numbering starts at 1 for the first result.
            sb.AppendLine($"{i + 1}. {results[i].GetSummary()}");
        }

        resultText.text = sb.ToString();
    }

    public void Clear()
    {
        if (resultText != null)
        {
            resultText.text = string.Empty;
        }
    }
}
