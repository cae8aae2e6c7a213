using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Animator state behaviour that grows the owner object while "macchiando" is true and, on state
/// exit, leaves a stain at the reached size; one stain is kept per exact position for player 1.
/// </summary>
public class IngrandisciMacchia : StateMachineBehaviour
{
    [Header("Fase di Scaling")]
    [Tooltip("Moltiplicatore per la scala iniziale")]
    public float initialScaleMultiplier = 0.2f;
    /// <summary>
    /// Sampled with seconds since scaling began, so the default curve multiplies the initial scale
    /// from 1 at 0 s to 2 at 1 s and holds 2 afterwards.
    /// </summary>
    [Tooltip("Curva di animazione che determina la velocità in ogni punto dell'animazione")]
    public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 1, 1, 2);
    // Proprietà finale accessibile esternamente
    public Vector3 finalScale { get; private set; }
    /// <summary>
    /// Read on every state entry and restored on exit, so the object returns to its own size after
    /// each action.
    /// </summary>
    private Vector3 originalScale;
    /// <summary>
    /// With scale (1,1,1) and the default multiplier 0.2 this is (0.2,0.2,0.2), growing to
    /// (0.4,0.4,0.4) once the curve reaches 2.
    /// </summary>
    private Vector3 initialScale;
    // Dizionario per tenere traccia delle macchie considerando solo la position
    private static Dictionary<Vector3, GameObject> macchiePosizionateP1 = new Dictionary<Vector3, GameObject>();

    [Header("Elementi")]
    public GameObject macchia; // prefab della macchia
    public Sprite[] marcaSprites; // lista di sprite da cui scegliere 

    // Riferimento al transform del nostro oggetto
    private Transform objectTransform;
    /// <summary>
    /// Counts only from the frame scaling starts, not from state entry, so time spent waiting for
    /// the parameter does not advance the curve.
    /// </summary>
    private float timeElapsed;
    private bool hasStartedScaling = false;

    // Usa List, action e i metodi per accedere all'instanza di macchia generata (il prefab), mi serviva l'instanza dell'oggetto per lo sprites
    public static event System.Action<Vector3, int> OnMacchiaCreato;

    /// <summary>
    /// Resets the timer and flag each time the state is entered, since the same behaviour instance
    /// is reused across actions.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Memorizza il transform dell'oggetto che possiede l'Animator
            objectTransform = animator.transform;
            
            // Salva la scala originale e calcola quella iniziale
            originalScale = objectTransform.localScale;
            initialScale = originalScale * initialScaleMultiplier;
            
            // Imposta inizialmente la scala a zero (così non si vedrà in partenza)
            objectTransform.localScale = Vector3.zero;
            timeElapsed = 0f;
            hasStartedScaling = false;
        }

        /// <summary>
        /// Until "macchiando" becomes true the object stays at zero scale; the flag makes the jump
        /// to the initial scale happen only once per state visit.
        /// </summary>
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (objectTransform != null)
            {
                // Se il parametro booleano diventa true e non abbiamo ancora iniziato la scalatura...
                if (animator.GetBool("macchiando") && !hasStartedScaling)
                {
                    hasStartedScaling = true;
                    // Imposta subito la scala al valore iniziale
                    objectTransform.localScale = initialScale;
                }
                
                // Se la scalatura è iniziata, applica l'animazione basata sulla curva
                if (hasStartedScaling)
                {
                    timeElapsed += Time.deltaTime;
                    
                    // Recupera il fattore dalla curva in base al tempo trascorso
                    float factor = scaleCurve.Evaluate(timeElapsed);
                    
                    // Calcola la scala corrente moltiplicando la scala iniziale per il fattore
                    objectTransform.localScale = initialScale * factor;
                }
            }
        }

        /// <summary>
        /// Records the reached scale and then places, replaces or skips the stain. If "macchiando"
        /// never became true, the scale read here is zero.
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (objectTransform != null)
            {
                // Salva la scala raggiunta come scala finale
                finalScale = objectTransform.localScale;
                Debug.Log("Player 1 - finalScale " + finalScale);

                // Posizione spawn macchia
                Vector3 spawnPosition = objectTransform.position + new Vector3(-0.3f, 0f, 0f);

                // Controlla se esiste già una macchia in quella posizione
                if (!PosizioneGiaMarcataP1(spawnPosition))
                {
                    CreaMacchiaP1(spawnPosition);
                }
                else
                {
                    // Controlla se la nuova macchia è più grande di quella già esistente
                    // (la scala salvata comprende l'ingrandimento fisso di 0.16 per asse)
                    if ((finalScale + (Vector3.one * 0.8f * 0.2f)).magnitude > macchiePosizionateP1[spawnPosition].transform.localScale.magnitude)
                    {
                        Debug.Log("Player 1 - Nuova macchia più grande, sovrascrivo la precedente.");
                        // Destroys the old stain and creates the new one, which is then drawn
                        // above all earlier ones.
                        SovrascriviMacchiaP1(spawnPosition);
                    }
                    else
                    {
                        Debug.Log("Player 1 - Posizione già marcata con una macchia maggiore o uguale.");
                    }
                }
            }

            // Ripristina la scala originale
            objectTransform.localScale = originalScale;
        }

        // Creazione macchia
        private void CreaMacchiaP1(Vector3 spawnPosition)
        {
            // Creazione macchia
            GameObject nuovaMacchia = UnityEngine.Object.Instantiate(macchia, spawnPosition, Quaternion.identity);

            // Applica la scalatura finale alla macchia appena creata
            nuovaMacchia.transform.localScale = finalScale + (Vector3.one * 0.8f * 0.2f);

            // Every stain is enlarged by a fixed 0.16 on each axis, so a reached scale of
            // (0.4,0.4,0.4) becomes (0.56,0.56,0.56).
            Debug.Log("Player 1 - Macchia spawnata a: " + nuovaMacchia.transform.position);

            // Assegna il livello di ordine in base al numero di macchie creato
            SpriteRenderer sr = nuovaMacchia.GetComponent<SpriteRenderer>();

            // An unset sprite array would throw here before the SpriteRenderer check, and the
            // stain then gets neither a sprite nor a sorting order.
            if (sr != null && marcaSprites.Length > 0)
                {
                    // Selezione di una sprite casuale dalla lista
                    sr.sprite = marcaSprites[UnityEngine.Random.Range(0, marcaSprites.Length)];
                    sr.sortingLayerName = "Macchie";
                    // The shared counter is incremented after it is read, so each stain from
                    // either player gets a higher order and draws above the previous ones.
                    sr.sortingOrder = MacchiaOrderManager.ordineCorrente++;

                    Debug.Log($"Player 1 - Sprite assegnato! Order: {sr.sortingOrder}");
                }
                else
                {
                    Debug.LogError("Player 1 - SpriteRenderer o sprite non trovati!");
                }

            // Triggera l'evento per informare che è stata creata una macchia
            OnMacchiaCreato?.Invoke(finalScale, 0);
            
            // Aggiorna il dizionario (si può anche usare la posizione come chiave se non si vogliono sovrastasi di macchie)
            macchiePosizionateP1[spawnPosition] = nuovaMacchia;
        }

        // Funzione per sovrascrivere la macchia in base alla più grossa creata, elimina quella con meno Vector
        private void SovrascriviMacchiaP1(Vector3 spawnPosition)
        {
            // Elimina la macchia esistente
            UnityEngine.Object.Destroy(macchiePosizionateP1[spawnPosition]);
            
            // Crea una nuova macchia più grande
            CreaMacchiaP1(spawnPosition);
        }

        // Controlla se le posizioni sono uguali (se non ci sono macchie sovrapposte)
        private bool PosizioneGiaMarcataP1(Vector3 posizione)
        {
            // Exact Vector3 equality keys the lookup, so positions that differ even slightly are
            // treated as separate spots; a spot whose stain is gone (an earlier round's) is free.
            return macchiePosizionateP1.TryGetValue(posizione, out GameObject esistente) && esistente != null;
        }
}
