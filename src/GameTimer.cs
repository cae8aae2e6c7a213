/*
 * Runs one player's round. A countdown coroutine ticks once per second while Update shows the live
 * marked area and the tank level. At zero, FineGioco freezes the score, rearranges the UI for the
 * end screen, and reports the score to CalcoloVincitore and LeaderboardManager. SequenzaFineGioco
 * then steps through the result screens, each advanced by X or PremiX. At each sync point it waits
 * through CalcoloVincitore until both players are ready, and it ends by showing the leaderboard
 * and the replay buttons.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour
{
    [Header("Timer e punteggio")]
    public float tempoDiGioco = 107f;
    public TMP_Text timerText;
    public TMP_Text punteggioText;
    public RectTransform punteggioTextRect;
    public RectTransform timerTextRect;
    public marcata scriptMarcata;
    /// <summary>
    /// Start uses this as the slider's maximum, and until the game ends it is copied into the
    /// slider every frame, so changing it moves the tank display.
    /// </summary>
    public float livelloLiquido = 500f;
    public Slider serbatoioSlider;

    [Header("Pannello fine gioco")]
    public GameObject pannelloFineGioco;
    public GameObject haiVinto;
    public GameObject haiPerso;
    public GameObject Vittoria; //SPRITE
    public GameObject Grosso; //SPRITE
    public GameObject ImageGrosso; //IMAGE
    public GameObject bottoneRigioca_1;

    [Header("Classifica")]
    public LeaderboardPanel leaderboardPanel;

    [Header("Altri riferimenti")]
    public GameObject bottoneRigioca_2;

    [Header("Mobile Controls")]
    public GameObject panelMobileControls;

    [Header("Player info")]
    public int playerIndex; // 0 per player1, 1 per player2

    private bool giocoFinito = false;
    private float punteggioFinale;
    /// <summary>
    /// Set by PremiX. Each wait clears it first, so a press made before a screen appears does not
    /// skip that screen.
    /// </summary>
    private bool xPressed = false;

    private AudioSource audioSource;
    private AudioClip suonoFineGioco;

    // ===== SISTEMA LOCALIZZAZIONE LOCALE =====
    private Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>
    {
        { "IT", new Dictionary<string, string> {
            {"timer_prefix", "Tempo "},
            {"lands_marked", "Terre marcate "},
            {"lands_conquered", "Terre conquistate\n"}
        }},
        { "EN", new Dictionary<string, string> {
            {"timer_prefix", "Time "},
            {"lands_marked", "Marked lands "},
            {"lands_conquered", "Conquered lands\n"}
        }}
    };

    void Start()
    {
        // Aggiorna subito i testi se LanguageManager è disponibile
        if (LanguageManager.Instance != null)
        {
            UpdateLocalizedTexts();
        }

        if (panelMobileControls != null)
        {
            panelMobileControls.SetActive(true);
        }
        // The AudioSource is added at runtime so the end-of-game clip has something to play
        // through. If the clip fails to load, FineGioco just skips the sound.
        audioSource = gameObject.AddComponent<AudioSource>();
        suonoFineGioco = Resources.Load<AudioClip>("Sound/fire2");

        // punteggioText is used here and later without a null check, so it must be assigned.
        punteggioText.gameObject.SetActive(true);

        if (serbatoioSlider != null)
        {
            serbatoioSlider.maxValue = livelloLiquido;
            serbatoioSlider.value = livelloLiquido;
        }

        if (pannelloFineGioco != null)
            pannelloFineGioco.SetActive(false);

        if (haiVinto != null)
            haiVinto.SetActive(false);

        if (haiPerso != null)
            haiPerso.SetActive(false);

        if (Vittoria != null)
            Vittoria.SetActive(false);

        if (Grosso != null)
            Grosso.SetActive(false);

        if (ImageGrosso != null)
            ImageGrosso.SetActive(false); 

        if (bottoneRigioca_1 != null)
            bottoneRigioca_1.SetActive(false);

        if (bottoneRigioca_2 != null)
            bottoneRigioca_2.SetActive(false);

        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        // The number shown is the floor of the remaining time, and one second is taken off after
        // each wait. Starting from 2.5, the timer shows 2, 1 and 0, then the value becomes -0.5
        // and the game ends.
        while (tempoDiGioco > 0)
        {
            timerText.text = GetLocalizedString("timer_prefix") + Mathf.FloorToInt(tempoDiGioco).ToString();
            yield return new WaitForSeconds(1f);
            tempoDiGioco--;
        }
        FineGioco();
    }

    void Update()
    {
        // Once the game has ended, the final score and the hidden slider are left alone.
        if (giocoFinito) return;

        if (serbatoioSlider != null)
        {
            serbatoioSlider.value = livelloLiquido;
        }

        if (scriptMarcata != null)
        {
            // The final score is whatever was last read here before FineGioco runs.
            punteggioFinale = scriptMarcata.GetAreaTotale();
            punteggioText.text = GetLocalizedString("lands_marked") + punteggioFinale.ToString("F1");
        }
    }

    void FineGioco()
    {
        // Guards against a second call running the end sequence and reporting the score twice.
        if (giocoFinito) return;
        giocoFinito = true;

        if (panelMobileControls != null) panelMobileControls.SetActive(false);
        if (timerText != null) timerText.gameObject.SetActive(false);
        if (serbatoioSlider != null) serbatoioSlider.gameObject.SetActive(false);

        // The live label is reused as the final-score label, with a larger font and fixed size and
        // positions for the end screen.
        punteggioText.text = GetLocalizedString("lands_conquered") + punteggioFinale.ToString("F1");
        punteggioText.fontSize = 370;
        punteggioText.textWrappingMode = TextWrappingModes.NoWrap;

        if (punteggioTextRect != null)
            punteggioTextRect.sizeDelta = new Vector2(700, 250);

        if (punteggioTextRect != null)
            punteggioTextRect.anchoredPosition = new Vector2(337f, 1457f);

        if (timerTextRect != null)
            timerTextRect.anchoredPosition = new Vector2(2648f, -832f);

        Canvas canvas = punteggioText.GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            // Overriding sorting on the parent canvas puts the score above other canvases, and
            // SetAsLastSibling below draws it last among its siblings.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1000;
        }

        punteggioTextRect.SetAsLastSibling();
        if (timerTextRect != null) timerTextRect.SetAsLastSibling();

        // Disabling the marking script stops the score from changing after it has been reported.
        if (scriptMarcata != null) scriptMarcata.enabled = false;
        if (pannelloFineGioco != null) pannelloFineGioco.SetActive(true);
        if (suonoFineGioco != null) audioSource.PlayOneShot(suonoFineGioco);

        if (CalcoloVincitore.instance != null)
        {
            CalcoloVincitore.instance.RegistraFineGioco(playerIndex, punteggioFinale);
        }

        if (LeaderboardManager.Instance != null)
        {
            // The leaderboard name comes from MacchiaLabelManager, so that singleton must exist
            // whenever LeaderboardManager does.
            string playerName = MacchiaLabelManager.Instance.NomeTerre[playerIndex];
            LeaderboardManager.Instance.AddRecord(playerName, punteggioFinale);
        }

        StartCoroutine(SequenzaFineGioco());
    }

    IEnumerator SequenzaFineGioco()
    {
        punteggioText.gameObject.SetActive(false);
        if (timerTextRect != null) timerTextRect.gameObject.SetActive(true);

        // GetKeyDown stays true only in the frame of the press. This short pause, together with
        // clearing xPressed, keeps one press from advancing two screens in a row.
        yield return new WaitForSeconds(0.2f);

        xPressed = false;
        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.X) || xPressed);

        xPressed = false;

        punteggioText.gameObject.SetActive(true);
        if (timerTextRect != null) timerTextRect.gameObject.SetActive(false);

        punteggioTextRect.anchoredPosition = new Vector2(317f, 1316f);

        // Waits until CalcoloVincitore exists and reports that both players have ended, so the
        // outcome uses both scores.
        while (CalcoloVincitore.instance == null || !CalcoloVincitore.instance.EntrambiIGiocatoriHannoFinito())
        {
            yield return null;
        }

        // A tie shows the same screen as a loss.
        if (CalcoloVincitore.instance.IsPareggio())
        {
            haiPerso?.SetActive(true);
            Vittoria?.SetActive(false);
        }
        else if (CalcoloVincitore.instance.HaVinto(playerIndex))
        {
            haiVinto?.SetActive(true);
            Vittoria?.SetActive(true);
        }
        else
        {
            haiPerso?.SetActive(true);
            Vittoria?.SetActive(false);
        }

        yield return new WaitForSeconds(0.2f);

        xPressed = false;
        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.X) || xPressed);

        haiVinto?.SetActive(false);
        haiPerso?.SetActive(false);
        Vittoria?.SetActive(false);

        // The Grosso screen appears only for the winner, but every player still waits for X here.
        if (CalcoloVincitore.instance != null && CalcoloVincitore.instance.HaVinto(playerIndex))
        {
            Grosso?.SetActive(true);
            ImageGrosso?.SetActive(true);
        }

        yield return new WaitForSeconds(0.2f);

        xPressed = false;
        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.X) || xPressed);

        Grosso?.SetActive(false);
        ImageGrosso?.SetActive(false);

        // Marks this player as past the third screen, then waits for every player before the
        // leaderboard is shown together.
        CalcoloVincitore.instance.RegistraStep3Completato(playerIndex);

        while (!CalcoloVincitore.instance.TuttiStep3Completati())
        {
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        xPressed = false;
        Debug.Log("Prima di mostrare la leaderboard");
        punteggioText.gameObject.SetActive(false);

        xPressed = false;

        if (leaderboardPanel != null)
        {
            Debug.Log("LeaderboardPanel trovato, chiamo Show()");
            leaderboardPanel.Show();
        }
        else
        {
            Debug.LogError("leaderboardPanel è NULL in GameTimer!");
        }

        Debug.Log("GameTimer: Aspetto che entrambi abbiano confermato la leaderboard...");

        // The replay buttons appear only after every player has confirmed the leaderboard in
        // CalcoloVincitore.
        while (!CalcoloVincitore.instance.TuttiHannoConfermatoLeaderboard())
        {
            yield return null;
        }

        if (bottoneRigioca_1 != null)
        {
            punteggioText.gameObject.SetActive(false);
            bottoneRigioca_1.SetActive(true);
        }


        if (bottoneRigioca_2 != null)
            bottoneRigioca_2.SetActive(true);
    }

    /// <summary>
    /// Counts as an X press for whichever WaitUntil is pending.
    /// </summary>
    public void PremiX()
    {
        xPressed = true;
    }

    // ===== METODI DI LOCALIZZAZIONE LOCALE =====

    /// <summary>
    /// Ottiene una stringa localizzata dalla chiave fornita
    /// </summary>
    private string GetLocalizedString(string key)
    {
        // Ottieni la lingua corrente dal LanguageManager
        string currentLanguage = "IT"; // Default italiano

        // The language comes from LanguageManager when present and otherwise falls back to IT. It
        // is upper-cased, so "en" matches EN, and an unknown language also falls back to IT.
        if (LanguageManager.Instance != null)
        {
            currentLanguage = LanguageManager.Instance.currentLanguage;
        }
        else
        {
            Debug.LogWarning("LanguageManager non trovato - uso lingua italiana di default");
        }

        // Normalizza il nome della lingua in maiuscolo
        currentLanguage = currentLanguage.ToUpper();

        // Verifica che la lingua sia supportata
        if (!translations.ContainsKey(currentLanguage))
        {
            Debug.LogWarning($"Lingua '{currentLanguage}' non supportata - uso IT come fallback");
            currentLanguage = "IT";
        }

        // Ottieni la stringa tradotta
        if (translations[currentLanguage].ContainsKey(key))
        {
            return translations[currentLanguage][key];
        }
        else
        {
            Debug.LogError($"Chiave di localizzazione '{key}' non trovata per la lingua '{currentLanguage}'");
            // A missing key returns the key in square brackets, so the gap shows on screen instead
            // of throwing.
            return $"[{key}]"; // Ritorna la chiave tra parentesi quadre come fallback
        }
    }

    /// <summary>
    /// Chiamato da LanguageManager quando cambia la lingua
    /// Aggiorna tutti i testi della scena di gioco
    /// </summary>
    public void UpdateLocalizedTexts()
    {
        // Aggiorna testo del timer
        if (!giocoFinito && timerText != null && punteggioText != null)
        {
            timerText.text = GetLocalizedString("timer_prefix") + Mathf.FloorToInt(tempoDiGioco).ToString();

            // Aggiorna testo punteggio in tempo reale
            if (scriptMarcata != null)
            {
                float currentScore = scriptMarcata.GetAreaTotale();
                punteggioText.text = GetLocalizedString("lands_marked") + currentScore.ToString("F1");
            }
        }
    }
}
