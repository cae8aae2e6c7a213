/*
 * Shows the stored top scores as a generated list and waits for one player to confirm it. Show
 * builds one row per record under the content container. A coroutine then waits for the confirm
 * key or OnConfirmPressed, reports the confirmation to the winner calculator, hides the panel and
 * destroys the rows. After one confirmation, later Show calls only report again and return.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class LeaderboardPanel : MonoBehaviour
{
    [Header("UI References")]
    public GameObject panelObject;
    public TMP_Text titleText;
    public Transform contentContainer; // Il Content del ScrollView
    public KeyCode confirmKey = KeyCode.X; // Tasto per confermare

    [Header("Layout Settings")]
    public float recordHeight = 150f;
    public float normalFontSize = 60f;
    public float podiumFontSize = 80f;
    public float recordSpacing = 20f;
    public float titleFontSize = 150f;

    /// <summary>
    /// Rows created by PopulateLeaderboard, kept so ClearRecords can destroy them before a rebuild
    /// and after confirmation.
    /// </summary>
    private List<GameObject> currentEntries = new List<GameObject>();
    private bool inputPressed = false;
    [Header("Player Settings")]
    public int playerIndex;
    /// <summary>
    /// Set after confirmation so a later Show reports again instead of reopening the panel.
    /// </summary>
    private bool completato = false;

    void Start()
    {
        // The panel stays hidden until Show is called.
        if (panelObject != null)
            panelObject.SetActive(false);

        // Configura il ScrollView per il nuovo layout
        ConfigureLayout();
    }

    /// <summary>
    /// Gives the panel a 90% opaque black background and its own canvas sorted at 1000, adding
    /// either component only if it is missing; nothing happens without a panel RectTransform.
    /// </summary>
    private void ConfigureLayout()
    {
        if (panelObject != null && panelObject.GetComponent<RectTransform>() != null)
        {
            // Aggiungi Background se non esiste
            Image panelBackground = panelObject.GetComponent<Image>();
            if (panelBackground == null)
            {
                panelBackground = panelObject.AddComponent<Image>();
            }
            panelBackground.color = new Color(0f, 0f, 0f, 0.9f); // Nero semi trasparente

            // Aggiungi Canvas con sorting order alto
            Canvas panelCanvas = panelObject.GetComponent<Canvas>();
            if (panelCanvas == null)
            {
                panelCanvas = panelObject.AddComponent<Canvas>();
            }
            panelCanvas.overrideSorting = true;
            panelCanvas.sortingOrder = 1000; // Ordine alto per essere sopra tutto
        }
    }

    public void Show()
    {
        // Reporting again on a repeated call keeps the calculator's count complete even though the
        // panel is not shown twice.
        if (completato)
        {
            Debug.Log($"[LeaderboardPanel] Giocatore {playerIndex} ha già completato la leaderboard, salto.");
            if (CalcoloVincitore.instance != null)
            {
                CalcoloVincitore.instance.RegistraStepLeaderboardCompletato(playerIndex);
            }
            return;
        }

        Debug.Log($"[LeaderboardPanel] Show() chiamato per Player {playerIndex} (GameObject: {gameObject.name})");

        if (panelObject != null)
        {
            panelObject.SetActive(true);
            Debug.Log("[LeaderboardPanel] Panel attivato");
        }
        else
        {
            // Returning here skips the input wait, so no confirmation is reported from this call.
            Debug.LogError("[LeaderboardPanel] panelObject è NULL! Controlla l'Inspector.");
            return;
        }

        // Rows are rebuilt on every Show, so records added at game end appear.
        PopulateLeaderboard();
        StartCoroutine(WaitForInput());
    }

    private void PopulateLeaderboard()
    {
        Debug.Log("PopulateLeaderboard() iniziato - creazione dinamica");

        // Pulisci elementi precedenti
        ClearRecords();

        // Verifica che LeaderboardManager esista
        if (LeaderboardManager.Instance == null)
        {
            Debug.LogError("LeaderboardManager non trovato!");
            return;
        }

        // Carica i dati
        List<LeaderboardManager.LeaderboardRecord> topRecords = LeaderboardManager.Instance.GetTopRecords(10);
        Debug.Log($"Trovati {topRecords.Count} record nella leaderboard");

        // Crea dinamicamente i record
        for (int i = 0; i < topRecords.Count; i++)
        {
            // Crea contenitore per il record
            GameObject recordObj = new GameObject($"LeaderboardRecord_{i}");
            // Passing false keeps local values, so the row is laid out by the settings below
            // rather than by its world position.
            recordObj.transform.SetParent(contentContainer, false);
            currentEntries.Add(recordObj);

            // Aggiungi RectTransform
            RectTransform recordRect = recordObj.AddComponent<RectTransform>();

            // Imposta posizione e dimensioni
            recordRect.anchorMin = new Vector2(0f, 1f);
            // Anchors span the container's full width at its top edge; a zero sizeDelta width
            // makes the row exactly that wide, and the top pivot makes the y offset count down
            // from the top.
            recordRect.anchorMax = new Vector2(1f, 1f);
            recordRect.pivot = new Vector2(0.5f, 1f);
            // With the defaults, row 2 (third place) sits at y = -340.
            recordRect.anchoredPosition = new Vector2(0f, -i * (recordHeight + recordSpacing));
            recordRect.sizeDelta = new Vector2(0f, recordHeight);

            // Only the first three rows get the larger font; below, the same three get their own
            // colors.
            bool isPodium = (i < 3);

            // Formatta il punteggio correttamente
            string formattedScore = FormatScore(topRecords[i].punteggio);
            Debug.Log($"Record {i + 1}: nome={topRecords[i].nome}, punteggio raw={topRecords[i].punteggio}, punteggio formattato={formattedScore}");

            // Crea i vari elementi
            var posText = CreateText(recordObj, "Posizione", (i + 1).ToString(), TextAlignmentOptions.Left, 0f, 150f, isPodium);
            var nameText = CreateText(recordObj, "Nome", topRecords[i].nome, TextAlignmentOptions.Center, 0.5f, 500f, isPodium);
            var scoreText = CreateText(recordObj, "Punteggio", formattedScore, TextAlignmentOptions.Right, 1f, 200f, isPodium);

            // Colori per il podio
            Color textColor = Color.white;
            if (i == 0) textColor = new Color(1f, 0.84f, 0f); // Oro
            else if (i == 1) textColor = new Color(0.75f, 0.75f, 0.75f); // Argento
            else if (i == 2) textColor = new Color(0.8f, 0.5f, 0.2f); // Bronzo

            posText.color = textColor;
            nameText.color = textColor;
            scoreText.color = textColor;

            Debug.Log($"Creato record {i + 1}: {topRecords[i].nome} - {formattedScore}");
        }
    }

    /// <summary>
    /// Examples: 2,500,000 gives 2.5M, 1,234 gives 1.2K, and 999.9 gives 999 because scores under
    /// 1000 are floored, not rounded.
    /// </summary>
    private string FormatScore(float score)
    {
        // Formatta i numeri grandi
        if (score >= 1000000)
            return $"{score / 1000000f:F1}M";
        else if (score >= 1000)
            return $"{score / 1000f:F1}K";
        else
            return Mathf.FloorToInt(score).ToString();
    }

    /// <summary>
    /// Adds one text child to a row, anchored at horizontal fraction anchorX, vertically centered,
    /// with the given width and the row's height.
    /// </summary>
    private TextMeshProUGUI CreateText(GameObject parent, string name, string text, TextAlignmentOptions alignment, float anchorX, float width, bool usePodiumFont = false)
    {
        GameObject textObj = new GameObject(name);
        textObj.transform.SetParent(parent.transform, false);

        TextMeshProUGUI textComp = textObj.AddComponent<TextMeshProUGUI>();
        textComp.text = text;
        textComp.fontSize = usePodiumFont ? podiumFontSize : normalFontSize;
        textComp.alignment = alignment;
        textComp.color = Color.white;
        textComp.enableWordWrapping = false;
        // Usa sempre la font di fallback se non c'è font assegnata
        if (TMP_Settings.defaultFontAsset != null)
        {
            // The project's default TMP font is used when set. Otherwise a font is loaded from
            // Resources by path, and the font stays unset if no asset is found there.
            textComp.font = TMP_Settings.defaultFontAsset;
        }
        else
        {
            // Carica una font di default dal progetto
            textComp.font = Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF");
        }

        // Posizionamento
        RectTransform textRect = textComp.GetComponent<RectTransform>();
        textRect.anchorMin = new Vector2(anchorX, 0.5f);
        textRect.anchorMax = new Vector2(anchorX, 0.5f);
        textRect.pivot = new Vector2(anchorX, 0.5f);
        // Pivot equals anchor, so with anchorX 0 an x of width/2 moves a 150-wide text 75 units
        // right. The right-hand text moves the same way to the left, and other anchorX values keep
        // the default position.
        textRect.sizeDelta = new Vector2(width, recordHeight);

        // Offset orizzontale
        if (anchorX == 0f)
            textRect.anchoredPosition = new Vector2(width * 0.5f, 0);
        else if (anchorX == 0.5f)
            textRect.anchoredPosition = new Vector2(0, 0);
        else if (anchorX == 1f)
            textRect.anchoredPosition = new Vector2(-width * 0.5f, 0);

        return textComp;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame; the null check skips rows already destroyed,
    /// since destroyed objects compare equal to null.
    /// </summary>
    private void ClearRecords()
    {
        foreach (GameObject entry in currentEntries)
        {
            if (entry != null)
                Destroy(entry);
        }
        currentEntries.Clear();
    }

    private System.Collections.IEnumerator WaitForInput()
    {
        Debug.Log("WaitForInput() iniziato");
        // Clearing at the start keeps an earlier button press from confirming at once.
        inputPressed = false;

        yield return new WaitUntil(() => Input.GetKeyDown(confirmKey) || inputPressed);

        Debug.Log("Input ricevuto, registrazione completamento");

        if (CalcoloVincitore.instance != null)
        {
            // The confirmation is reported before the panel is hidden and the rows destroyed.
            CalcoloVincitore.instance.RegistraStepLeaderboardCompletato(playerIndex);
        }
        completato = true;

        if (panelObject != null)
        {
            panelObject.SetActive(false);
            Debug.Log("Panel nascosto");
        }

        ClearRecords();
        Debug.Log("WaitForInput() terminato");

    }

    /// <summary>
    /// On-screen confirm. It takes effect only while WaitForInput waits, because the flag is
    /// cleared when waiting starts.
    /// </summary>
    public void OnConfirmPressed()
    {
        inputPressed = true;
    }
}
