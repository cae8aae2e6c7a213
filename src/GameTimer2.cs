/*
 * Runs one player's timed round and the end-of-game screens that follow. A coroutine counts the
 * time down once a second, while Update mirrors the tank level onto its slider and reads the
 * marked area as the running score. When time runs out, FineGioco freezes that score, reports it
 * to the winner calculator and the leaderboard, and starts a coroutine that steps through the
 * result, win and leaderboard screens. Each step waits for Space or PremiSpace. Several steps also
 * poll the winner calculator until it reports a shared step as complete.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class GameTimer2 : MonoBehaviour
{
    // =================================
    // TIMER E PUNTEGGIO
    // =================================
    [Header("Timer e punteggio")]
    public float tempoDiGioco = 107f;
    public TMP_Text timerText;
    public TMP_Text punteggioText;

    public RectTransform punteggioTextRect;
    public RectTransform timerTextRect;

    public marcata scriptMarcata;
    /// <summary>
    /// Starting value and maximum of the tank slider; Update copies the current value onto the
    /// slider every frame while the game runs.
    /// </summary>
    public float livelloLiquido = 500f;
    public UnityEngine.UI.Slider serbatoioSlider;

    // =================================
    // PANNELLO FINE GIOCO
    // =================================
    [Header("Pannello fine gioco")]
    public GameObject pannelloFineGioco; // Primo Step: "Tempo scaduto"
    public GameObject haiVinto_P2;
    public GameObject haiPerso_P2;
    public GameObject Grosso2;
    public GameObject ImageGrosso2;
    public GameObject Vittoria2; // da assegnare dopo "Tempo scaduto"
    public GameObject bottoneRigioca_2;

    // =================================
    // ALTRI RIFERIMENTI
    // =================================
    [Header("Altri riferimenti")]
    public GameObject bottoneRigioca_1;
    public LeaderboardPanel leaderboardPanel;

    [Header("Mobile Controls")]
    public GameObject panelMobileControls;

    // =================================
    // IDENTIFICAZIONE GIOCATORE
    // =================================
    [Header("Player info")]
    public int playerIndex = 1; // Assegnalo da inspectgor: P1 = 0, P2 = 1
    /// <summary>
    /// Set once by FineGioco. It stops Update's refresh, blocks a second end-of-game run and keeps
    /// UpdateLocalizedTexts from overwriting the final texts.
    /// </summary>
    private bool giocoFinito = false;
    /// <summary>
    /// Last marked area read by Update. FineGioco shows, reports and records this value, so it is
    /// the area from the last frame before time ran out.
    /// </summary>
    private float punteggioFinale;
    /// <summary>
    /// Set by PremiSpace and cleared before each wait in the end sequence, so a press counts only
    /// for the step that is waiting.
    /// </summary>
    private bool spacePressed = false;

    // =================================
    // LOCALIZZAZIONE
    // =================================
    private Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>
    {
        {"IT", new Dictionary<string, string>
        {
            {"timer_prefix", "Tempo "},
            {"lands_marked", "Terre marcate "},
            {"lands_conquered", "Terre conquistate\n"}
        }},
        {"EN", new Dictionary<string, string>
        {
            {"timer_prefix", "Time "},
            {"lands_marked", "Marked lands "},
            {"lands_conquered", "Conquered lands\n"}
        }}
    };

    // =================================
    // FUNZIONI UNITY
    // =================================
    void Start()
    {
        // Without a language manager, the texts are first filled by the countdown's first tick and
        // by Update, using the fallback language.
        if (LanguageManager.Instance != null)
        {
            UpdateLocalizedTexts();
        }

        if (panelMobileControls != null)
            panelMobileControls.SetActive(true);

        punteggioText.gameObject.SetActive(true);

        // The slider starts full, with its maximum equal to the starting tank level.
        if (serbatoioSlider != null)
        {
            serbatoioSlider.maxValue = livelloLiquido;
            serbatoioSlider.value = livelloLiquido;
        }

        // All end-of-game objects start hidden until the end sequence shows them.
        if (pannelloFineGioco != null) pannelloFineGioco.SetActive(false);
        if (haiVinto_P2 != null) haiVinto_P2.SetActive(false);
        if (haiPerso_P2 != null) haiPerso_P2.SetActive(false);
        if (Vittoria2 != null) Vittoria2.SetActive(false);
        if (Grosso2 != null) Grosso2.SetActive(false);
        if (ImageGrosso2 != null) ImageGrosso2.SetActive(false);
        if (bottoneRigioca_2 != null) bottoneRigioca_2.SetActive(false);
        if (bottoneRigioca_1 != null) bottoneRigioca_1.SetActive(false);

        StartCoroutine(Countdown());
    }

    IEnumerator Countdown()
    {
        // Shows the whole seconds left, waits one second of game time, then subtracts one. With
        // the default 107, the display reads 107 down to 1, and FineGioco runs about 107 seconds
        // after Start.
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
        // After the end, the slider and running score are no longer refreshed, so the final values
        // stay on screen.
        if (giocoFinito) return;

        if (serbatoioSlider != null)
            serbatoioSlider.value = livelloLiquido;

        if (scriptMarcata != null)
        {
            punteggioFinale = scriptMarcata.GetAreaTotale();
            punteggioText.text = GetLocalizedString("lands_marked") + punteggioFinale.ToString("F1");
        }
    }

    void FineGioco()
    {
        if (giocoFinito)
        {
            return;
        }

        giocoFinito = true;

        if (panelMobileControls != null)
            panelMobileControls.SetActive(false);

        if (timerText != null)
            timerText.gameObject.SetActive(false);

        if (serbatoioSlider != null)
            serbatoioSlider.gameObject.SetActive(false);

        // Both languages' final label ends with a line break, so the label and the value sit on
        // two lines at the larger font; NoWrap keeps the number from wrapping further.
        punteggioText.text = GetLocalizedString("lands_conquered") + punteggioFinale.ToString("F1");
        punteggioText.fontSize = 100;
        punteggioText.textWrappingMode = TextWrappingModes.NoWrap;

        if (punteggioTextRect != null)
            punteggioTextRect.sizeDelta = new Vector2(700f, 250f);

        if (punteggioTextRect != null)
            punteggioTextRect.anchoredPosition = new Vector2(290f, 509f);

        if (timerTextRect != null)
            timerTextRect.anchoredPosition = new Vector2(2660f, -297f);

        // Overriding the sorting of the score's parent canvas with order 1000 draws it above
        // canvases with a lower order.
        Canvas punteggioCanvas = punteggioText.GetComponentInParent<Canvas>();
        if (punteggioCanvas != null)
        {
            punteggioCanvas.overrideSorting = true;
            punteggioCanvas.sortingOrder = 1000;
        }

        // Last sibling is drawn after its siblings under the same parent, so these rects appear on
        // top within their canvas.
        punteggioTextRect.SetAsLastSibling();

        // Porta in primo davanti anche il timer
        if (timerTextRect != null)
            timerTextRect.SetAsLastSibling();

        // Disabling the marking script stops the area from changing after the score has been
        // frozen.
        if (scriptMarcata != null)
            scriptMarcata.enabled = false;

        if (pannelloFineGioco != null) pannelloFineGioco.SetActive(true);

        // Se il manager esiste, registra la fine
        if (CalcoloVincitore.instance != null)
            CalcoloVincitore.instance.RegistraFineGioco(playerIndex, punteggioFinale);

        // Salva il punteggio nella leaderboard
        if (LeaderboardManager.Instance != null)
        {
            // The record is stored under the name found at playerIndex in the label manager's
            // NomeTerre list.
            string nomeTerra = MacchiaLabelManager.Instance.NomeTerre[playerIndex];
            LeaderboardManager.Instance.AddRecord(nomeTerra, punteggioFinale);
        }

        // AVVIA LA SEQUENZA COMPLETA
        StartCoroutine(SequenzaFineGioco());

    }

    /// <summary>
    /// Steps through the end screens in order: the end panel with the score hidden, the score back
    /// with the win or loss result, the large panel for a winner only, then the leaderboard and the
    /// replay buttons. Each manual step waits 0.2 seconds and clears spacePressed before waiting
    /// for Space or PremiSpace.
    /// </summary>
    IEnumerator SequenzaFineGioco()
    {
        // STEP 1: Nascondi punteggio
        punteggioText.gameObject.SetActive(false);

        if (timerTextRect != null)
            timerTextRect.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.2f);
        // Clearing after the short delay drops a button press made during the previous step;
        // otherwise the next WaitUntil would pass at once.
        spacePressed = false;

        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.Space) || spacePressed);

        // STEP 2: Ripristina punteggio
        punteggioText.gameObject.SetActive(true);

        if (timerTextRect != null)
            timerTextRect.gameObject.SetActive(false);
        punteggioTextRect.anchoredPosition = new Vector2(308f, 640f);

        // STEP 2: Aspetta che il manager dica che siamo pronti
        while (CalcoloVincitore.instance == null ||
               !CalcoloVincitore.instance.EntrambiIGiocatoriHannoFinito())
        {
            // Polls every frame until the calculator exists and EntrambiIGiocatoriHannoFinito
            // returns true, so the result below is read only after that.
            yield return null;
        }

        // SE PAREGGIO, mostra subito "HAI PERSO" E SALTA IL GROSSO
        if (CalcoloVincitore.instance.IsPareggio())
        {
            // A tie shows the loss panel without the victory marker.
            haiPerso_P2?.SetActive(true);
            Vittoria2?.SetActive(false);
            // NON mostrare il pannello Grosso
        }
        else if (CalcoloVincitore.instance.HaVinto(playerIndex))
        {
            haiVinto_P2?.SetActive(true);
            Vittoria2?.SetActive(true);
        }
        else
        {
            haiPerso_P2?.SetActive(true);
            Vittoria2?.SetActive(false);
        }

        yield return new WaitForSeconds(0.2f);
        spacePressed = false;

        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.Space) || spacePressed);

        haiVinto_P2?.SetActive(false);
        haiPerso_P2?.SetActive(false);
        Vittoria2?.SetActive(false);

        // STEP 3: Se ho vinto, mostra GROSSO
        if (CalcoloVincitore.instance != null && CalcoloVincitore.instance.HaVinto(playerIndex))
        {
            // Only when HaVinto is true does the large panel appear; otherwise the wait below runs
            // with the previous panels already hidden.
            Grosso2?.SetActive(true);
            ImageGrosso2?.SetActive(true);
        }

        yield return new WaitForSeconds(0.2f);
        spacePressed = false;

        yield return new WaitUntil(() => Input.GetKeyDown(KeyCode.Space) || spacePressed);



        Grosso2?.SetActive(false);
        ImageGrosso2?.SetActive(false);

        // ====================================
        // REGISTRA DI AVER COMPLETATO STEP 3
        // ====================================
        CalcoloVincitore.instance.RegistraStep3Completato(playerIndex);

        // After registering step 3, polls every frame until TuttiStep3Completati returns true, so
        // the leaderboard opens only after that shared point.
        while (!CalcoloVincitore.instance.TuttiStep3Completati())
        {
            yield return null;
        }

        // STEP 4: Mostra leaderboard
        yield return new WaitForSeconds(1.0f);
        spacePressed = false;

        Debug.Log("GameTimer2: Prima di mostrare la leaderboard");
        punteggioText.gameObject.SetActive(false);

        spacePressed = false;

        // Show may report the leaderboard step at once if this panel was already confirmed
        // earlier.
        if (leaderboardPanel != null)
        {
            Debug.Log("GameTimer2: LeaderboardPanel trovato, chiamo Show()");
            leaderboardPanel.Show();
        }
        else
        {
            Debug.LogError("GameTimer2: leaderboardPanel è NULL!");
        }

        // Aspetta che entrambi i giocatori abbiano confermato la leaderboard
        Debug.Log("GameTimer2: Aspetto che entrambi abbiano confermato la leaderboard...");
        // Polls every frame until the calculator reports every leaderboard confirmation; the
        // panel's own coroutine sends this player's one.
        while (!CalcoloVincitore.instance.TuttiHannoConfermatoLeaderboard())
        {

            yield return null;
        }

        // STEP 6: Mostra pulsante Rigioca
        if (bottoneRigioca_1 != null)
            bottoneRigioca_1.SetActive(true);

        // The score text is hidden again here because the leaderboard step had already hidden it
        // and the replay screen shows only the button.
        if (bottoneRigioca_2 != null)
        {
            punteggioText.gameObject.SetActive(false);
            bottoneRigioca_2.SetActive(true);
        }


    }

    /// <summary>
    /// On-screen alternative to Space. It advances whichever step is waiting in the end sequence,
    /// and a press made while no step waits is dropped by the next clear.
    /// </summary>
    public void PremiSpace()
    {
        spacePressed = true;
    }

    /// <summary>
    /// Looks up text for the current language, upper-cased so "en" matches "EN". An unknown
    /// language falls back to IT, and a missing key returns the key in brackets, so "foo" shows as
    /// "[foo]".
    /// </summary>
    private string GetLocalizedString(string key)
    {
        string currentLanguage = "IT";

        if (LanguageManager.Instance != null)
        {
            currentLanguage = LanguageManager.Instance.currentLanguage;
        }
        else
        {
            Debug.LogWarning("LanguageManager non trovato in GameTimer2 - uso lingua italiana di default");
        }

        currentLanguage = currentLanguage.ToUpper();

        if (!translations.ContainsKey(currentLanguage))
        {
            Debug.LogWarning("Lingua '" + currentLanguage + "' non supportata in GameTimer2 - uso IT come fallback");
            currentLanguage = "IT";
        }

        if (translations[currentLanguage].ContainsKey(key))
        {
            return translations[currentLanguage][key];
        }

        Debug.LogError("Chiave di localizzazione '" + key + "' non trovata per la lingua '" + currentLanguage + "' in GameTimer2");
        return "[" + key + "]";
    }

    /// <summary>
    /// Redraws the timer and score in the current language. It does nothing after the end, or when
    /// either text is unassigned, so the final score text is never replaced.
    /// </summary>
    public void UpdateLocalizedTexts()
    {
        if (!giocoFinito && timerText != null && punteggioText != null)
        {
            timerText.text = GetLocalizedString("timer_prefix") + Mathf.FloorToInt(tempoDiGioco).ToString();

            if (scriptMarcata != null)
            {
                float currentPoints = scriptMarcata.GetAreaTotale();
                punteggioText.text = GetLocalizedString("lands_marked") + currentPoints.ToString("F1");
            }
        }
    }

}
