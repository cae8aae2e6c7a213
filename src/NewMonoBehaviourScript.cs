/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using TMPro;

public class NewMonoBehaviourScript : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
