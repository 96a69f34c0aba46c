/*
 * On a button click, writes the two dropdowns' selected indices into the label, or an error
 * message when the placeholder dropdown has no selection.
 */
using UnityEngine;
using TMPro;

public class DropdownSample : MonoBehaviour
{
    /// <summary>
    /// Sample For Dropdown Inspector.
    /// </summary>
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is tested. A value of -1 is treated as nothing chosen.
        if (dropdownWithPlaceholder.value > -1)
        {
            text.text = ("Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value);
        }
        else
        {
            text.text = "Error: Please make a selection";
        }
    }
}
