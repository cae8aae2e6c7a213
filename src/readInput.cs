/*
 * Stores the given string under the PlayerPrefs key Territorio and writes prefs to disk right
 * away.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class readInput : MonoBehaviour
{
    string input;

    public void ReadStringInput(string s)
    {
        PlayerPrefs.SetString("Territorio", s);
        PlayerPrefs.Save();
    }
}
