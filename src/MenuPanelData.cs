/*
 * Describes one menu panel: the buttons navigated by keyboard and the transform turned toward the
 * player in control.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MenuPanelData
{
    public string panelName;
    public Button[] buttons;

    public Transform panelToRotate;
    public float rotationAngle = 180f;
    
    [HideInInspector]
    public Vector3 defaultRotation;
    [HideInInspector]
    public Vector3 rotatedRotation;

    public void InitializeRotations()
    {
        if (panelToRotate != null)
        {
            // Reads the current angle, so calling this on a panel that is already turned records
            // the turn as the default.
            defaultRotation = panelToRotate.localEulerAngles;
            rotatedRotation = new Vector3(
                defaultRotation.x,
                defaultRotation.y,
                defaultRotation.z + rotationAngle
            );
        }
    }
}
