using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Per-player blot painter: holding the mark key for 0.5 s starts particles, after another 0.5 s a
/// blot grows until release, and the tank is charged on release. Scoring runs only when the blot's
/// final scale arrives through RiceviScalaMacchia.
/// </summary>
public class marcata : MonoBehaviour
{
    public float velocitaEspansione = 1.0f;
    public Vector3 offsetPosizioneCerchio = new Vector3(0.0f, 0.0f, 0.1f); // Offset tra macchia e cerchio
    public float raggioMassimo = 100.0f;
    public KeyCode tastoMarca = KeyCode.Space;
    public Sprite pngSprite;
    public GameObject particellePrefab;
    public Animator macchiaAnimator;

    [Header("Parametri Punteggio")]
    public float moltiplicatorePunteggio = 1.0f;     // Moltiplicatore del punteggio
    public float bonusTempoTenuto = 0.1f;            // Punti bonus per ogni secondo di macchia grande
    public float penalitaSovrapposizione = 0.5f;     // Penalità per territorio già occupato (0-1)
    public float raggioMinimoPunteggio = 0.1f;       // Raggio minimo per ottenere punteggio
    public bool usaRadiceQuadrata = true;            // Mantiene bilanciamento tra macchie piccole/grandi

    [Header("Bilanciamento Macchie Piccole")]
    public float punteggioMinimoGarantito = 2.0f;    // Punteggio minimo per ogni macchia
    public float coefficienteLineare = 0.5f;         // 0-1: bilanciamento tra lineare (1.0) e circolare (0.0)
    public bool bonusMacchiePiccoleRapide = true;    // Attiva bonus per macchie piccole rapide
    public float bonusVelocita = 1.0f;               // Bonus per intervallo minimo tra macchie
    public float moltiplicatoreMappaFavorevole = 1.5f; // Bonus quando si marca sulla mappa favorevole

    [Header("Bonus Fusione Macchie")]
    public bool riceviBonusFusione = true;           // Partecipa ai bonus quando macchie si fondono
    public bool mostraLogBonus = true;               // Mostra log quando si attivano bonus

    [Header("Riferimenti")]
    public MonoBehaviour playerController;           // Riferimento allo script del player

    [Header("Bonus velocità di scatto")]
    private float tempoUltimaMacchia = 0f;           // Per tracciare le macchie rapide

    [Header("Bonus Orientamento Mappa")]
    public gestoreMappa riferimentoMappa;            // Riferimento alla mappa per verificare quale sprite è attivo

    [Header("Sistema Conquista Territorio Avversario")]
    public marcata avversario;                       // Riferimento allo script marcata dell'avversario
    public float moltiplicatoreConquista = 1.2f;     // Bonus quando si conquista territorio nemico
    public bool mostraLogConquista = true;           // Mostra log quando si conquista territorio nemico

    // Lista per tenere traccia delle macchie permanenti
    private List<MacchiaInfo> macchiePermanenti = new List<MacchiaInfo>();

    // Classe per memorizzare informazioni su ogni macchia
    [System.Serializable]
    public class MacchiaInfo
    {
        public Vector3 posizione;
        public float raggio;
        public float areaNetta;
        public bool conquistata; // Flag per tracciare se la macchia è stata conquistata

        public MacchiaInfo(Vector3 pos, float r, float area)
        {
            posizione = pos;
            raggio = r;
            areaNetta = area;
            conquistata = false;
        }
    }

    // Variabili gestione serbatoio
    public float velocitaRicarica = 15.0f;
    public float livelloLiquidoMax = 500f;
    public float ritardoRicarica = 2.0f;
    private bool serbatoioPienoPrecedente = true;

    // Riferimenti privati
    private GameObject currentMacchia;
    private GameObject particelle;
    private bool isExpanding = false;
    private bool isGenerating = false;
    private float tempoInizioPressione = 0f;
    private float punteggioTotale = 0f;

    // GameTimer di riferimento
    private MonoBehaviour gameTimer;
    private bool wasButtonPressedLastFrame = false;
    private float timerRitardoRicarica = 0f;

    // Identificatore player
    public int playerIndex = 0;

    // Variabili per tenere traccia delle dimensioni della macchia
    private Vector3 scalaUltimaMacchia = Vector3.zero;

    // Variabile per tenere traccia se la mappa è favorevole
    private bool mappaFavorevole = false;

    [Header("UI Indicatori Bonus")]
    public IndicatoreBonusUI indicatoreBonus;        // Riferimento per notifiche bonus su schermo

    /// <summary>
    /// Only playerIndex 0 and 1 subscribe to a scale event; any other index gets fusion bonuses but
    /// never scores a blot.
    /// </summary>
    void OnEnable()
    {
        // Sottoscrive in base a playerIndex
        if (playerIndex == 0)
        {
            IngrandisciMacchia.OnMacchiaCreato += RiceviScalaMacchia;
        }
        else if (playerIndex == 1)
        {
            IngrandisciMacchiaP2.OnMacchiaCreatoP2 += RiceviScalaMacchia;
        }

        // Sottoscrive all'evento di fusione delle macchie
        MacchiaLabelManager.OnFusioneAvvenuta += RiceviBonusFusione;
    }

    /// <summary>
    /// Unsubscribes with the same playerIndex branch as OnEnable, so playerIndex must not change
    /// while enabled or the static handler is left attached.
    /// </summary>
    void OnDisable()
    {
        // Rimuove la sottoscrizione all'evento
        if (playerIndex == 0)
        {
            IngrandisciMacchia.OnMacchiaCreato -= RiceviScalaMacchia;
        }
        else if (playerIndex == 1)
        {
            IngrandisciMacchiaP2.OnMacchiaCreatoP2 -= RiceviScalaMacchia;
        }

        // Rimuove la sottoscrizione all'evento di fusione
        MacchiaLabelManager.OnFusioneAvvenuta -= RiceviBonusFusione;
    }

    // Metodo chiamato quando viene ricevuto l'evento con la scala della macchia
    private void RiceviScalaMacchia(Vector3 scala, int playerIdx)
    {
        // Verifica che l'evento sia per questo player
        if (playerIdx == playerIndex)
        {
            // The event is shared by both instances of a player type, so the index check keeps one
            // player's final scale from scoring for the other.
            scalaUltimaMacchia = scala;
            Debug.Log($"Marcata Player {playerIndex}: Ricevuta scala macchia {scala}");

            // Aggiorna il punteggio immediatamente quando riceviamo il disegno finale
            AggiornaPunteggioConNuovaMacchia(scala);
        }
    }

    void Start()
    {
        // Trova il GameTimer appropriato - adatta per diversi tipi di timer
        if (playerIndex == 0)
        {
            // The tank level lives on the timer, not here; this component reads and writes it
            // through GetLivelloLiquido and SetLivelloLiquido.
            gameTimer = FindAnyObjectByType<GameTimer>();
        }
        else if (playerIndex == 1)
        {
            gameTimer = FindAnyObjectByType<GameTimer2>();
        }

        // Controlla subito lo stato della mappa all'avvio
        VerificaOrientamentoMappa();
    }

    // Metodo generico per ottenere livelloLiquido da qualsiasi tipo di timer
    private float GetLivelloLiquido()
    {
        // With no timer found the tank reads as empty, so every press is refused as an empty tank.
        if (gameTimer == null)
            return 0f;

        // Prova a convertire il timer in GameTimer o GameTimer2
        if (playerIndex == 0)
        {
            GameTimer timer = gameTimer as GameTimer;
            return timer != null ? timer.livelloLiquido : 0f;
        }
        else if (playerIndex == 1)
        {
            GameTimer2 timer = gameTimer as GameTimer2;
            return timer != null ? timer.livelloLiquido : 0f;
        }

        // Reached only for a playerIndex other than 0 or 1.
        return 0f;
    }

    /// <summary>
    /// Set when the favourable-map message shows and cleared only when the advantage is lost, so
    /// "REVERSE!" appears once per switch to the favourable sprite.
    /// </summary>
    private bool messaggioMappaGiaMostrato = false; // Flag per evitare messaggi multipli

    // Metodo per ricevere il bonus di fusione quando le macchie si uniscono
    private void RiceviBonusFusione(int playerIdx, int numeroGruppiFusi, float bonusCalcolato)
    {
        // Verifica che il bonus sia per questo player e che siamo abilitati a riceverlo
        if (playerIdx != playerIndex || !riceviBonusFusione) return;

        // Aggiunge il punteggio al totale del player
        punteggioTotale += bonusCalcolato;

        // The fusion bonus goes straight into the total with no multiplier, map bonus or minimum
        // applied.
        Debug.Log($"Player {playerIndex} - BONUS FUSIONE RICEVUTO! +{bonusCalcolato:F2} punti. " +
                 $"Gruppi fusi: {numeroGruppiFusi}. Nuovo totale: {punteggioTotale:F2}");

        // Mostra notifica visiva del bonus fusione
        if (indicatoreBonus != null)
        {
            // More than 2 merged groups shows the biggest label, exactly 2 the middle one,
            // otherwise the plain one.
            string testoFusione = numeroGruppiFusi > 2 ? "MEGA FUSION!" :
                                 numeroGruppiFusi > 1 ? "BIG FUSION!" : "FUSION!";
            indicatoreBonus.MostraTesto(testoFusione, transform);

            // Mostra anche il punteggio guadagnato
            indicatoreBonus.MostraNotificaPunteggio(bonusCalcolato, transform, new Vector3(0, 50f, 0));
        }
    }

    // Metodo generico per impostare livelloLiquido su qualsiasi tipo di timer
    private void SetLivelloLiquido(float valore)
    {
        if (gameTimer == null)
            return;

        // Prova a convertire il timer in GameTimer o GameTimer2
        if (playerIndex == 0)
        {
            GameTimer timer = gameTimer as GameTimer;
            if (timer != null)
                timer.livelloLiquido = valore;
        }
        else if (playerIndex == 1)
        {
            GameTimer2 timer = gameTimer as GameTimer2;
            if (timer != null)
                timer.livelloLiquido = valore;
        }
    }

    // Metodo per verificare se la mappa corrente è quella favorevole
    private void VerificaOrientamentoMappa()
    {
        // The previous state is kept so the message and the flag reset fire only on a transition,
        // not on every frame.
        bool precedenteStato = mappaFavorevole;

        if (riferimentoMappa == null)
        {
            // With no map reference the map bonus is simply off.
            mappaFavorevole = false;
            return;
        }

        // Ottiene il componente SpriteRenderer della mappa
        SpriteRenderer renderer = riferimentoMappa.GetComponent<SpriteRenderer>();
        if (renderer == null)
        {
            mappaFavorevole = false;
            return;
        }

        // Ottiene gli sprite normale e alternativo usando reflection poiché sono privati
        FieldInfo spriteNormaleField = typeof(gestoreMappa).GetField("spriteNormale", BindingFlags.NonPublic | BindingFlags.Instance);
        // The sprite fields are read by name through reflection, so renaming them in gestoreMappa
        // silently yields null here.
        FieldInfo spriteAlternativoField = typeof(gestoreMappa).GetField("spriteAlternativo", BindingFlags.NonPublic | BindingFlags.Instance);

        // If a field is missing, its sprite stays null and the comparison below matches only a
        // renderer whose sprite is also null.
        Sprite spriteNormale = null;
        Sprite spriteAlternativo = null;

        if (spriteNormaleField != null)
            spriteNormale = spriteNormaleField.GetValue(riferimentoMappa) as Sprite;
        if (spriteAlternativoField != null)
            spriteAlternativo = spriteAlternativoField.GetValue(riferimentoMappa) as Sprite;

        // Controlla quale sprite è attivo in base all'indice del player
        if (playerIndex == 0) // Player 1
        {
            // Player 1 ha vantaggio quando è attivo lo spriteNormale
            mappaFavorevole = (renderer.sprite == spriteNormale);
        }
        else if (playerIndex == 1) // Player 2
        {
            // Player 2 ha vantaggio quando è attivo lo spriteAlternativo
            mappaFavorevole = (renderer.sprite == spriteAlternativo);
        }

        // Mostra messaggio solo una volta quando si attiva il vantaggio
        if (mappaFavorevole && !precedenteStato && !messaggioMappaGiaMostrato)
        {
            messaggioMappaGiaMostrato = true;
            if (indicatoreBonus != null)
            {
                indicatoreBonus.MostraTesto("REVERSE!", transform);
            }
            if (mostraLogBonus)
                Debug.Log($"Player {playerIndex} - Mappa favorevole: {mappaFavorevole}");
        }

        // Resetta il flag quando si perde il vantaggio
        if (!mappaFavorevole && precedenteStato)
        {
            messaggioMappaGiaMostrato = false;
            if (mostraLogBonus)
                Debug.Log($"Player {playerIndex} - Mappa non più favorevole, flag ripristinato");
        }
    }

    /// <summary>
    /// Runs in order: map check, tank refill, input merge, press, release, growth. The release
    /// branch reads the tank value captured at the top of the frame.
    /// </summary>
    void Update()
    {
        // Controlla costantemente se la mappa corrente è quella favorevole per questo player
        VerificaOrientamentoMappa();

        // Ottiene il livello liquido attuale
        float livelloLiquidoAttuale = GetLivelloLiquido();

        // Gestione della ricarica del serbatoio
        if (gameTimer != null)
        {
            // Se stanno generando una nuova macchia, non ricaricare
            if (isGenerating)
            {
                // Any active generation restarts the refill delay, so refilling begins only
                // ritardoRicarica seconds after the last blot stops.
                timerRitardoRicarica = 0f;
            }
            else
            {
                // Aumenta il timer di ritardo della ricarica
                timerRitardoRicarica += Time.deltaTime;

                // Se è passato abbastanza tempo e il serbatoio non è pieno, ricarica
                if (timerRitardoRicarica >= ritardoRicarica && livelloLiquidoAttuale < livelloLiquidoMax)
                {
                    // Calcola la ricarica in base al tempo trascorso dall'ultimo frame
                    livelloLiquidoAttuale += velocitaRicarica * Time.deltaTime;

                    // Non superare il massimo
                    if (livelloLiquidoAttuale > livelloLiquidoMax)
                    {
                        livelloLiquidoAttuale = livelloLiquidoMax;
                    }

                    SetLivelloLiquido(livelloLiquidoAttuale);
                }
            }

            // Keyboard input always counts; the controller flag below is OR'ed in, so either
            // source can start or end a blot.
            bool isHeld = Input.GetKey(tastoMarca);
            bool isPressed = Input.GetKeyDown(tastoMarca);
            bool isReleased = Input.GetKeyUp(tastoMarca);

            // Controlla se il player sta disegnando attraverso il PlayerController
            if (playerController != null)
            {
                // Accede alla variabile isMarcaButtonPressed del PlayerController tramite reflection
                FieldInfo buttonPressedField = playerController.GetType().GetField("isMarcaButtonPressed");

                if (buttonPressedField != null)
                {
                    bool currentButtonState = (bool)buttonPressedField.GetValue(playerController);

                    // Rileva cambiamenti di input
                    bool buttonJustPressed = currentButtonState && !wasButtonPressedLastFrame;
                    bool buttonJustReleased = !currentButtonState && wasButtonPressedLastFrame;

                    // Combina input da tastiera e cambiamenti di stato del bottone
                    isPressed = isPressed || buttonJustPressed;
                    isReleased = isReleased || buttonJustReleased;
                    isHeld = isHeld || currentButtonState;

                    // Salva lo stato attuale per il prossimo frame
                    wasButtonPressedLastFrame = currentButtonState;
                }
            }

            // Attiva animazione quando iniziamo a premere mentre il serbatoio superiore al 0%
            if (isPressed && !isGenerating)
            {
                // A press with the tank at or below zero is refused, shows the empty-tank notice
                // and ends this frame's Update early, skipping the release and growth steps.
                if (livelloLiquidoAttuale <= 0)
                {
                    // Se il serbatoio è vuoto, non permettere la generazione e ferma animazione
                    isGenerating = false;
                    isExpanding = false;
                    if (macchiaAnimator != null)
                    {
                        macchiaAnimator.SetBool("macchiando", false);
                    }
                    StopParticles();

                    // Mostra notifica serbatoio vuoto
                    if (indicatoreBonus != null)
                    {
                        indicatoreBonus.MostraSerbatoioVuoto(transform);
                    }

                    return;
                }

                // The isGenerating check stops a second press from starting a second coroutine
                // while one is running.
                macchiaAnimator?.SetBool("macchiando", true);
                tempoInizioPressione = Time.time; // Registra quando abbiamo iniziato
                StartCoroutine(GenerateMacchiaWithDelay());
            }

            // Fine disegno 
            if (isReleased)
            {
                // A release before the blot exists (within the first second) only cancels; no
                // liquid is consumed. A blot held at its cap is no longer expanding but still exists.
                if (isExpanding || currentMacchia != null)
                {
                    macchiaAnimator?.SetBool("macchiando", false);

                    // Ferma l'espansione e mantiene la macchia
                    isExpanding = false;
                    isGenerating = false;

                    // Sottrai dal serbatoio il liquido corrispondente alla grandezza raggiunta e forza per ottenere grandi consumi senza intaccare il punteggio
                    if (gameTimer != null && currentMacchia != null)
                    {
                        // Calcola quanto è cresciuta la macchia durante la pressione
                        float liquidoConsumato = Mathf.Clamp(currentMacchia.transform.localScale.x, 0.05f, 100);
                        liquidoConsumato = liquidoConsumato * 10f;

                        float livelloDaSottrarre = livelloLiquidoAttuale - liquidoConsumato;

                        SetLivelloLiquido(livelloDaSottrarre);
                        Debug.Log($"Player {playerIndex} - Consumo liquido alla fine pressione: " + liquidoConsumato.ToString());
                    }
                    currentMacchia = null;

                    StopParticles();
                }
                else
                {
                    macchiaAnimator?.SetBool("macchiando", false);

                    // Se stiamo ancora caricando (non ancora espandendo): la macchia in attesa non nasce
                    isGenerating = false;
                    StopAllCoroutines();
                    StopParticles();
                }
            }

            // Espandi la macchia corrente solo se stiamo premendo
            if (isExpanding && currentMacchia != null)
            {
                // Half the scale is treated as the radius: raggioMassimo 100 caps the scale at
                // 200.
                float raggioCorrente = currentMacchia.transform.localScale.x / 2f;
                if (raggioCorrente < raggioMassimo)
                {
                    // Considera la dimensione iniziale della macchia e crescila gradualmente
                    float increaseModifier = velocitaEspansione / (1 + (raggioCorrente * 0.02f));
                    currentMacchia.transform.localScale += Vector3.one * increaseModifier * Time.deltaTime;
                }
                else
                {
                    // Reaching the cap snaps the scale and stops growth, but isGenerating stays
                    // true until the key is released, so the tank does not refill meanwhile.
                    currentMacchia.transform.localScale = Vector3.one * raggioMassimo * 2f;
                    isExpanding = false;
                }
            }
        }
    }

    /// <summary>
    /// Two 0.5 s waits: the hold is checked after the first, and the blot appears after the second.
    /// A release before the blot appears stops this coroutine and the particles.
    /// </summary>
    IEnumerator GenerateMacchiaWithDelay()
    {
        // Ottiene il livello liquido attuale
        float livelloLiquidoAttuale = GetLivelloLiquido();

        // Controlla di nuovo il livello liquido prima di iniziare effettivamente
        if (livelloLiquidoAttuale <= 0)
        {
            yield break; // Esce dalla coroutine se il serbatoio è vuoto
        }

        isGenerating = true;

        // WaitForSeconds uses scaled time, so a pause with timeScale 0 freezes this delay too.
        yield return new WaitForSeconds(0.5f);

        bool isHeld = Input.GetKey(tastoMarca);

        // Controlla anche lo stato del PlayerController per input bottone
        if (playerController != null)
        {
            FieldInfo buttonPressedField = playerController.GetType().GetField("isMarcaButtonPressed");
            if (buttonPressedField != null)
            {
                bool currentButtonState = (bool)buttonPressedField.GetValue(playerController);
                isHeld = isHeld || currentButtonState;
            }
        }

        if (isHeld)
        {
            // Crea particelle se definite
            if (particellePrefab != null)
            {
                // The particles are parented to this object first, then reparented to the blot
                // once it exists.
                particelle = Instantiate(particellePrefab, transform.position + offsetPosizioneCerchio, Quaternion.identity);
                particelle.transform.SetParent(transform);
            }

            yield return new WaitForSeconds(0.5f);

            // Crea una nuova macchia
            currentMacchia = new GameObject("Macchia");
            SpriteRenderer spriteRenderer = currentMacchia.AddComponent<SpriteRenderer>();

            if (particelle != null)
            {
                particelle.transform.SetParent(currentMacchia.transform);
            }

            // Posiziona la macchia DIETRO il cerchio usando il suo Z position
            Vector3 pos = currentMacchia.transform.position;
            currentMacchia.transform.position = new Vector3(pos.x, pos.y, -0.1f); // Z dietro il cerchio

            spriteRenderer.sortingLayerName = "Foreground";
            spriteRenderer.sortingOrder = 10; // Sotto il cerchio

            // Inizia l'espansione
            isExpanding = true;
        }
        else
        {
            isGenerating = false;
        }
    }

    void StopParticles()
    {
        if (particelle != null)
        {
            ParticleSystem pSystem = particelle.GetComponent<ParticleSystem>();
            if (pSystem != null)
            {
                pSystem.Stop();
            }
        }
    }

    /// <summary>
    /// Score order: minimum radius check, conquest, linear/area mix plus speed bonus and base
    /// minimum, own-overlap reduction, hold-time bonus, optional square root, multiplier, map
    /// bonus, conquest bonus, final minimum.
    /// </summary>
    void AggiornaPunteggioConNuovaMacchia(Vector3 scala)
    {
        // --- Calcolo del raggio effettivo della macchia ---
        // Il raggio effettivo considera anche la dimensione del cerchio giallo
        float raggioMacchia = (scala.x + 0.8f) / 2f;

        // Verifica raggio minimo solo per la macchia (non il cerchio)
        if (raggioMacchia < raggioMinimoPunteggio)
        {
            Debug.Log($"Player {playerIndex} - Macchia troppo piccola (raggio={raggioMacchia:F3}), nessun punto");
            return;
        }

        // --- Posizione effettiva della macchia ---
        Vector3 posizioneMacchiaEffettiva = transform.position + new Vector3(-0.3f, 0f, 0f);

        // --- Sistema di conquista territorio avversario ---
        float territorioConquistato = 0f;
        bool conquistaAvvenuta = false;

        if (avversario != null)
        {
            // Conquest runs before this blot is added to its own list, and it already takes points
            // from the opponent even if this blot later scores little.
            territorioConquistato = ConquistaTerritorioAvversario(posizioneMacchiaEffettiva, raggioMacchia);
            if (territorioConquistato > 0f)
            {
                conquistaAvvenuta = true;
                if (mostraLogConquista)
                {
                    Debug.Log($"Player {playerIndex} - CONQUISTATO territorio nemico! Area: {territorioConquistato:F2}");
                }
            }
        }

        // --- Calcolo area della macchia (solo la macchia, non il cerchio) ---
        float areaMacchia = Mathf.PI * raggioMacchia * raggioMacchia;

        // --- Calcolo punteggio bilanciato ---
        // Formula che combina lineare e circolare per bilanciare le macchie piccole
        float punteggioLineare = (raggioMacchia * 2f) * coefficienteLineare;
        float punteggioCircolare = areaMacchia * (1f - coefficienteLineare);
        float areaBase = punteggioLineare + punteggioCircolare;

        // --- Bonus per macchie piccole rapide ---
        float bonusMacchiePiccole = 0f;
        if (bonusMacchiePiccoleRapide)
        {
            // Compares this press start with the previous blot's recording time, so the bonus
            // needs a press within 0.05 s of the last score update. A value of 0 means no previous
            // blot.
            float intervallo = tempoInizioPressione - tempoUltimaMacchia;
            // Bonus se l'intervallo tra macchie è molto breve
            if (tempoUltimaMacchia > 0f && intervallo > 0f && intervallo < 0.05f)
            {
                bonusMacchiePiccole = bonusVelocita;
                Debug.Log($"Player {playerIndex} - BONUS VELOCITÀ TRA MACCHIE! intervallo={intervallo:F3}s, bonus={bonusMacchiePiccole:F2}");

                // Notifica bonus velocità
                if (indicatoreBonus != null)
                {
                    indicatoreBonus.MostraBonusVelocita(bonusMacchiePiccole, intervallo);
                }
            }
        }
        // Recorded whether or not the bonus applied, so the next interval is measured from this
        // blot.
        tempoUltimaMacchia = Time.time;

        // Aggiungi punteggio minimo garantito + bonus velocità
        areaBase = areaBase + bonusMacchiePiccole + punteggioMinimoGarantito;

        // --- Calcolo area netta considerando sovrapposizioni ---
        float areaNetta = CalcolaAreaNettaConSovrapposizioni(posizioneMacchiaEffettiva, raggioMacchia, areaBase);

        // --- Calcolo bonus tempo ---
        if (bonusTempoTenuto > 0f && tempoInizioPressione > 0f)
        {
            // Measured from press start to when the scale event arrives, so it includes the 1 s
            // startup delay: only time beyond 1 s counts.
            float durataMacchia = Time.time - tempoInizioPressione;
            // Bonus proporzionale alla durata (più lungo = più bonus)
            if (durataMacchia > 1f)
            {
                float bonusTempo = (durataMacchia - 1f) * bonusTempoTenuto;
                areaNetta += bonusTempo;
                Debug.Log($"Player {playerIndex} - Bonus tempo grande: {bonusTempo:F2}");

                // Notifica bonus tempo
                if (indicatoreBonus != null)
                {
                    indicatoreBonus.MostraBonusTempo(bonusTempo, durataMacchia);
                }
            }
        }

        // --- Applica bilanciamento e moltiplicatore ---
        if (usaRadiceQuadrata && areaNetta > 0f)
        {
            // Square root compresses large scores: 4 becomes 20 and 100 becomes 100.
            areaNetta = Mathf.Sqrt(areaNetta) * 10f; // Radice quadrata con fattore di scala
        }

        areaNetta = areaNetta * moltiplicatorePunteggio;

        // --- Bonus orientamento mappa ---
        if (mappaFavorevole)
        {
            float puntiBase = areaNetta;
            // Applied after the square root and the multiplier, but before the conquest bonus,
            // which is not multiplied by the map bonus.
            areaNetta = areaNetta * moltiplicatoreMappaFavorevole;

            if (mostraLogBonus)
            {
                Debug.Log($"Player {playerIndex} - BONUS MAPPA ATTIVO! {puntiBase:F2} -> {areaNetta:F2} (x{moltiplicatoreMappaFavorevole})");
            }
        }

        // --- Bonus conquista territorio nemico ---
        if (conquistaAvvenuta)
        {
            float bonusConquista = territorioConquistato * moltiplicatoreConquista;
            areaNetta += bonusConquista;

            if (mostraLogConquista)
            {
                Debug.Log($"Player {playerIndex} - BONUS CONQUISTA! +{bonusConquista:F2} punti");
            }

            // Notifica bonus conquista
            if (indicatoreBonus != null)
            {
                indicatoreBonus.MostraBonusConquista(territorioConquistato);
            }
        }

        // --- Applica punteggio minimo ---
        areaNetta = Mathf.Max(punteggioMinimoGarantito, areaNetta);

        // --- Aggiorna punteggio ---
        punteggioTotale += areaNetta;

        // --- Registra la macchia con il manager dei label ---
        MacchiaLabelManager.Instance.RegisterMacchia(posizioneMacchiaEffettiva, raggioMacchia, playerIndex);

        // --- Notifica finale del punteggio guadagnato ---
        if (indicatoreBonus != null)
        {
            indicatoreBonus.MostraNotificaPunteggio(areaNetta, transform);
        }

        // --- Salva info macchia ---
        macchiePermanenti.Add(new MacchiaInfo(posizioneMacchiaEffettiva, raggioMacchia, areaNetta));

        Debug.Log($"Player {playerIndex} - Nuova macchia: raggio={raggioMacchia:F2}, punti={areaNetta:F2}, TOTALE={punteggioTotale:F2}");
    }

    // Metodo per calcolare l'area netta considerando le sovrapposizioni con macchie esistenti
    float CalcolaAreaNettaConSovrapposizioni(Vector3 nuovaPosizione, float nuovoRaggio, float areaBase)
    {
        // The first blot skips the overlap check and keeps its full base.
        if (macchiePermanenti.Count == 0)
        {
            return areaBase; // Nessuna macchia precedente, area completa
        }

        float areaSovrapposta = 0f;

        // Calcola l'area totale sovrapposta con tutte le macchie precedenti
        foreach (MacchiaInfo macchiaEsistente in macchiePermanenti)
        {
            float distanza = Vector3.Distance(nuovaPosizione, macchiaEsistente.posizione);
            float sommaRaggi = nuovoRaggio + macchiaEsistente.raggio;

            // Se le macchie si sovrappongono
            if (distanza < sommaRaggi)
            {
                float areaSovrapposizione = CalcolaAreaIntersezione(nuovoRaggio, macchiaEsistente.raggio, distanza);
                // The penalised share of each intersection is removed: with
                // penalitaSovrapposizione 0.5, half of the shared area. Overlaps with several
                // blots add up, and the result can drop below zero before the clamp.
                areaSovrapposta += areaSovrapposizione * penalitaSovrapposizione;

                Debug.Log($"Player {playerIndex} - Sovrapposizione rilevata: area persa={areaSovrapposizione * penalitaSovrapposizione:F2}");
            }
        }

        // Overlap is subtracted from a score (base points plus bonuses), not from a geometric
        // area, so units mix here.
        return Mathf.Max(0f, areaBase - areaSovrapposta);
    }

    // Metodo per calcolare l'area di intersezione tra due cerchi
    float CalcolaAreaIntersezione(float raggio1, float raggio2, float distanza)
    {
        // Caso 1: Cerchi non si intersecano o sono tangenti esterni
        if (distanza >= raggio1 + raggio2)
        {
            // Touching circles give zero, matching the strict < checks used by the callers.
            return 0f;
        }

        // Caso 2: Un cerchio è completamente dentro l'altro
        if (distanza <= Mathf.Abs(raggio1 - raggio2))
        {
            // Area del cerchio più piccolo = area intersezione
            return Mathf.PI * Mathf.Min(raggio1, raggio2) * Mathf.Min(raggio1, raggio2);
        }

        // Caso 3: Intersezione parziale - formula principale

        float d = distanza;
        float r = raggio1;
        float R = raggio2;

        // Calcolo dei termini della formula standard
        // A = r² × arccos((d² + r² - R²)/(2×d×r)) + R² × arccos((d² + R² - r²)/(2×d×R)) - 0.5√[(r+R-d)(d+r-R)(d-r+R)(d+r+R)]

        // Primo termine: contributo del cerchio 1
        float term1 = r * r * Mathf.Acos((d * d + r * r - R * R) / (2f * d * r));

        // Secondo termine: contributo del cerchio 2  
        float term2 = R * R * Mathf.Acos((d * d + R * R - r * r) / (2f * d * R));

        // Terzo termine: sottrae l'area del quadrilatero
        float product = (r + R - d) * (d + r - R) * (d - r + R) * (d + r + R);

        float sqrtTerm = Mathf.Sqrt(product);
        float term3 = 0.5f * sqrtTerm;

        // Area finale dell'intersezione
        float areaIntersezione = term1 + term2 - term3;

        return areaIntersezione;
    }

    // Metodo pubblico per ottenere il punteggio totale (utile per sistema di classifica)
    public float GetAreaTotale()
    {
        return punteggioTotale;
    }

    // Metodo per ottenere la lista delle macchie (utile per debug o altri sistemi)
    public List<MacchiaInfo> GetMacchiePermanenti()
    {
        // Returns the live list, so the opponent's conquest marks entries here directly.
        return macchiePermanenti;
    }

    // Metodo per conquistare territorio dell'avversario e ottenere bonus
    float ConquistaTerritorioAvversario(Vector3 nuovaPosizione, float nuovoRaggio)
    {
        if (avversario == null) return 0f;

        // Ottiene la lista delle macchie dell'avversario
        List<MacchiaInfo> macchieAvversario = avversario.GetMacchiePermanenti();
        if (macchieAvversario == null || macchieAvversario.Count == 0) return 0f;

        float puntiConquistati = 0f;
        List<int> macchieConquistate = new List<int>(); // Traccia macchie parzialmente conquistate

        // Controlla sovrapposizione con ogni macchia dell'avversario
        for (int i = 0; i < macchieAvversario.Count; i++)
        {
            MacchiaInfo macchiaAvv = macchieAvversario[i];
            // Each opponent blot can be conquered only once; later overlaps ignore it.
            if (macchiaAvv.conquistata) continue; // Salta macchie già conquistate nei turni precedenti

            float distanza = Vector3.Distance(nuovaPosizione, macchiaAvv.posizione);
            float sommaRaggi = nuovoRaggio + macchiaAvv.raggio;

            // Usa la stessa formula di sovrapposizione del territorio proprio
            if (distanza < sommaRaggi)
            {
                // Controlla quanto è il territorio effettivamente sovrapposto
                float areaSovrapposizione = CalcolaAreaIntersezione(nuovoRaggio, macchiaAvv.raggio, distanza);
                float areaMacchiaTotale = Mathf.PI * macchiaAvv.raggio * macchiaAvv.raggio;
                float percentualeSovrapposta = areaSovrapposizione / areaMacchiaTotale;

                if (mostraLogConquista)
                {
                    Debug.Log($"Player {playerIndex} - Sovrapposizione con macchia nemica {i}: area={areaSovrapposizione:F2}, percentuale={percentualeSovrapposta * 100:F1}%");
                }

                // Conquista se c'è QUALSIASI sovrapposizione
                if (areaSovrapposizione > 0f)
                {
                    // Conquista la macchia completamente con PENALITÀ CORPOSA
                    float fattorePenalitaAvversario = 2.0f; // 200% di penalità (punitiva)
                    // The opponent loses twice the blot's points while this player gains its
                    // points once (times moltiplicatoreConquista later). Example: a 10-point blot
                    // costs the opponent 20 and gives 12 at 1.2.
                    float puntiDaSottrarreAvversario = macchiaAvv.areaNetta * fattorePenalitaAvversario;

                    avversario.SottraiPunti(puntiDaSottrarreAvversario);
                    puntiConquistati += macchiaAvv.areaNetta;
                    macchieConquistate.Add(i); // Traccia macchie conquistate anche parzialmente

                    if (mostraLogConquista)
                    {
                        Debug.Log($"Player {playerIndex} - MACCHIA NEMICA {i} CONQUISTATA COMPLETAMENTE (anche parziale)! " +
                                $"Punti sottratti all'avversario (base): {macchiaAvv.areaNetta:F2}, " +
                                $"Penalità applicata (corposa): {puntiDaSottrarreAvversario:F2}");
                    }
                }
            }
        }

        // Marca come conquistate le macchie colpite dopo il ciclo
        foreach (int index in macchieConquistate)
        {
            macchieAvversario[index].conquistata = true;
        }

        return puntiConquistati;
    }

    // Metodo per sottrarre punti (chiamato dall'avversario quando conquista territorio)
    public void SottraiPunti(float punti)
    {
        // Clamped at zero, so losses beyond the current total are not carried over.
        punteggioTotale -= punti;

        // Non permettere punteggi negativi
        if (punteggioTotale < 0f)
        {
            punteggioTotale = 0f;
        }

        if (mostraLogConquista)
        {
            Debug.Log($"Player {playerIndex} - TERRITORIO PERSO! -{punti:F2} punti. Nuovo totale: {punteggioTotale:F2}");
        }

        // Mostra notifica territorio perso
        if (indicatoreBonus != null)
        {
            indicatoreBonus.MostraPerdita(punti);
        }
    }

    // Metodo di debug per stampare tutte le macchie
    public void StampaMacchie()
    {
        Debug.Log($"Player {playerIndex} - Totale macchie: {macchiePermanenti.Count}, Punteggio totale: {punteggioTotale:F2}");
        for (int i = 0; i < macchiePermanenti.Count; i++)
        {
            MacchiaInfo info = macchiePermanenti[i];
            string statoConquista = info.conquistata ? " [CONQUISTATA]" : "";
            Debug.Log($"  Macchia {i}: pos={info.posizione}, raggio={info.raggio:F2}, area={info.areaNetta:F2}{statoConquista}");
        }
    }
}
