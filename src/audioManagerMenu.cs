/*
 * Assigns the background clip to the music source and plays it when the scene starts. The click
 * clip and the SFX source are not played here.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class audioManagerMenu : MonoBehaviour
{
    [Header("________Audio Source________")]
    [SerializeField] private AudioSource musicSource;
    [SerializeField] private AudioSource SFXSource;

    [Header("________Audio Clip ________")]
    public AudioClip sottofondo;
    public AudioClip clickButton;

    void Start()
    {
        musicSource.clip = sottofondo;
        musicSource.Play();
    }
}
