using TMPro;
using UnityEngine;

//Add this script to the Dropdown GameObject.
public class DropdownSample : MonoBehaviour
{
    //The Text that will display the result
    [SerializeField]
    TextMeshProUGUI text;
    //The Dropdown that will asquire the value
    [SerializeField]
    TMP_Dropdown dropdownWithoutPlaceholder;
    //The Dropdown that will asquire the value with a placeholder
    [SerializeField]
    TMP_Dropdown dropdownWithPlaceholder;

    //Call this function from a Button's On Click() (or from anywhere if you prefer)
    public void OnButtonClick()
    {
        //Check to see if there is something selected from the Dropdown with placeholder
        //If so, output to Text
        text.text = dropdownWithPlaceholder.value > -1
            ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value
            : "Error: Please make a selection";
    }
}
