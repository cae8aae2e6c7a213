/*
 * Shows floating score and bonus messages over a player on a UI canvas and plays the matching
 * one-shot sounds. Start loads every clip from Resources and starts a delay; until that delay
 * ends, each public entry point returns without doing anything. Each message builds a TextMeshPro
 * object, from the prefab or in code, and adds it to the active list, which sets a shared vertical
 * stacking offset. It is then placed by projecting the target's world position to the screen and
 * adding clamped offsets, and a coroutine fades and moves it before removing and destroying it.
 * Sounds play on temporary GameObjects, and a new main bonus or empty sound stops and destroys the
 * previous one if it is still playing. targetGiocatore and offsetDalGiocatore are shared fields
 * that later calls overwrite or shift.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Placement needs a Canvas among this object's parents, because Start looks it up with
/// GetComponentInParent. Every notification is created as a child of this transform.
/// </summary>
public class IndicatoreBonusUI : MonoBehaviour
{
    [Header("Impostazioni Animazione")]
    public float durataVita = 1.5f;
    /// <summary>
    /// Drift speed in anchoredPosition units per second, used by both moving animations.
    /// </summary>
    public float velocitaMovimento = 50f;
    /// <summary>
    /// Shared by all three animations. At zero the fade-out loop never runs, so the division by
    /// this value is never reached.
    /// </summary>
    public float durataFadeOut = 0.8f;

    [Header("Colori")]
    public Color colorePositivo = Color.green;
    public Color coloreNegativo = Color.red;
    /// <summary>
    /// Set on every text notification. The "Empty" notification overrides it with coloreNegativo
    /// after creation.
    /// </summary>
    public Color coloreTesto = Color.yellow; // Colore per il testo ("Empty" o "Day bonus")

    [Header("Prefab Notifica")]
    public GameObject prefabNotifica;
    /// <summary>
    /// Pixel offset added to the projected player position before clamping. The ...ConOffset
    /// coroutines shift it by an extra offset for one frame.
    /// </summary>
    public Vector3 offsetDalGiocatore = new Vector3(0, 40, 0);
    /// <summary>
    /// Flips the drift to downward in AnimaNotifica and AnimaNotificaTesto. The "Empty" animation
    /// never moves.
    /// </summary>
    public bool usaDiscesa = false;
    /// <summary>
    /// Applied only when a notification is built in code, not from the prefab.
    /// </summary>
    public float dimensioneFont = 36f;
    public FontStyles stileTesto = FontStyles.Bold;

    [Header("Offset Casuale")]
    public float offsetCasuale = 30f;

    [Header("Posizionamento")]
    public Transform targetGiocatore;
    /// <summary>
    /// Falls back to Camera.main in Start. It is also passed to the screen-to-canvas conversion
    /// when the canvas is not Screen Space Overlay.
    /// </summary>
    public Camera cameraRiferimento;

    // Durata del messaggio impostabile da codice
    [Header("Durata Messaggi Bonus")]
    public float durataBonus = 2.5f; // Valore predefinito

    /// <summary>
    /// These factors shift a notification in proportion to how far the player is from the screen
    /// centre. A player at the right edge gets +fattoreCorrezioneMassimo pixels, a player at the
    /// centre gets 0, and one halfway to the left edge gets -25 with the default of 50.
    /// </summary>
    [Header("Correzione Posizione Basata su Distanza dal Centro")]
    public float fattoreCorrezioneMassimo = 50f; // Valore massimo di correzione in pixel (orizzontale)
    public float fattoreCorrezioneMassimoY = 50f; // Valore massimo di correzione in pixel (verticale)

    /// <summary>
    /// Stacking height equals the number of active notifications times spazioTraNotifiche, capped
    /// at limiteSpostamentoY. With 40 and 200, the cap is reached at five active notifications.
    /// </summary>
    [Header("Spaziamento Notifiche")]
    public float spazioTraNotifiche = 40f; // Distanza verticale tra notifiche consecutive
    public float limiteSpostamentoY = 200f; // Limite massimo di spostamento verso l'alto

    /// <summary>
    /// Index 0 rotates every notification by 180 degrees. Any other value leaves them upright.
    /// </summary>
    [Header("Impostazioni Giocatore")]
    public int playerIndex = 0; // Player 1 = 0, Player 2 = 1

    [Header("Font")]
    public TMP_FontAsset fontPersonalizzato; // Font principale
    /// <summary>
    /// Numeric notifications built in code prefer this font, then fontPersonalizzato. Text
    /// notifications use only fontPersonalizzato.
    /// </summary>
    public TMP_FontAsset fontPunteggio; // Font specifico per i punteggi (opzionale)

    [Header("Suoni")]
    // Suoni principali
    private AudioClip suonoBonusVelocitaClip;
    /// <summary>
    /// Main clips are loaded in Start. When they are missing, the four bonus clips fall back to a
    /// generic bonus clip.
    /// </summary>
    private AudioClip suonoBonusTempoClip;
    private AudioClip suonoBonusMappaClip;
    private AudioClip suonoBonusConquistaClip;
    private AudioClip suonoVuotoClip; // Suono per bonus vuoto
    /// <summary>
    /// RiproduciSuonoPunteggio plays this clip only when it is non-null.
    /// </summary>
    private AudioClip suonoPunteggioClip; // Suono per i punteggi numerici

    /// <summary>
    /// Each voice clip plays on a second AudioSource next to its main clip, at volumeVocale.
    /// </summary>
    [Header("Suoni Vocali (letture)")]
    // Suoni vocali (letture) - VOLUME CONTROLLATO
    private AudioClip suonoBonusVelocitaVocale;
    private AudioClip suonoBonusMappaVocale;
    private AudioClip suonoBonusConquistaVocale;
    private AudioClip suonoVuotoVocale; // Suono vocale per "Empty"

    /// <summary>
    /// MostraBonusTempo picks one of these four clips from its time thresholds.
    /// </summary>
    [Header("Suoni Vocali Bonus Tempo (distinti)")]
    // Suoni vocali specifici per il bonus tempo
    private AudioClip suonoTempoVocaleGood;
    private AudioClip suonoTempoVocaleBig;
    private AudioClip suonoTempoVocaleVeryBig;
    private AudioClip suonoTempoVocaleImpressive;

    /// <summary>
    /// Only the voice source uses this volume; main sources always play at 1.0.
    /// </summary>
    [Header("Volume Vocali")]
    public float volumeVocale = 0.9f; // Volume fisso per le vocali

    /// <summary>
    /// Its count drives the stacking offset. Entries are removed when their animation finishes.
    /// </summary>
    private List<GameObject> notificheAttive = new List<GameObject>();
    /// <summary>
    /// Main AudioSource of the latest bonus or empty sound. DestroyAfterPlay clears it when the
    /// object being destroyed owns it, so no later call touches a destroyed source.
    /// </summary>
    private AudioSource ultimoSuonoImportante; // Riferimento al suono principale attualmente in riproduzione
    /// <summary>
    /// When no Canvas is found, PosizionaNotificaConOffset returns without moving anything.
    /// </summary>
    private Canvas parentCanvas;
    /// <summary>
    /// Recomputed by AggiornaSpostamentoY on each add and removal. It is reset to zero 0.5s after
    /// the list empties.
    /// </summary>
    private float spostamentoYProgressivo = 0f; // Spostamento verso l'alto cumulativo

    // Disabilitazione temporanea all'inizio
    [Header("Tempo di ritardo iniziale (secondi)")]
    public float ritardoIniziale = 5f; // Tempo prima che i suoni inizino a funzionare
    /// <summary>
    /// Gates every public and sound method. Calls made before it turns true are dropped, not
    /// queued.
    /// </summary>
    private bool ritardoTerminato = false;

    void Start()
    {
        // The delay uses WaitForSeconds, which runs on scaled time, so a time scale of zero holds
        // back the gate.
        StartCoroutine(AttesaIniziale());

        parentCanvas = GetComponentInParent<Canvas>();

        if (cameraRiferimento == null)
        {
            cameraRiferimento = Camera.main;
        }

        // Carica i clip principali (temporale, velocità, mappa, conquista, empty, etc.)
        suonoBonusTempoClip = Resources.Load<AudioClip>("sound/bonus/tempo");
        // Each of the four bonus clips tries its own path first and then the shared generic clip.
        // The empty clip has no fallback.
        if (suonoBonusTempoClip == null)
        {
            Debug.LogWarning("AudioClip 'tempo' non trovato. Usa nome file generico.");
            suonoBonusTempoClip = Resources.Load<AudioClip>("sound/bonus/bonus_sound");
        }

        suonoBonusVelocitaClip = Resources.Load<AudioClip>("sound/bonus/velocita");
        if (suonoBonusVelocitaClip == null)
        {
            Debug.LogWarning("AudioClip 'velocita' non trovato. Usa nome file generico.");
            suonoBonusVelocitaClip = Resources.Load<AudioClip>("sound/bonus/bonus_sound");
        }

        suonoBonusMappaClip = Resources.Load<AudioClip>("sound/bonus/mappa");
        if (suonoBonusMappaClip == null)
        {
            Debug.LogWarning("AudioClip 'mappa' non trovato. Usa nome file generico.");
            suonoBonusMappaClip = Resources.Load<AudioClip>("sound/bonus/bonus_sound");
        }

        suonoBonusConquistaClip = Resources.Load<AudioClip>("sound/bonus/conquista");
        if (suonoBonusConquistaClip == null)
        {
            Debug.LogWarning("AudioClip 'conquista' non trovato. Usa nome file generico.");
            suonoBonusConquistaClip = Resources.Load<AudioClip>("sound/bonus/bonus_sound");
        }

        suonoVuotoClip = Resources.Load<AudioClip>("sound/bonus/empty");
        if (suonoVuotoClip == null)
        {
            Debug.LogWarning("AudioClip 'empty' non trovato.");
        }

        // Start never loads this clip, so the warning is logged whenever the field is still null
        // at this point.
        if (suonoPunteggioClip == null)
        {
            Debug.LogWarning("AudioClip per i punteggi numerici non trovato.");
        }

        // Carica i clip vocali specifici per il tempo
        suonoTempoVocaleGood = Resources.Load<AudioClip>("sound/vocal/good_time"); // Assicurati che il file esista!
        // Missing tempo voice clips are logged as errors. The tempo sound then plays its main clip
        // without a voice.
        if (suonoTempoVocaleGood == null)
        {
            Debug.LogError("AudioClip 'good_time' NON trovato in Resources/sound/vocal/");
        }
        else
        {
            Debug.Log("AudioClip 'good_time' caricato correttamente.");
        }

        suonoTempoVocaleBig = Resources.Load<AudioClip>("sound/vocal/ohbig3"); // Assicurati che il file esista!
        if (suonoTempoVocaleBig == null)
        {
            Debug.LogError("AudioClip 'big2' NON trovato in Resources/sound/vocal/");
        }
        else
        {
            Debug.Log("AudioClip 'big2' caricato correttamente.");
        }

        suonoTempoVocaleVeryBig = Resources.Load<AudioClip>("sound/vocal/verybig"); // Assicurati che il file esista!
        if (suonoTempoVocaleVeryBig == null)
        {
            Debug.LogError("AudioClip 'ohbig3' NON trovato in Resources/sound/vocal/");
        }
        else
        {
            Debug.Log("AudioClip 'ohbig3' caricato correttamente.");
        }

        suonoTempoVocaleImpressive = Resources.Load<AudioClip>("sound/vocal/ohverybig"); // Assicurati che il file esista!
        if (suonoTempoVocaleImpressive == null)
        {
            Debug.LogError("AudioClip 'ohverybig' NON trovato in Resources/sound/vocal/");
        }
        else
        {
            Debug.Log("AudioClip 'ohverybig' caricato correttamente.");
        }

        // Carica eventuali altri clip vocali (velocità, mappa, conquista)
        suonoBonusVelocitaVocale = Resources.Load<AudioClip>("sound/vocal/superfast");
        if (suonoBonusVelocitaVocale == null)
        {
            Debug.LogWarning("AudioClip 'superfast' vocale non trovato.");
        }

        suonoBonusMappaVocale = Resources.Load<AudioClip>("sound/vocal/map_bonus");
        if (suonoBonusMappaVocale == null)
        {
            Debug.LogWarning("AudioClip 'map_bonus' vocale non trovato.");
        }

        suonoBonusConquistaVocale = Resources.Load<AudioClip>("sound/vocal/reconquest2");
        if (suonoBonusConquistaVocale == null)
        {
            Debug.LogWarning("AudioClip 'reconquest2' vocale non trovato.");
        }

        suonoVuotoVocale = Resources.Load<AudioClip>("sound/vocal/empty_tank");
        if (suonoVuotoVocale == null)
        {
            Debug.LogWarning("AudioClip 'empty_tank' vocale non trovato.");
        }
    }

    // Coroutine per il delay iniziale
    private System.Collections.IEnumerator AttesaIniziale()
    {
        yield return new WaitForSeconds(ritardoIniziale);
        // From here on, all entry points respond.
        ritardoTerminato = true;
    }

    // Mostra testo con offset fisso
    public void MostraTesto(string testo, Transform target, Vector3 offsetExtra = default)
    {
        if (!ritardoTerminato) return;
        // The target is stored in the field, so later bonus calls that pass targetGiocatore reuse
        // it.
        targetGiocatore = target;
        StartCoroutine(MostraTestoConOffset(testo, offsetExtra));
    }

    // Metodi pubblici
    public void MostraBonusVelocita(float valoreBonusVelocita, float intervallo)
    {
        if (!ritardoTerminato) return;
        // The sound plays even when no target is set. MostraTestoConOffset then creates no text.
        RiproduciSuonoVelocita();
        MostraTesto("FAST!", targetGiocatore, Vector3.zero);
    }

    public void MostraBonusConquista(float moltiplicatore)
    {
        if (!ritardoTerminato) return;
        RiproduciSuonoConquista();
        // The string starts with a tab character, which is kept in the displayed text.
        MostraTesto("\tRECONQUEST!", targetGiocatore, Vector3.zero);
    }

    public void MostraBonusTempo(float bonusTempo, float tempoTenuto)
    {
        if (!ritardoTerminato) return;

        AudioClip vocalClipPerTempo = null;

        // Thresholds are strict and checked from the top. For example, 10.5 gives "IMPRESSIVE!"
        // while exactly 8 gives "BIG!". At 3 or less no text appears, the voice clip stays null,
        // and the main tempo clip still plays on its own.
        if (tempoTenuto > 10f)
        {
            MostraTesto("IMPRESSIVE!", targetGiocatore, Vector3.zero);
            vocalClipPerTempo = suonoTempoVocaleImpressive; // Usa il clip vocale specifico
        }
        else if (tempoTenuto > 8f)
        {
            MostraTesto("VERY BIG!", targetGiocatore, Vector3.zero);
            vocalClipPerTempo = suonoTempoVocaleVeryBig; // Usa il clip vocale specifico
        }
        else if (tempoTenuto > 5f)
        {
            MostraTesto("BIG!", targetGiocatore, Vector3.zero);
            vocalClipPerTempo = suonoTempoVocaleBig; // Usa il clip vocale specifico
        }
        else if (tempoTenuto > 3f)
        {
            MostraTesto("GOOD!", targetGiocatore, Vector3.zero);
            vocalClipPerTempo = suonoTempoVocaleGood; // Usa il clip vocale specifico
        }

        // Passa il clip vocale specifico per questo caso
        RiproduciSuonoBonusGenerico(suonoBonusTempoClip, vocalClipPerTempo, "TempAudioSourceTempo");
    }

    public void MostraPerdita(float puntiPersi)
    {
        if (!ritardoTerminato) return;
        // The value is negated, so 25 lost points shows "-25" in coloreNegativo, at the current
        // target with no extra offset.
        MostraNotifica(-puntiPersi);
    }

    // Metodo con offset extra
    public void MostraNotificaPunteggio(float variazione, Transform target, Vector3 offsetExtra = default)
    {
        if (!ritardoTerminato) return;
        // The score sound plays before the target is assigned, so it plays even if the target is
        // null.
        RiproduciSuonoPunteggio();
        targetGiocatore = target;
        StartCoroutine(MostraConOffset(variazione, offsetExtra));
    }

    // Metodo per il serbatoio vuoto
    public void MostraSerbatoioVuoto(Transform target, Vector3 offsetExtra = default)
    {
        if (!ritardoTerminato) return;
        targetGiocatore = target;
        // The empty notification also triggers its own sound, but only once the notification has
        // been created.
        StartCoroutine(MostraTestoVuotoConOffset(offsetExtra));
    }

    // --- Metodi per la gestione dei suoni ---
    private void RiproduciSuonoVelocita()
    {
        if (!ritardoTerminato) return;
        RiproduciSuonoBonusGenerico(suonoBonusVelocitaClip, suonoBonusVelocitaVocale, "TempAudioSourceVelocita");
    }

    private void RiproduciSuonoMappa()
    {
        if (!ritardoTerminato) return;
        RiproduciSuonoBonusGenerico(suonoBonusMappaClip, suonoBonusMappaVocale, "TempAudioSourceMappa");
    }

    private void RiproduciSuonoConquista()
    {
        if (!ritardoTerminato) return;
        RiproduciSuonoBonusGenerico(suonoBonusConquistaClip, suonoBonusConquistaVocale, "TempAudioSourceConquista");
    }

    // Riproduce il clip principale e, se presente, un clip vocale aggiuntivo
    private void RiproduciSuonoBonusGenerico(AudioClip clipPrincipale, AudioClip clipVocale, string nomeOggetto)
    {
        if (!ritardoTerminato) return;

        // With a null main clip nothing plays, even if a voice clip is given.
        if (clipPrincipale != null)
        {
            // Ferma l'ultimo suono principale (se in riproduzione)
            if (ultimoSuonoImportante != null && ultimoSuonoImportante.isPlaying)
            {
                ultimoSuonoImportante.Stop();
                // Destroying the object removes both of its sources, the previous voice included.
                // A source that has already finished is left for its own DestroyAfterPlay to
                // remove.
                Destroy(ultimoSuonoImportante.gameObject);
            }

            // Crea il GameObject per il suono *principale*
            GameObject tempAudio = new GameObject(nomeOggetto);
            AudioSource audioSourcePrincipale = tempAudio.AddComponent<AudioSource>();
            audioSourcePrincipale.clip = clipPrincipale;
            audioSourcePrincipale.loop = false;
            audioSourcePrincipale.playOnAwake = false;
            // A spatialBlend of 0 makes the sound fully 2D, so the temporary object's position has
            // no effect.
            audioSourcePrincipale.spatialBlend = 0f;
            audioSourcePrincipale.volume = 1.0f; // Volume standard per il clip principale
            // Only the main source is tracked; the voice source is stopped together with it
            // because both share the object.
            ultimoSuonoImportante = audioSourcePrincipale; // Aggiorna riferimento all'ultimo suono *importante*
            audioSourcePrincipale.Play();

            // Se c'è anche un clip vocale, crea un *secondo* AudioSource per quello
            if (clipVocale != null)
            {
                // Aggiungi un secondo AudioSource allo *stesso* GameObject
                AudioSource audioSourceVocale = tempAudio.AddComponent<AudioSource>();
                // This second source is added after the main one, so GetComponent in
                // DestroyAfterPlay still returns the main source.
                audioSourceVocale.clip = clipVocale;
                audioSourceVocale.loop = false;
                audioSourceVocale.playOnAwake = false;
                audioSourceVocale.spatialBlend = 0f;
                audioSourceVocale.volume = volumeVocale; // Usa il volume controllato per la vocale
                audioSourceVocale.Play(); // Riproduci la vocale *in aggiunta* al suono principale
            }

            // Calcola la durata per la distruzione (usa il clip più lungo tra i due)
            float durataMax = Mathf.Max(clipPrincipale.length, clipVocale?.length ?? 0f);
            // Example: main 1.2s and voice 2.0s means the object is destroyed after 2.0s. A null
            // voice counts as 0.
            StartCoroutine(DestroyAfterPlay(tempAudio, durataMax));
        }
    }
    // --- Fine metodi gestione suoni ---

    private void RiproduciSuonoVuoto()
    {
        // Same steps as RiproduciSuonoBonusGenerico, using the fixed empty clip and the empty
        // voice clip.
        if (!ritardoTerminato) return;
        if (suonoVuotoClip != null)
        {
            // Ferma l'ultimo suono (se in riproduzione)
            if (ultimoSuonoImportante != null && ultimoSuonoImportante.isPlaying)
            {
                ultimoSuonoImportante.Stop();
                Destroy(ultimoSuonoImportante.gameObject);
            }

            // Crea il GameObject per il suono *principale*
            GameObject tempAudio = new GameObject("TempAudioSourceVuoto");
            AudioSource audioSourcePrincipale = tempAudio.AddComponent<AudioSource>();
            audioSourcePrincipale.clip = suonoVuotoClip;
            audioSourcePrincipale.loop = false;
            audioSourcePrincipale.playOnAwake = false;
            audioSourcePrincipale.spatialBlend = 0f; // 2D sound
            audioSourcePrincipale.volume = 1.0f; // Volume standard per il clip principale
            ultimoSuonoImportante = audioSourcePrincipale;
            audioSourcePrincipale.Play();

            // Se c'è anche un clip vocale, crea un *secondo* AudioSource per quello
            if (suonoVuotoVocale != null)
            {
                AudioSource audioSourceVocale = tempAudio.AddComponent<AudioSource>();
                audioSourceVocale.clip = suonoVuotoVocale;
                audioSourceVocale.loop = false;
                audioSourceVocale.playOnAwake = false;
                audioSourceVocale.spatialBlend = 0f;
                audioSourceVocale.volume = volumeVocale;
                audioSourceVocale.Play();
            }

            // Calcola la durata per la distruzione (usa il clip più lungo tra i due)
            float durataMax = Mathf.Max(suonoVuotoClip.length, suonoVuotoVocale?.length ?? 0f);
            StartCoroutine(DestroyAfterPlay(tempAudio, durataMax));
        }
    }

    private void RiproduciSuonoPunteggio()
    {
        if (!ritardoTerminato) return;
        if (suonoPunteggioClip != null)
        {
            GameObject tempAudio = new GameObject("TempAudioSourcePunteggio");
            AudioSource audioSource = tempAudio.AddComponent<AudioSource>();
            audioSource.clip = suonoPunteggioClip;
            audioSource.loop = false;
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // 2D sound
            audioSource.volume = 1.0f;
            audioSource.Play();
            // This source is not stored in ultimoSuonoImportante, so bonus sounds never stop it
            // and it may overlap them.
            Destroy(tempAudio, suonoPunteggioClip.length);
        }
    }

    /// <summary>
    /// Waits for the longest clip, then destroys the object unless a newer sound has already
    /// destroyed it.
    /// </summary>
    private System.Collections.IEnumerator DestroyAfterPlay(GameObject obj, float clipLength)
    {
        yield return new WaitForSeconds(clipLength);
        // A destroyed GameObject compares equal to null in Unity, which covers objects that a
        // newer sound has already removed.
        if (obj == null) yield break;
        // GetComponent returns the first AudioSource, the main one, so the tracked reference is
        // cleared only when this object owns it.
        if (obj.GetComponent<AudioSource>() == ultimoSuonoImportante)
        {
            ultimoSuonoImportante = null;
        }
        Destroy(obj);
    }

    /// <summary>
    /// Steps run in order: create, add to the list, then recompute the stacking. The new
    /// notification's height therefore counts itself, so the first one sits one spacing step up.
    /// </summary>
    private void MostraNotifica(float variazione)
    {
        if (!ritardoTerminato) return;
        if (targetGiocatore == null)
        {
            Debug.LogWarning("Nessun target giocatore specificato!");
            return;
        }

        GameObject notifica = CreaNotifica(variazione);
        notificheAttive.Add(notifica);
        AggiornaSpostamentoY();

        // With the defaults, the first notification sits at (0, 40 + 40) = (0, 80) and the third
        // at (0, 40 + 120) = (0, 160), before randomness-free clamping and correction.
        Vector3 posizioneConOffset = offsetDalGiocatore + new Vector3(0f, spostamentoYProgressivo, 0f);
        PosizionaNotificaConOffset(notifica, posizioneConOffset);
        StartCoroutine(AnimaNotifica(notifica, variazione));
    }

    private System.Collections.IEnumerator MostraConOffset(float variazione, Vector3 offsetExtra)
    {
        // The extra offset is applied to the shared field, used synchronously by MostraNotifica,
        // and taken off one frame later, so calls in the same frame leave the base unchanged.
        offsetDalGiocatore += offsetExtra;
        MostraNotifica(variazione);
        yield return null;
        offsetDalGiocatore -= offsetExtra;
    }

    /// <summary>
    /// Same one-frame offset pattern as MostraConOffset, but builds a text notification inline and
    /// animates it with durataBonus.
    /// </summary>
    private System.Collections.IEnumerator MostraTestoConOffset(string testo, Vector3 offsetExtra)
    {
        offsetDalGiocatore += offsetExtra;

        if (!ritardoTerminato) yield break;

        // With no target, nothing is created, and the offset is still removed one frame later.
        if (targetGiocatore != null)
        {
            GameObject notifica = CreaNotificaTesto(testo);
            notificheAttive.Add(notifica);
            AggiornaSpostamentoY();

            Vector3 posizioneConOffset = offsetDalGiocatore + new Vector3(0f, spostamentoYProgressivo, 0f);
            PosizionaNotificaConOffset(notifica, posizioneConOffset);
            AggiornaRotazioneNotifica(notifica); // ORIENTA IL TESTO
            StartCoroutine(AnimaNotificaTesto(notifica));
        }

        yield return null;
        // Removing the offset one frame later restores offsetDalGiocatore after this frame's other
        // calls have used it.
        offsetDalGiocatore -= offsetExtra;
    }

    private System.Collections.IEnumerator MostraTestoVuotoConOffset(Vector3 offsetExtra)
    {
        offsetDalGiocatore += offsetExtra;

        if (!ritardoTerminato) yield break;

        if (targetGiocatore != null)
        {
            // "Empty" is upper-cased by CreaNotificaTesto, and its colour is then replaced by
            // coloreNegativo.
            GameObject notifica = CreaNotificaTesto("Empty");
            notificheAttive.Add(notifica);
            AggiornaSpostamentoY();

            Vector3 posizioneConOffset = offsetDalGiocatore + new Vector3(0f, spostamentoYProgressivo, 0f);
            PosizionaNotificaConOffset(notifica, posizioneConOffset);

            TextMeshProUGUI testoComponent = notifica.GetComponent<TextMeshProUGUI>();
            if (testoComponent != null)
            {
                testoComponent.color = coloreNegativo;
            }

            AggiornaRotazioneNotifica(notifica); // ORIENTA IL TESTO
            // The sound plays only after the notification exists, so with no target there is
            // neither text nor sound.
            RiproduciSuonoVuoto();
            StartCoroutine(AnimaNotificaVuoto(notifica));
        }

        yield return null;
        offsetDalGiocatore -= offsetExtra;
    }

    /// <summary>
    /// Builds the numeric label. F0 rounds to whole numbers, so 12.6 shows "+13" in colorePositivo
    /// and -7 shows "-7" in coloreNegativo.
    /// </summary>
    private GameObject CreaNotifica(float variazione)
    {
        Vector3 offsetCasualeCombinato = offsetDalGiocatore + new Vector3(
            Random.Range(-offsetCasuale, offsetCasuale),
            Random.Range(-offsetCasuale / 2f, offsetCasuale / 2f),
            0f);

        GameObject notifica;
        TextMeshProUGUI testo;

        // With a prefab, font, size and style come from the prefab.
        if (prefabNotifica != null)
        {
            notifica = Instantiate(prefabNotifica, transform);
            testo = notifica.GetComponentInChildren<TextMeshProUGUI>();
        }
        else
        {
            notifica = new GameObject("NotificaPunteggio");
            notifica.transform.SetParent(transform, false);
            RectTransform rect = notifica.AddComponent<RectTransform>();
            // Starting size only. AggiustaLarghezzaTesto replaces it once the text is set.
            rect.sizeDelta = new Vector2(300, 60);
            testo = notifica.AddComponent<TextMeshProUGUI>();
            testo.alignment = TextAlignmentOptions.Center;
            testo.fontSize = dimensioneFont;
            testo.fontStyle = stileTesto;
            if (fontPunteggio != null)
            {
                testo.font = fontPunteggio;
            }
            else if (fontPersonalizzato != null)
            {
                testo.font = fontPersonalizzato;
            }
        }

        string prefisso = variazione > 0 ? "+" : "";
        testo.text = $"{prefisso}{variazione:F0}";
        testo.color = variazione > 0 ? colorePositivo : coloreNegativo;

        // The animations fetch the CanvasGroup and use it without a null check, so it must exist
        // here.
        if (notifica.GetComponent<CanvasGroup>() == null)
        {
            notifica.AddComponent<CanvasGroup>();
        }

        // Sizing runs after the text is set, so the box fits the final string.
        AggiustaLarghezzaTesto(testo);
        AggiornaRotazioneNotifica(notifica); // ORIENTA IL TESTO

        return notifica;
    }

    /// <summary>
    /// Same construction as CreaNotifica, but shows an upper-cased string in coloreTesto. It never
    /// picks fontPunteggio.
    /// </summary>
    private GameObject CreaNotificaTesto(string testoStr)
    {
        Vector3 offsetCasualeCombinato = offsetDalGiocatore + new Vector3(
            Random.Range(-offsetCasuale, offsetCasuale),
            Random.Range(-offsetCasuale / 2f, offsetCasuale / 2f),
            0f) + new Vector3(0, 30f, 0);

        GameObject notifica;
        TextMeshProUGUI testo;

        if (prefabNotifica != null)
        {
            notifica = Instantiate(prefabNotifica, transform);
            testo = notifica.GetComponentInChildren<TextMeshProUGUI>();
        }
        else
        {
            notifica = new GameObject("NotificaTesto");
            notifica.transform.SetParent(transform, false);
            RectTransform rect = notifica.AddComponent<RectTransform>();
            rect.sizeDelta = new Vector2(300, 60);
            testo = notifica.AddComponent<TextMeshProUGUI>();
            testo.alignment = TextAlignmentOptions.Center;
            testo.fontSize = dimensioneFont;
            testo.fontStyle = stileTesto;
            if (fontPersonalizzato != null)
            {
                testo.font = fontPersonalizzato;
            }
        }

        // ToUpper uses the current culture.
        testo.text = testoStr.ToUpper();
        testo.color = coloreTesto;

        if (notifica.GetComponent<CanvasGroup>() == null)
        {
            notifica.AddComponent<CanvasGroup>();
        }

        AggiustaLarghezzaTesto(testo);
        AggiornaRotazioneNotifica(notifica); // ORIENTA IL TESTO

        return notifica;
    }

    /// <summary>
    /// Ruota l'oggetto notifica in base a playerIndex (0 per P1, 1 per P2)
    /// </summary>
    private void AggiornaRotazioneNotifica(GameObject notifica)
    {
        if (notifica == null)
            return;

        RectTransform rectTransform = notifica.GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            Debug.LogWarning("[IndicatoreBonusUI] RectTransform non trovato su notifica. Impossibile ruotare.");
            return;
        }

        // Only index 0 is flipped; every other value counts as the second player.
        if (playerIndex == 0) // Player 1: testo capovolto (rotazione di 180 gradi)
        {
            rectTransform.localEulerAngles = new Vector3(0f, 0f, 180f);
        }
        else // Player 2: testo normale (nessuna rotazione)
        {
            rectTransform.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// ForceMeshUpdate makes preferredWidth and preferredHeight reflect the text that was just set.
    /// With a preferred size of 80×40, the box becomes 100×50. With a prefab, this resizes the
    /// text's own RectTransform, which may be a child rather than the root.
    /// </summary>
    private void AggiustaLarghezzaTesto(TextMeshProUGUI testo)
    {
        testo.ForceMeshUpdate();
        float larghezzaCorrispondente = testo.preferredWidth;
        float altezzaCorrispondente = testo.preferredHeight;
        testo.rectTransform.sizeDelta = new Vector2(
            larghezzaCorrispondente + 20f,
            altezzaCorrispondente + 10f);
    }

    private void AggiornaSpostamentoY()
    {
        // Example: three active notifications with the defaults give 3 × 40 = 120. Seven would
        // give 280, capped to 200.
        float nuovoSpostamentoY = notificheAttive.Count * spazioTraNotifiche;
        nuovoSpostamentoY = Mathf.Min(nuovoSpostamentoY, limiteSpostamentoY);
        spostamentoYProgressivo = nuovoSpostamentoY;
    }

    /// <summary>
    /// Drops the notification from the list. When the list empties, the stacking offset is reset
    /// after a 0.5s delay instead of immediately.
    /// </summary>
    private void RimuoviNotifica(GameObject notifica)
    {
        if (notificheAttive.Contains(notifica))
        {
            notificheAttive.Remove(notifica);
            if (notificheAttive.Count == 0)
            {
                // Stopping the pending reset first keeps at most one reset coroutine running.
                if (resetCoroutine != null)
                {
                    StopCoroutine(resetCoroutine);
                }
                resetCoroutine = StartCoroutine(ResettaSpostamentoDopoRitardo());
            }
            else
            {
                AggiornaSpostamentoY();
            }
        }
    }

    /// <summary>
    /// Handle of the pending delayed reset, used to stop it before a new one starts.
    /// </summary>
    private Coroutine resetCoroutine;

    private System.Collections.IEnumerator ResettaSpostamentoDopoRitardo(float ritardo = 0.5f)
    {
        yield return new WaitForSeconds(ritardo);
        spostamentoYProgressivo = 0f;
    }

    /// <summary>
    /// Projects the target to the screen, clamps the offset to 30% of the canvas size minus half
    /// the notification and a 20-unit margin, then adds an edge correction. Example: a 1920-wide
    /// canvas and a 100-wide notification give a limit of 576 - 50 - 20 = 506. A player at x = 1440
    /// on a 1920-wide screen is offset by 480, normalised to 0.5, giving a +25 correction.
    /// </summary>
    private void PosizionaNotificaConOffset(GameObject notifica, Vector3 offset)
    {
        // When any of these is missing, the notification keeps the position it was created with.
        if (cameraRiferimento == null || parentCanvas == null || targetGiocatore == null)
            return;

        RectTransform canvasRect = parentCanvas.GetComponent<RectTransform>();
        RectTransform notificaRect = notifica.GetComponent<RectTransform>();

        float larghezzaNotifica = notificaRect.rect.width;
        float altezzaNotifica = notificaRect.rect.height;
        float margineMinimo = 20f;

        float limiteOrizzontaleMax = (canvasRect.rect.width * 0.3f) - (larghezzaNotifica / 2f) - margineMinimo;
        float limiteVerticaleMax = (canvasRect.rect.height * 0.3f) - (altezzaNotifica / 2f) - margineMinimo;

        float offsetXFinale = Mathf.Clamp(offset.x, -limiteOrizzontaleMax, limiteOrizzontaleMax);
        float offsetYFinale = Mathf.Clamp(offset.y, -limiteVerticaleMax, limiteVerticaleMax);

        // WorldToScreenPoint returns a Vector3; its depth is dropped by the Vector2 conversion.
        Vector2 screenPosition = cameraRiferimento.WorldToScreenPoint(targetGiocatore.position);

        float scarto = screenPosition.x - (Screen.width / 2f);
        float normalizzatoScarto = scarto / (Screen.width / 2f);
        float correzione = normalizzatoScarto * fattoreCorrezioneMassimo;
        offsetXFinale += correzione;
        offsetXFinale = Mathf.Clamp(offsetXFinale, -limiteOrizzontaleMax, limiteOrizzontaleMax);

        float scartoY = screenPosition.y - (Screen.height / 2f);
        float normalizzatoScartoY = scartoY / (Screen.height / 2f);
        float correzioneY = normalizzatoScartoY * fattoreCorrezioneMassimoY;
        offsetYFinale += correzioneY;
        offsetYFinale = Mathf.Clamp(offsetYFinale, -limiteVerticaleMax, limiteVerticaleMax);

        // A player in the upper half of the screen gets an extra 100 pixels downward, then the
        // value is clamped again.
        if (screenPosition.y > (Screen.height / 2f))
        {
            offsetYFinale -= 100f;
        }
        offsetYFinale = Mathf.Clamp(offsetYFinale, -limiteVerticaleMax, limiteVerticaleMax);

        Vector2 localPoint;
        // Screen Space Overlay canvases require a null camera in this conversion; other render
        // modes use the reference camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            parentCanvas.transform as RectTransform,
            new Vector2(screenPosition.x + offsetXFinale, screenPosition.y + offsetYFinale),
            parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : cameraRiferimento,
            out localPoint
        );

        // The point is computed in the parent canvas rectangle and written as the notification's
        // anchoredPosition.
        notificaRect.anchoredPosition = localPoint;
    }

    /// <summary>
    /// Runs three phases: fade-in with half-speed drift, a full-opacity hold with drift, then a
    /// fade-out that keeps the start x and continues y from where the hold ended. Alpha can pass 1
    /// in the last fade-in frame, which is why it is set to exactly 1 afterwards.
    /// </summary>
    private System.Collections.IEnumerator AnimaNotifica(GameObject notifica, float variazione)
    {
        CanvasGroup canvasGroup = notifica.GetComponent<CanvasGroup>();
        RectTransform rect = notifica.GetComponent<RectTransform>();
        Vector2 posizioneIniziale = rect.anchoredPosition;
        float tempoTrascorso = 0f;

        Vector2 direzione = usaDiscesa ? Vector2.down : Vector2.up;
        float durataFadeIn = 0.2f;
        while (tempoTrascorso < durataFadeIn)
        {
            tempoTrascorso += Time.deltaTime;
            float alpha = tempoTrascorso / durataFadeIn;
            canvasGroup.alpha = alpha;
            rect.anchoredPosition = posizioneIniziale + direzione * velocitaMovimento * tempoTrascorso * 0.5f;
            yield return null;
        }
        canvasGroup.alpha = 1f;

        // With the defaults, 1.5 - 0.2 - 0.8 = 0.5s. A negative result skips the hold.
        float durataMantieni = durataVita - durataFadeIn - durataFadeOut;
        tempoTrascorso = 0f;
        while (tempoTrascorso < durataMantieni)
        {
            tempoTrascorso += Time.deltaTime;
            float spostamento = velocitaMovimento * (durataFadeIn + tempoTrascorso);
            rect.anchoredPosition = posizioneIniziale + direzione * spostamento;
            yield return null;
        }

        tempoTrascorso = 0f;
        float posizioneYInizioFade = rect.anchoredPosition.y;
        while (tempoTrascorso < durataFadeOut)
        {
            tempoTrascorso += Time.deltaTime;
            float t = tempoTrascorso / durataFadeOut;
            canvasGroup.alpha = 1f - t;
            float spostamentoAggiuntivo = velocitaMovimento * tempoTrascorso;
            float nuovaY = usaDiscesa ? posizioneYInizioFade - spostamentoAggiuntivo : posizioneYInizioFade + spostamentoAggiuntivo;
            rect.anchoredPosition = new Vector2(posizioneIniziale.x, nuovaY);
            yield return null;
        }

        // Removing from the list first lets the stacking offset be recomputed before the object is
        // destroyed.
        RimuoviNotifica(notifica);
        Destroy(notifica);
    }

    /// <summary>
    /// Same three phases as AnimaNotifica, but timed from durataBonus instead of durataVita.
    /// </summary>
    private System.Collections.IEnumerator AnimaNotificaTesto(GameObject notifica)
    {
        CanvasGroup canvasGroup = notifica.GetComponent<CanvasGroup>();
        RectTransform rect = notifica.GetComponent<RectTransform>();
        Vector2 posizioneIniziale = rect.anchoredPosition;
        float tempoTrascorso = 0f;

        Vector2 direzione = usaDiscesa ? Vector2.down : Vector2.up;
        float durataFadeIn = 0.2f;
        while (tempoTrascorso < durataFadeIn)
        {
            tempoTrascorso += Time.deltaTime;
            float alpha = tempoTrascorso / durataFadeIn;
            canvasGroup.alpha = alpha;
            rect.anchoredPosition = posizioneIniziale + direzione * velocitaMovimento * tempoTrascorso * 0.5f;
            yield return null;
        }
        canvasGroup.alpha = 1f;

        // With the defaults, 2.5 - 0.2 - 0.8 = 1.5s of hold.
        float durataMantieni = durataBonus - durataFadeIn - durataFadeOut;
        tempoTrascorso = 0f;
        while (tempoTrascorso < durataMantieni)
        {
            tempoTrascorso += Time.deltaTime;
            float spostamento = velocitaMovimento * (durataFadeIn + tempoTrascorso);
            rect.anchoredPosition = posizioneIniziale + direzione * spostamento;
            yield return null;
        }

        tempoTrascorso = 0f;
        float posizioneYInizioFade = rect.anchoredPosition.y;
        while (tempoTrascorso < durataFadeOut)
        {
            tempoTrascorso += Time.deltaTime;
            float t = tempoTrascorso / durataFadeOut;
            canvasGroup.alpha = 1f - t;
            float spostamentoAggiuntivo = velocitaMovimento * tempoTrascorso;
            float nuovaY = usaDiscesa ? posizioneYInizioFade - spostamentoAggiuntivo : posizioneYInizioFade + spostamentoAggiuntivo;
            rect.anchoredPosition = new Vector2(posizioneIniziale.x, nuovaY);
            yield return null;
        }

        RimuoviNotifica(notifica);
        Destroy(notifica);
    }

    /// <summary>
    /// Fades in, holds and fades out over durataBonus without moving. The fixed position is written
    /// again every frame.
    /// </summary>
    private System.Collections.IEnumerator AnimaNotificaVuoto(GameObject notifica)
    {
        CanvasGroup canvasGroup = notifica.GetComponent<CanvasGroup>();
        RectTransform rect = notifica.GetComponent<RectTransform>();
        Vector2 posizioneFissa = rect.anchoredPosition;

        float tempoTrascorso = 0f;
        float durataFadeIn = 0.2f;
        while (tempoTrascorso < durataFadeIn)
        {
            tempoTrascorso += Time.deltaTime;
            float alpha = tempoTrascorso / durataFadeIn;
            canvasGroup.alpha = alpha;
            rect.anchoredPosition = posizioneFissa;
            yield return null;
        }
        canvasGroup.alpha = 1f;

        float durataMantieni = durataBonus - durataFadeIn - durataFadeOut;
        tempoTrascorso = 0f;
        while (tempoTrascorso < durataMantieni)
        {
            tempoTrascorso += Time.deltaTime;
            rect.anchoredPosition = posizioneFissa;
            yield return null;
        }

        tempoTrascorso = 0f;
        while (tempoTrascorso < durataFadeOut)
        {
            tempoTrascorso += Time.deltaTime;
            float t = tempoTrascorso / durataFadeOut;
            canvasGroup.alpha = 1f - t;
            rect.anchoredPosition = posizioneFissa;
            yield return null;
        }

        // Same cleanup order as the other animations: remove from the list, then destroy.
        RimuoviNotifica(notifica);
        Destroy(notifica);
    }
}
