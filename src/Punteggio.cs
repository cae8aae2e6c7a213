/*
 * Writes a fixed land count of 1 into a text label at start.
 */
using TMPro;
using UnityEngine;

public class Punteggio : MonoBehaviour
{
    public TMP_Text leMieTerre;

    private int areaTerre;

    void Start()
    {
        areaTerre = 1;
        leMieTerre.text = "Terre:" + areaTerre.ToString();
    }
}
