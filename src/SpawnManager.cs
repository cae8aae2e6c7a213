/*
 * Collects the direct children of a container transform as spawn positions once in Awake, then
 * moves two player objects together to one of them, chosen at random or by index. Awake checks the
 * three Inspector references and returns early if any is missing, leaving spawnPoints null and
 * spawnCount zero. When spawning at start is enabled and points exist, the first random spawn is
 * deferred by 0.1 seconds through Invoke. SpawnPlayer clears the body's velocity, sets both the
 * transform and the Rigidbody2D position, and writes lastPosition on whichever controller
 * components the player carries.
 */
using UnityEngine;

public class SpawnManager : MonoBehaviour
{
    [Header("Riferimenti Player")]
    [Tooltip("Trascina qui il GameObject Player1")]
    public GameObject player1;
    
    [Tooltip("Trascina qui il GameObject Player2")]
    public GameObject player2;
    
    [Header("Configurazione Spawn")]
    [Tooltip("Il parent che contiene tutti i punti di spawn (Square children)")]
    public Transform spawnPointsContainer;
    
    [Header("Parametri Spawn")]
    [Tooltip("Se true, spawna in un punto randomico ad ogni avvio")]
    public bool spawnRandomAdOgniAvvio = true;
    
    [Header("Debug")]
    [Tooltip("Mostra log dettagliati nella console")]
    public bool debugMode = true;

    /// <summary>
    /// Filled only by CaricaPuntiDiSpawn; every method that reads this array first checks or loops
    /// on spawnCount, so a zero count keeps them from touching a null array.
    /// </summary>
    private Transform[] spawnPoints;
    private int spawnCount;
    /// <summary>
    /// World position of the most recent spawn, shared by both players; it stays Vector3.zero until
    /// a spawn has happened.
    /// </summary>
    private Vector3 ultimoPuntoSpawn;
    
    void Awake()
    {
        Log("=== SPAWN MANAGER AWAKE ===");
        
        // Verifica che i riferimenti siano assegnati
        if (spawnPointsContainer == null)
        {
            Debug.LogError("SpawnManager: spawnPointsContainer NON ASSEGNATO! Vai nell'Inspector e assegnalo.");
            return;
        }
        
        if (player1 == null)
        {
            Debug.LogError("SpawnManager: Player1 NON ASSEGNATO! Vai nell'Inspector e assegnalo.");
            return;
        }
        
        if (player2 == null)
        {
            Debug.LogError("SpawnManager: Player2 NON ASSEGNATO! Vai nell'Inspector e assegnalo.");
            return;
        }
        
        Log($"Riferimenti OK - Player1: {player1.name}, Player2: {player2.name}, Container: {spawnPointsContainer.name}");
        
        CaricaPuntiDiSpawn();
        
        // Se abilitato, spawna randomicamente all'avvio
        if (spawnRandomAdOgniAvvio && spawnCount > 0)
        {
            // The spawn runs by method name a tenth of a second later, not inside Awake itself.
            Invoke(nameof(SpawnInPuntoRandomico), 0.1f);
        }
    }

    void CaricaPuntiDiSpawn()
    {
        // Carica tutti i figli dell'empty SpawnPoint come punti di spawn
        if (spawnPointsContainer == null)
        {
            Debug.LogError("spawnPointsContainer è NULL!");
            return;
        }

        // Only direct children are counted, not grandchildren; a container with no children gives
        // an empty array and a count of zero.
        spawnCount = spawnPointsContainer.childCount;
        spawnPoints = new Transform[spawnCount];

        Log($"Numero di figli trovati: {spawnCount}");

        for (int i = 0; i < spawnCount; i++)
        {
            Transform child = spawnPointsContainer.GetChild(i);
            spawnPoints[i] = child;
            Log($"Figlio {i}: {child.name} - Posizione locale: {child.localPosition} - Posizione globale: {child.position}");
        }

        // The empty array is kept even here, and Awake then skips the start spawn because of its
        // spawnCount > 0 test.
        if (spawnCount == 0)
        {
            Debug.LogError("NESSUN punto di spawn trovato! Controlla che i GameObject 'point' siano figli di 'SpawnPoint'");
            return;
        }

        Log($"✓ Caricati {spawnCount} punti di spawn");
    }

    /// <summary>
    /// Spawna entrambi i player in un punto di spawn randomico
    /// </summary>
    public void SpawnInPuntoRandomico()
    {
        Log("=== INIZIO SPAWN RANDOMICO ===");
        
        if (spawnCount == 0)
        {
            Debug.LogError("SpawnManager: Nessun punto di spawn disponibile!");
            return;
        }

        // Mostra tutti i punti disponibili con le loro posizioni reali
        Log("--- Lista completa dei punti di spawn ---");
        for (int i = 0; i < spawnCount; i++)
        {
            Transform punto = spawnPoints[i];
            Log($"Punto [{i}]: {punto.name} - Posizione locale: {punto.localPosition} - Posizione globale: {punto.position}");
        }
        Log("----------------------------------------");

        // Genera indice randomico
        int indexRandom = Random.Range(0, spawnCount);
        Log($"Indice randomico generato: {indexRandom} (range: 0 a {spawnCount - 1})");
        
        // Ottieni il punto di spawn
        Transform puntoScelto = spawnPoints[indexRandom];
        // Both players are sent to this same position, so they start on top of each other.
        ultimoPuntoSpawn = puntoScelto.position;

        Log($"Punto spawn scelto: #{indexRandom} - {puntoScelto.name}");
        Log($"POSIZIONE GLOBALE del punto: {ultimoPuntoSpawn}");

        // Spawn Player1
        Log("--- Spawn Player1 ---");
        SpawnPlayer(player1, ultimoPuntoSpawn);

        // Spawn Player2
        Log("--- Spawn Player2 ---");
        SpawnPlayer(player2, ultimoPuntoSpawn);

        Log("=== SPAWN COMPLETATO ===");
    }

    /// <summary>
    /// Spawna un player in una posizione specifica
    /// </summary>
    void SpawnPlayer(GameObject player, Vector3 posizione)
    {
        if (player == null)
        {
            Debug.LogWarning("SpawnManager: Player null, skip spawn");
            return;
        }

        Log($"Spawning {player.name} a posizione {posizione}");

        // Resetta velocità del Rigidbody
        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            Log($"  Rigidbody2D trovato, velocità azzerata");
        }

        // Sposta il player
        player.transform.position = posizione;
        Log($"  Transform.position impostato a {player.transform.position}");
        
        // Aggiorna anche il Rigidbody se disponibile
        if (rb != null)
        {
            // Writing both the transform and the body position makes the two agree immediately
            // after the move.
            rb.position = posizione;
            Log($"  Rigidbody2D.position impostato a {rb.position}");
        }

        // Aggiorna lastPosition nel PlayerCtrl se disponibile
        playerCtrl ctrl = player.GetComponent<playerCtrl>();
        if (ctrl != null)
        {
            ctrl.lastPosition = posizione;
            Log($"  PlayerCtrl lastPosition aggiornata: {ctrl.lastPosition}");
        }

        // Aggiorna anche player2Ctrl se necessario
        player2Ctrl ctrl2 = player.GetComponent<player2Ctrl>();
        if (ctrl2 != null)
        {
            ctrl2.lastPosition = posizione;
            Log($"  Player2Ctrl lastPosition aggiornata: {ctrl2.lastPosition}");
        }

        Log($"✓ {player.name} spawnato con successo");
    }

    /// <summary>
    /// Rispawna entrambi i player randomicamente (utile per input esterni)
    /// </summary>
    public void RispawnaInPuntoRandom()
    {
        Log("--- RISPAWN MANUALE RICHIESTO ---");
        // Adds only a log line before running the same random spawn.
        SpawnInPuntoRandomico();
    }

    /// <summary>
    /// Spawna in un punto specifico per indice
    /// </summary>
    public void SpawnInPuntoSpecifico(int index)
    {
        // Indexes outside 0 to spawnCount-1 are rejected; with zero points every index fails here,
        // and the message shows the range as 0--1.
        if (index < 0 || index >= spawnCount)
        {
            Debug.LogError($"SpawnManager: Indice {index} fuori range (0-{spawnCount - 1})");
            return;
        }

        Transform punto = spawnPoints[index];
        ultimoPuntoSpawn = punto.position;

        Log($"Spawn manuale nel punto #{index} - {punto.name}");

        // No separate zero-count check is needed on this path, because the range test above
        // already rejects every index when there are no points.
        SpawnPlayer(player1, ultimoPuntoSpawn);
        SpawnPlayer(player2, ultimoPuntoSpawn);
    }

    /// <summary>
    /// Ottiene il numero di punti di spawn disponibili
    /// </summary>
    public int GetNumeroSpawnPoints()
    {
        return spawnCount;
    }

    /// <summary>
    /// Ottiene l'ultimo punto di spawn utilizzato
    /// </summary>
    public Vector3 GetUltimoPuntoSpawn()
    {
        return ultimoPuntoSpawn;
    }

    /// <summary>
    /// Messages are prefixed and written only when debugMode is true; the LogError and LogWarning
    /// calls elsewhere bypass this and always print.
    /// </summary>
    void Log(string message)
    {
        if (debugMode)
        {
            Debug.Log($"[SpawnManager] {message}");
        }
    }

    // Debug methods
    [ContextMenu("Test Spawn Randomico")]
    public void TestSpawnRandomico()
    {
        // Reached from the component's context menu; outside Play mode Awake has not run, so
        // spawnCount is zero and this only logs the no-points error.
        SpawnInPuntoRandomico();
    }

    /// <summary>
    /// With no points loaded the loop is skipped and only the header, count and closing lines are
    /// logged.
    /// </summary>
    [ContextMenu("Elenca Tutti I Punti Di Spawn")]
    public void ElencaPuntiSpawn()
    {
        Log("=== Elenco Completo Punti Spawn ===");
        Log($"Numero totale di punti: {spawnCount}");
        
        for (int i = 0; i < spawnCount; i++)
        {
            Transform punto = spawnPoints[i];
            Log($"[{i}] {punto.name} - Posizione locale: {punto.localPosition} - Posizione globale: {punto.position}");
        }
        Log("===================================");
    }
}
