using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the intro clip and starts loading the next scene in the same frame.
/// </summary>
public class IntroAudioBlocker : MonoBehaviour
{
    [Header("Suono intro da riprodurre")]
    public AudioClip introAudio;

    [Header("Scena da caricare immediatamente dopo l'avvio dell'audio")]
    public string nextSceneName = "piscgame"; // La scena successiva, immediata

    private AudioSource audioSource;

    void Start()
    {
        // Without a clip, the object is not kept across the load and the scene is loaded directly.
        if (introAudio == null)
        {
            Debug.LogWarning("Nessun intro audio. Carico la scena immediatamente.");
            LoadNextSceneAsync();
            return;
        }

        // Keeps this object, and so its AudioSource, alive after the scene switch so the intro
        // keeps playing; it is destroyed when the clip ends.
        DontDestroyOnLoad(gameObject);

        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.clip = introAudio;
        audioSource.playOnAwake = false;
        // A value of zero makes the clip fully 2D, so its volume does not depend on the listener
        // position.
        audioSource.spatialBlend = 0f;
        audioSource.Play();
        Destroy(gameObject, introAudio.length);

        // Carica immediatamente la scena successiva in background
        LoadNextSceneAsync();
    }

    private void LoadNextSceneAsync()
    {
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            SceneManager.LoadSceneAsync(nextSceneName);
        }
    }
}
