using UnityEngine;
using UnityEngine.SceneManagement; // (ricarica partita)
using UnityEngine.EventSystems;    // Serve per il controllo della selezione UI

public class PauseManager : MonoBehaviour
{
    public GameObject pauseMenuUI; // Riferimento alla UI del menu di pausa
    public GameObject firstSelectedButton; // Il primo bottone selezionato all'apertura (serve per l'input di controller e tastiera)
    public AudioSource musicSource; // Riferimento alla sorgente audio

    private bool isPaused = false;
    private RectTransform menuRectTransform; // Per ruotare il menu

    void Start()
    {
        // Resets timeScale, since a scene reloaded from the pause menu could otherwise keep the
        // paused value of 0.
        Time.timeScale = 1f; // Assicura che il gioco parta non in pausa
        isPaused = false;
        // Must stay hidden so the first toggle, which flips isPaused to true, shows the menu.
        pauseMenuUI.SetActive(false); // Assicura che il menu sia nascosto all'inizio

        // Ottiene il RectTransform per ruotare il menu
        menuRectTransform = pauseMenuUI.GetComponent<RectTransform>();
        if (menuRectTransform == null)
        {
            Debug.LogWarning("Il pauseMenuUI non ha un RectTransform! La rotazione potrebbe non funzionare.");
        }

        if (musicSource == null)
        {
            // Falls back to the first AudioSource found in the scene, which may not be the music.
            musicSource = FindObjectOfType<AudioSource>();
            if (musicSource != null)
            {
                Debug.Log("AudioSource trovato automaticamente.");
            }
            else
            {
                Debug.LogWarning("Nessun AudioSource trovato nella scena.");
            }
        }

        // Riattiva la musica se non è già in esecuzione
        if (musicSource != null)
        {
            musicSource.UnPause();
        }
    }

    void Update()
    {
        // Input da tastiera
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TogglePause();
        }
    }

    /// <summary>
    /// calledBy decides orientation: only the exact string "Player2" turns the menu by 180 degrees,
    /// any other value faces Player 1.
    /// </summary>
    public void TogglePause(string calledBy = "")
    {
        Debug.Log($"TogglePause chiamato da: {calledBy}. isPaused: {isPaused}");

        isPaused = !isPaused;
        // timeScale 0 freezes scaled-time logic, including the WaitForSeconds delays used when
        // painting.
        Time.timeScale = isPaused ? 0f : 1f;
        pauseMenuUI.SetActive(isPaused);

        // Ruota il menu a seconda di chi ha chiamato la pausa
        if (isPaused && menuRectTransform != null)
        {
            if (calledBy == "Player2")
            {
                // Rota di 180 gradi per Player 2
                menuRectTransform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                Debug.Log("Menu ruotato di 180° per Player 2");
            }
            else
            {
                // Orientamento normale per Player 1
                menuRectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                Debug.Log("Menu orientato normalmente per Player 1");
            }
        }

        // Controlla se musicSource è assegnato
        if (musicSource != null)
        {
            if (isPaused)
            {
                musicSource.Pause();
                Debug.Log("Musica messa in pausa.");
            }
            else
            {
                musicSource.UnPause();
                Debug.Log("Musica ripresa.");
            }
        }
        else
        {
            Debug.LogWarning("musicSource è null! Impossibile gestire la musica.");
        }

        // Imposta il focus UI su pulsanti se il menu pausa è aperto
        if (isPaused)
        {
            // Clearing the selection first makes selecting the same button again register, so
            // controller and keyboard navigation starts there.
            EventSystem.current.SetSelectedGameObject(null); // Reset selezione corrente
            EventSystem.current.SetSelectedGameObject(firstSelectedButton); // Imposta primo bottone come selezionato
        }
    }

    // Metodo per compatibilità (chiamata senza parametri dal pulsante del menu)
    public void TogglePause()
    {
        TogglePause("Player1");
    }

    public void ResumeGame()
    {
        // Toggles rather than forcing resume, so calling it while not paused opens the menu.
        TogglePause(); // Se il menu è chiuso, lo apre. Se è aperto, lo chiude.
    }

    public void RestartGame()
    {
        // timeScale is global and survives a scene load, so it is reset before leaving a paused
        // scene.
        Time.timeScale = 1f; // Assicuriamoci che il gioco riparta subito
        SceneManager.LoadSceneAsync("Ready");
    }

    public void QuitGame()
    {
        Time.timeScale = 1f; // Ripristina il tempo per evitare blocchi
        SceneManager.LoadSceneAsync("MenuIniziale");
    }
}
