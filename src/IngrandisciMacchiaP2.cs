using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Player 2 copy of the stain behaviour, with its own position dictionary and event; the sorting
/// counter is shared with player 1.
/// </summary>
public class IngrandisciMacchiaP2 : StateMachineBehaviour
{
    [Header("Fase di Scaling")]
    [Tooltip("Moltiplicatore per la scala iniziale")]
    public float initialScaleMultiplier = 0.2f;
    /// <summary>
    /// Sampled with seconds since scaling began; the default curve goes from 1 at 0 s to 2 at 1 s
    /// and stays at 2 afterwards.
    /// </summary>
    [Tooltip("Curva di animazione che determina la velocità in ogni punto dell'animazione")]
    public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 1, 1, 2);
    // Proprietà finale accessibile esternamente
    public Vector3 finalScale { get; private set; }
    /// <summary>
    /// Restored on exit so each action begins from the object's own size.
    /// </summary>
    private Vector3 originalScale;
    private Vector3 initialScale;
    // Dizionario per tenere traccia delle macchie considerando solo la position
    private static Dictionary<Vector3, GameObject> macchiePosizionateP2 = new Dictionary<Vector3, GameObject>();

    [Header("Elementi")]
    public GameObject macchia; // prefab della macchia
    public Sprite[] marcaSprites; // lista di sprite da cui scegliere

    // Riferimento al Transform dell'oggetto
    private Transform objectTransform;
    /// <summary>
    /// Counts only from the frame scaling begins, not from state entry.
    /// </summary>
    private float timeElapsed;
    private bool hasStartedScaling = false;

    // Usa List, action e i metodi per accedere all'instanza di macchia generata (il prefab), mi serviva l'instanza dell'oggetto per lo sprites
    public static event System.Action<Vector3, int> OnMacchiaCreatoP2;
    

    /// <summary>
    /// Resets timer and flag on each entry because the behaviour instance is reused between
    /// actions.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Memorizza il Transform dell'oggetto che possiede l'Animator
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
    /// The object stays invisible at zero scale until "macchiando" becomes true, then jumps once to
    /// the initial scale.
    /// </summary>
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (objectTransform != null)
        {
            // Se il parametro booleano diventa true e non abbiamo ancora iniziato la scalatura...
            if (animator.GetBool("macchiando") && !hasStartedScaling)
            {
                hasStartedScaling = true;
                // imposta subito la scala al valore iniziale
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
    /// If scaling never started, the recorded final scale is zero.
    /// </summary>
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (objectTransform != null)
        {
            // Salvo la scala che è stata raggiunta come scala finale
            finalScale = objectTransform.localScale;
            Debug.Log("Player 2 - finalScale " + finalScale);

            // Posizione spawn macchia
            Vector3 spawnPosition = objectTransform.position + new Vector3(-0.3f, 0f, 0f);

            // Controlla se esiste già una macchia in quella posizione
            if (!PosizioneGiaMarcataP2(spawnPosition))
            {
                CreaMacchiaP2(spawnPosition);
            }
            else
            {
                // Controllo se la nuova macchia è più grande di quella già esistente
                // (la scala salvata comprende l'ingrandimento fisso di 0.16 per asse)
                if ((finalScale + (Vector3.one * 0.8f * 0.2f)).magnitude > macchiePosizionateP2[spawnPosition].transform.localScale.magnitude)
                {
                    Debug.Log("Player 2 - Nuova macchia più grande, sovrascrivo la precedente.");
                    SovrascriviMacchiaP2(spawnPosition);
                }
                else
                {
                    Debug.Log("Player 2 - Posizione già marcata con una macchia maggiore o uguale.");
                }
            }
        }

        // Ripristina la scala originale
        objectTransform.localScale = originalScale;
    }

    // Creazione macchia
    private void CreaMacchiaP2(Vector3 spawnPosition)
    {
        // Creazione macchia
        GameObject nuovaMacchia = UnityEngine.Object.Instantiate(macchia, spawnPosition, Quaternion.identity);

        // Applica la scalatura finale alla macchia appena creata
        nuovaMacchia.transform.localScale = finalScale + (Vector3.one * 0.8f * 0.2f);

        // The fixed 0.16 added on every axis means even a zero final scale produces a visible
        // stain.
        Debug.Log("Player 2 - Macchia spawnata a: " + nuovaMacchia.transform.position);

        // Assegna il livello di ordine in base al numero di macchie creato
        SpriteRenderer sr = nuovaMacchia.GetComponent<SpriteRenderer>();

        // The sprite array must be assigned; with no sprites the stain keeps its prefab sprite and
        // gets no sorting order.
        if (sr != null && marcaSprites.Length > 0)
        {
            // Selezione sprite casuale
            sr.sprite = marcaSprites[UnityEngine.Random.Range(0, marcaSprites.Length)];
            sr.sortingLayerName = "Macchie";
            // The counter is shared with player 1, so stains from both players stack in creation
            // order.
            sr.sortingOrder = MacchiaOrderManager.ordineCorrente++;

            Debug.Log($"Player 2 - Sprite assegnato! Order: {sr.sortingOrder}");
        }
        else
        {
            Debug.LogError("Player 2 - SpriteRenderer o sprite non trovati!");
        }

        // Triggera l'evento per informare che è stata creata una macchia
        OnMacchiaCreatoP2?.Invoke(finalScale, 1);
        
        // Aggiorna il dizionario (si può anche usare la posizione come chiave se non si vogliono sovrastasi di macchie)
        macchiePosizionateP2[spawnPosition] = nuovaMacchia;
    }

    // Funzione per sovrascrivere la macchia in base alla più grossa creata, elimina quella con meno Vector
    private void SovrascriviMacchiaP2(Vector3 spawnPosition)
    {
        // Elimina la macchia esistente
        UnityEngine.Object.Destroy(macchiePosizionateP2[spawnPosition]);
        
        // Crea una nuova macchia più grande
        CreaMacchiaP2(spawnPosition);
    }

    // Controlla se le posizioni sono uguali (se non ci sono macchie sovrapposte)
    private bool PosizioneGiaMarcataP2(Vector3 posizione)
    {
        // A spot whose stain is gone (an earlier round's) is free.
        return macchiePosizionateP2.TryGetValue(posizione, out GameObject esistente) && esistente != null;
    }
}
