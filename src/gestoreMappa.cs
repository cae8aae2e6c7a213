using System.Collections;
using UnityEngine;

public class gestoreMappa : MonoBehaviour
{
    private SpriteRenderer sr;
    private AudioSource audioSource;

    [SerializeField] private Sprite spriteNormale;
    [SerializeField] private Sprite spriteAlternativo;
    
    // Riferimenti ai player per impostare i controlli
    [SerializeField] private playerCtrl player1;
    [SerializeField] private player2Ctrl player2;
    
    // Audio clip per il cambio mappa
    private AudioClip suonoCambioMappa;
    private bool isMappaInvertita = false; // Track dello stato attuale della mappa

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            // Adds an AudioSource when none is present, so the scene does not need one set up.
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        
        // Caricamento suono tramite Resources
        suonoCambioMappa = Resources.Load<AudioClip>("sound/reverse/reverseee");
        if (suonoCambioMappa == null)
        {
            Debug.LogWarning("AudioClip 'reverseee.wav' non trovato in Resources/sound/reverse/. Assicurati che il file esista.");
        }
    }

    // --- METODI PUBBLICI CHE VERRANNO CHIAMATI DAI PLAYER ---

    /// <summary>
    /// Ripristina la mappa allo stato normale.
    /// </summary>
    public void UsaSpriteNormale()
    {
        // Stopping the running flash first means the last call wins. An interrupted flash never
        // notifies the players, so only the final state reaches them.
        StopAllCoroutines(); 
        StartCoroutine(Sfarfallio(spriteNormale, false));
    }

    /// <summary>
    /// Cambia la mappa allo stato alternativo (controlli invertiti).
    /// </summary>
    public void UsaSpriteAlternativo()
    {
        StopAllCoroutines();
        StartCoroutine(Sfarfallio(spriteAlternativo, true));
    }

    // --- MOTORE DELL'ANIMAZIONE ---

    private IEnumerator Sfarfallio(Sprite spriteFinale, bool invertita)
    {
        float durata = 0.3f;    // Quanto dura l'effetto totale
        float intervallo = 0.05f; // Velocità del flash
        float tempoTrascorso = 0f;

        // If an earlier flash was cut off while showing the target, both sprites are the same and
        // no flash is visible.
        Sprite spriteCorrente = sr.sprite;

        // Riproduce suono all'inizio dell'animazione
        if (suonoCambioMappa != null)
        {
            audioSource.clip = suonoCambioMappa;
            audioSource.Play();
        }

        // Loop di lampeggio
        while (tempoTrascorso < durata)
        {
            sr.sprite = (sr.sprite == spriteCorrente) ? spriteFinale : spriteCorrente;

            // WaitForSeconds uses scaled time, so a zero timeScale stalls the flash and the
            // controls never switch. With 0.3 s and 0.05 s steps the sprite swaps about six times.
            yield return new WaitForSeconds(intervallo);
            tempoTrascorso += intervallo;
        }

        // Stato finale
        sr.sprite = spriteFinale;
        // Players are told only after the flash ends, so controls switch roughly 0.3 s after the
        // call.
        isMappaInvertita = invertita;
        
        // Notifica i player del cambio di stato della mappa
        if (player1 != null)
        {
            player1.ImpostaControlliInvertiti(invertita);
        }
        if (player2 != null)
        {
            player2.ImpostaControlliInvertiti(invertita);
        }
        
        Debug.Log($"Mappa cambiata - Controlli invertiti: {invertita}");
    }

    /// <summary>
    /// Restituisce true se la mappa è nello stato invertito (controlli invertiti).
    /// </summary>
    public bool SonoControlliInvertiti()
    {
        return isMappaInvertita;
    }
}
