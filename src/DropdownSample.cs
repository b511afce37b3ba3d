/*
 * Shows which entries two TextMeshPro dropdowns hold when a button is clicked, or an error when
 * the placeholder dropdown has no selection.
 */
using System;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked. A value of -1 shows the error. For example,
        // values 2 and 0 print "Selected values:" and then "2 - 0" on the next line.
        text.text = dropdownWithPlaceholder.value > -1 ? $"Selected values:\n" + $"{dropdownWithoutPlaceholder.value} - {dropdownWithPlaceholder.value}" : "Error: Please make a selection";
    }
}
