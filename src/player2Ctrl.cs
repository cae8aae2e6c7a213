/*
 * Moves a 2D character from the arrow keys and an optional virtual joystick, allowing a step only
 * where a walkability texture stretched over the background sprite has alpha above 0.1, and
 * wrapping the character to the opposite edge when it leaves those bounds. Update predicts the
 * next position, then either sets the Rigidbody2D velocity or snaps back to lastPosition, then
 * sets animator flags and handles the marca key. StartMarca and StopMarca share movSpeed with
 * Update, zeroing it and restoring it from movSpeed0.
 */
using UnityEngine;

public class player2Ctrl : MonoBehaviour
{
    public Animator animator;
    public float movSpeed;
    /// <summary>
    /// Copied from movSpeed in Start, overwriting any inspector value, and used by StopMarca to
    /// restore speed after StartMarca sets movSpeed to 0.
    /// </summary>
    public float movSpeed0;
    private Rigidbody2D rb;
    public SpriteRenderer backgroundRenderer;
    /// <summary>
    /// World-space size and center of the background sprite, refreshed by AggiornaLimitiMappa; they
    /// stay zero if backgroundRenderer is never assigned.
    /// </summary>
    private float mapWidth, mapHeight;
    private Vector3 mapCenter;
    /// <summary>
    /// Stretched over the background bounds; GetPixel needs the texture to be readable. When null,
    /// IsCalpestabile treats every point as walkable.
    /// </summary>
    public Texture2D calpestabileMap;
    public Vector3 lastPosition;

    public KeyCode tastoMarca = KeyCode.Space;

    [Header("Mobile Controls")]
    [SerializeField] private VirtualJoystick mobileJoystick;
    /// <summary>
    /// Applied per axis: a joystick axis only counts when its absolute value exceeds 0.2.
    /// </summary>
    private Vector2 joystickDeadZone = new Vector2(0.2f, 0.2f);

    [Header("Footsteps")]
    private AudioSource audioSource;
    private AudioClip[] footstepClips;
    /// <summary>
    /// Seconds between footsteps while moving. With 0.01 and a 60 fps frame of about 0.0167 s, the
    /// timer drops below zero every frame, so a step plays each frame.
    /// </summary>
    public float footstepInterval = 0.01f; // Intervallo tra i passi (secondi)
    private float footstepTimer = 0f;

    [Header("Marca Sound")]
    private AudioClip marcaClip;
    private AudioSource marcaAudioSource;
    [HideInInspector] public bool isMarcaButtonPressed = false;

    [HideInInspector] public bool abilitaInput = true;

    // Variabile per controllare l'inversione dei comandi
    private bool controlliInvertiti = false;

    /// <summary>
    /// Set at the end of Start; until then Update only zeroes the velocity and watches for the
    /// marca key release.
    /// </summary>
    private bool inizializzato = false;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        movSpeed0 = movSpeed;

        if (backgroundRenderer == null)
            Debug.LogError("SpriteRenderer non assegnato per lo sfondo!");

        if (calpestabileMap == null)
        {
            Debug.LogError("Texture calpestabile NON trovata per Player2!");
        }

        // Footstep setup
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        // LoadAll returns an empty array when nothing is found, which PlayFootstep checks through
        // Length.
        footstepClips = Resources.LoadAll<AudioClip>("sound/steps");
        if (footstepClips.Length == 0)
        {
            Debug.LogWarning("Nessun AudioClip trovato in Resources/sound/steps!");
        }

        // Marca sound setup
        marcaAudioSource = gameObject.AddComponent<AudioSource>();
        marcaAudioSource.loop = true;
        marcaAudioSource.playOnAwake = false;

        marcaClip = Resources.Load<AudioClip>("sound/pissing/marca");
        if (marcaClip == null)
        {
            Debug.LogWarning("AudioClip marca non trovato in Resources/sound/pissing/");
        }
        marcaAudioSource.clip = marcaClip;

        AggiornaLimitiMappa();

        // Assicurati che il player parta in una posizione valida
        if (lastPosition == Vector3.zero)
        {
            lastPosition = transform.position;
        }

        inizializzato = true;

        Debug.Log($"Player2 Start - Posizione: {transform.position}, lastPosition: {lastPosition}");
        Debug.Log($"Posizione calpestabile? {IsCalpestabile(transform.position)}");
    }

    void Update()
    {
        // Se input disabilitato o non inizializzato, ferma il movimento e esci
        if (!inizializzato || !abilitaInput)
        {
            rb.linearVelocity = Vector2.zero;
            // Il rilascio della marca vale anche a input disabilitato
            if (Input.GetKeyUp(tastoMarca))
                StopMarca();
            return;
        }

        // Bounds are re-read every frame, so moving or resizing the background changes walkability
        // and wrap edges at once.
        AggiornaLimitiMappa();

        // Input tastiera (sempre disponibile)
        Vector2 input = Vector2.zero;
        if (Input.GetKey(KeyCode.LeftArrow))
            input.x--;
        if (Input.GetKey(KeyCode.RightArrow))
            input.x++;
        if (Input.GetKey(KeyCode.DownArrow))
            input.y--;
        if (Input.GetKey(KeyCode.UpArrow))
            input.y++;

        // Input joystick mobile (override o combinazione)
        if (mobileJoystick != null)
        {
            // Outside inverted mode the joystick direction is negated before it is added, so
            // pushing it right adds negative x.
            Vector2 joyDir = mobileJoystick.Direction;
            if (!controlliInvertiti)
            {
                joyDir = -joyDir;
            }
            if (Mathf.Abs(joyDir.x) > joystickDeadZone.x)
            {
                input.x += joyDir.x;
            }
            if (Mathf.Abs(joyDir.y) > joystickDeadZone.y)
            {
                input.y += joyDir.y;
            }
        }

        // Se sono attivi i controlli invertiti, inverto input dopo calcolo
        if (controlliInvertiti)
        {
            // Inverted mode rebuilds input from scratch: the keyboard part is negated and the
            // joystick part is added as read, discarding the earlier sum. Example: Left arrow held
            // with joystick (0.5, 0) gives (1, 0) + (0.5, 0) = (1.5, 0), later normalized to (1,
            // 0).
            Vector2 kbInput = Vector2.zero;
            if (Input.GetKey(KeyCode.LeftArrow))
                kbInput.x--;
            if (Input.GetKey(KeyCode.RightArrow))
                kbInput.x++;
            if (Input.GetKey(KeyCode.DownArrow))
                kbInput.y--;
            if (Input.GetKey(KeyCode.UpArrow))
                kbInput.y++;

            kbInput = -kbInput;
            input = kbInput;

            if (mobileJoystick != null)
            {
                Vector2 joyDir = mobileJoystick.Direction;
                if (Mathf.Abs(joyDir.x) > joystickDeadZone.x)
                {
                    input.x += joyDir.x;
                }
                if (Mathf.Abs(joyDir.y) > joystickDeadZone.y)
                {
                    input.y += joyDir.y;
                }
            }
        }

        // Caps the length at 1, so diagonal keys (1, 1) become about (0.707, 0.707); shorter
        // joystick vectors keep their length and give slower movement.
        if (input.magnitude > 1f)
            input = input.normalized;

        Vector2 targetVelocity = input * movSpeed;
        // The step is predicted from this frame's deltaTime and checked before any velocity is
        // applied.
        Vector3 nextPos = transform.position + (Vector3)(targetVelocity * Time.deltaTime);

        // Pathfinding/collisione pixel-perfect (2D) e footsteps
        if (IsCalpestabile(nextPos))
        {
            rb.linearVelocity = targetVelocity;
            lastPosition = transform.position;

            // Play footstep if moving
            if (targetVelocity.magnitude > 0.01f)
            {
                footstepTimer -= Time.deltaTime;
                if (footstepTimer <= 0f)
                {
                    PlayFootstep();
                    footstepTimer = footstepInterval;
                }
            }
            else
            {
                // Resetting to 0 while standing still makes the first footstep play on the very
                // next moving frame.
                footstepTimer = 0f;
            }
        }
        else
        {
            rb.linearVelocity = Vector2.zero;
            transform.position = lastPosition;
        }

        // Wrap-around
        Vector3 pos = transform.position;
        // Leaving one side puts the character on the opposite edge. Example: center x 0 and width
        // 20 give edges -10 and 10, so x -10.1 becomes 10.
        float minX = mapCenter.x - mapWidth / 2f;
        float maxX = mapCenter.x + mapWidth / 2f;
        float minY = mapCenter.y - mapHeight / 2f;
        float maxY = mapCenter.y + mapHeight / 2f;
        if (pos.x < minX)
            pos.x = maxX;
        else if (pos.x > maxX)
            pos.x = minX;
        if (pos.y < minY)
            pos.y = maxY;
        else if (pos.y > maxY)
            pos.y = minY;
        transform.position = pos;

        // Gestione animazioni basata sull'input effettivo
        bool isMovingDown = input.y < -0.1f;
        bool isMovingUp = input.y > 0.1f;
        bool isMovingLeft = input.x < -0.1f;
        bool isMovingRight = input.x > 0.1f;

        bool isMovingDiagonalASX = isMovingUp && isMovingLeft;
        bool isMovingDiagonalADX = isMovingUp && isMovingRight;
        bool isMovingDiagonalBSX = isMovingDown && isMovingLeft;
        bool isMovingDiagonalBDX = isMovingDown && isMovingRight;

        animator.SetBool("correndoBasso", isMovingDown);
        animator.SetBool("correndoAlto", isMovingUp);
        animator.SetBool("correndoSX", isMovingLeft);
        animator.SetBool("correndoDX", isMovingRight);

        animator.SetBool("diagonaleASX", isMovingDiagonalASX);
        animator.SetBool("diagonaleADX", isMovingDiagonalADX);
        animator.SetBool("diagonaleBSX", isMovingDiagonalBSX);
        animator.SetBool("diagonaleBDX", isMovingDiagonalBDX);

        // Gestione input marca tramite tastiera
        bool marcaKeyDown = Input.GetKeyDown(tastoMarca);
        bool marcaKeyUp = Input.GetKeyUp(tastoMarca);
        // If press and release land in the same frame, StartMarca runs and StopMarca then undoes
        // it.
        if (marcaKeyDown)
        {
            StartMarca();
        }
        if (marcaKeyUp)
        {
            StopMarca();
        }
    }

    // Metodo chiamato da gestoreMappa per invertire comandi
    public void ImpostaControlliInvertiti(bool invertiti)
    {
        // Read on the next Update; it only changes how keyboard and joystick input are combined.
        controlliInvertiti = invertiti;
        Debug.Log($"{gameObject.name}: Controlli invertiti = {invertiti}");
    }

    public void StartMarca()
    {
        animator.SetBool("macchiando", true);
        // With movSpeed 0, targetVelocity is zero, so the character stops and footsteps stop while
        // the key is held.
        movSpeed = 0f;
        isMarcaButtonPressed = true;
        // The isPlaying check keeps repeated calls from restarting the loop.
        if (marcaClip != null && !marcaAudioSource.isPlaying)
        {
            marcaAudioSource.Play();
        }
    }

    public void StopMarca()
    {
        animator.SetBool("macchiando", false);
        movSpeed = movSpeed0;
        isMarcaButtonPressed = false;
        if (marcaAudioSource.isPlaying)
        {
            marcaAudioSource.Stop();
        }
    }

    private void PlayFootstep()
    {
        if (footstepClips.Length == 0)
            return;
        int idx = Random.Range(0, footstepClips.Length);
        audioSource.PlayOneShot(footstepClips[idx]);
    }

    void AggiornaLimitiMappa()
    {
        if (backgroundRenderer != null)
        {
            mapWidth = backgroundRenderer.bounds.size.x;
            mapHeight = backgroundRenderer.bounds.size.y;
            mapCenter = backgroundRenderer.bounds.center;
        }
    }

    bool IsCalpestabile(Vector3 worldPos)
    {
        if (calpestabileMap == null)
        {
            return true; // se non hai caricato la mappa calpestabile, permetti comunque
        }
        float minX = mapCenter.x - mapWidth / 2f;
        float maxX = mapCenter.x + mapWidth / 2f;
        float minY = mapCenter.y - mapHeight / 2f;
        float maxY = mapCenter.y + mapHeight / 2f;

        // Maps the world point to texture pixels. Example: center (0, 0), width 10, height 6 and a
        // 100 by 60 texture: point (2, 0) gives normX 0.7 and normY 0.5, so px 70 and py 30.
        float normX = (worldPos.x - minX) / mapWidth;
        float normY = (worldPos.y - minY) / mapHeight;

        int px = Mathf.FloorToInt(normX * calpestabileMap.width);
        int py = Mathf.FloorToInt(normY * calpestabileMap.height);

        // Points outside the background are walkable, so a step that leaves the bounds reaches
        // the wrap code.
        if (px < 0 || py < 0 || px >= calpestabileMap.width || py >= calpestabileMap.height)
        {
            return true;
        }

        // calpestabile se il canale ALPHA non e' trasparente
        return (calpestabileMap.GetPixel(px, py).a > 0.1f);
    }
}
