/*
 * Moves a 2D character from WASD and an optional virtual joystick, checking each predicted step
 * against the alpha of a walkability texture laid over the background sprite and snapping back to
 * lastPosition when the pixel is transparent. After the move it wraps the position across the
 * background edges, sets eight animator direction flags from the input, and turns the marca key
 * into StartMarca and StopMarca calls. Those calls share movSpeed with Update: StartMarca zeroes
 * it and StopMarca restores the copy saved in movSpeed0 during Start.
 */
using UnityEngine;

public class playerCtrl : MonoBehaviour
{
    public Animator animator;
    public float movSpeed;
    public float movSpeed0;
    private Rigidbody2D rb;
    public SpriteRenderer backgroundRenderer;
    private float mapWidth, mapHeight;
    private Vector3 mapCenter;
    public Texture2D calpestabileMap;
    public Vector3 lastPosition;

    public KeyCode tastoMarca = KeyCode.Space;

    [Header("Mobile Controls")]
    [SerializeField] private VirtualJoystick mobileJoystick;
    private Vector2 joystickDeadZone = new Vector2(0.2f, 0.2f);

    [Header("Footsteps")]
    private AudioSource audioSource;
    private AudioClip[] footstepClips;
    /// <summary>
    /// 0.4 s between footsteps while moving; at 60 fps that is a step about every 24 frames.
    /// </summary>
    public float footstepInterval = 0.4f;
    private float footstepTimer = 0f;

    [Header("Marca Sound")]
    private AudioClip marcaClip;
    private AudioSource marcaAudioSource;
    [HideInInspector] public bool isMarcaButtonPressed = false;
    /// <summary>
    /// When false, Update keeps the body still and only reacts to the marca key release.
    /// </summary>
    [HideInInspector] public bool abilitaInput = true;

    // Controlli inversi
    private bool controlliInvertiti = false;

    // Flag per sapere se lo script è già pronto
    private bool inizializzato = false;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        movSpeed0 = movSpeed;

        if (backgroundRenderer == null)
            Debug.LogError("SpriteRenderer non assegnato per lo sfondo!");

        if (calpestabileMap == null)
        {
            Debug.LogError("Texture calpestabile NON trovata per Player1!");
        }

        // Footstep setup
        audioSource = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
        // LoadAll yields an empty array rather than null when the folder is empty, which
        // PlayFootstep checks through Length.
        footstepClips = Resources.LoadAll<AudioClip>("sound/steps");
        if (footstepClips.Length == 0)
        {
            Debug.LogWarning("Nessun AudioClip trovato in Resources/sound/steps per Player1!");
        }

        // Marca sound setup
        marcaAudioSource = gameObject.AddComponent<AudioSource>();
        marcaAudioSource.loop = true;
        marcaAudioSource.playOnAwake = false;

        marcaClip = Resources.Load<AudioClip>("sound/pissing/marca");
        if (marcaClip == null)
        {
            Debug.LogWarning("AudioClip marca non trovato in Resources/sound/pissing/ per Player1!");
        }
        marcaAudioSource.clip = marcaClip;

        AggiornaLimitiMappa();

        // Assicura che lastPosition non sia zero all'inizio e il player parta in un punto valido
        if (lastPosition == Vector3.zero)
        {
            lastPosition = transform.position;
        }

        inizializzato = true;

        Debug.Log($"Player1 Start - Posizione: {transform.position}, lastPosition: {lastPosition}");
        Debug.Log($"Posizione calpestabile? {IsCalpestabile(transform.position)}");
    }

    void Update()
    {
        // Se non sei pronto o hai disabilitato l’input, non far muovere il player
        if (!inizializzato || !abilitaInput)
        {
            rb.linearVelocity = Vector2.zero;
            // Il rilascio della marca vale anche a input disabilitato
            if (Input.GetKeyUp(tastoMarca))
                StopMarca();
            return;
        }

        // Re-reads the background bounds each frame, so wrap edges and walkability follow a moved
        // or resized background.
        AggiornaLimitiMappa();

        // Input tastiera
        Vector2 input = Vector2.zero;
        if (Input.GetKey(KeyCode.A)) input.x--;
        if (Input.GetKey(KeyCode.D)) input.x++;
        if (Input.GetKey(KeyCode.S)) input.y--;
        if (Input.GetKey(KeyCode.W)) input.y++;

        // Input joystick mobile
        if (mobileJoystick != null)
        {
            Vector2 joyDir = mobileJoystick.Direction;
            // Each joystick axis is added only when its absolute value exceeds 0.2, and it adds to
            // any key input on the same axis.
            if (Mathf.Abs(joyDir.x) > joystickDeadZone.x)
            {
                input.x += joyDir.x;
            }
            if (Mathf.Abs(joyDir.y) > joystickDeadZone.y)
            {
                input.y += joyDir.y;
            }
        }

        // Inversion negates the combined keyboard and joystick input, before the length cap.
        if (controlliInvertiti)
        {
            input = -input;
        }

        // Caps the length at 1: W and D together give (1, 1), length about 1.414, normalized to
        // about (0.707, 0.707); weaker joystick input keeps its length and moves slower.
        if (input.magnitude > 1f)
            input = input.normalized;

        Vector2 targetVelocity = input * movSpeed;
        Vector3 nextPos = transform.position + (Vector3)(targetVelocity * Time.deltaTime);

        // Pathfinding/collisione pixel-perfect (2D) e footsteps
        if (IsCalpestabile(nextPos))
        {
            rb.linearVelocity = targetVelocity;
            // Saves the pre-move position; if a later step is blocked, the character snaps back
            // here.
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
                // Zeroing the timer when idle lets the first step sound play on the next moving
                // frame.
                footstepTimer = 0f;
            }
        }
        else
        {
            rb.linearVelocity = Vector2.zero;
            // Blocked: the body is stopped and moved back directly through the transform.
            transform.position = lastPosition;
        }

        // Wrap-around
        Vector3 pos = transform.position;
        // Example: background center y 0 and height 8 give edges -4 and 4, so y 4.2 becomes -4.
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
        // Both checks run each frame, so a press and release in one frame starts and at once stops
        // marca.
        if (marcaKeyDown)
        {
            StartMarca();
        }
        if (marcaKeyUp)
        {
            StopMarca();
        }
    }

    public void ImpostaControlliInvertiti(bool invertiti)
    {
        controlliInvertiti = invertiti;
        Debug.Log($"{gameObject.name}: Controlli invertiti = {invertiti}");
    }

    // Metodi per la gestione del rilascio della marca
    public void StartMarca()
    {
        animator.SetBool("macchiando", true);
        // Zero speed makes targetVelocity zero, freezing the character and its footsteps while
        // marca lasts.
        movSpeed = 0f;
        isMarcaButtonPressed = true;

        // Avvia audio loop marca se non già in riproduzione
        if (marcaClip != null && !marcaAudioSource.isPlaying)
        {
            marcaAudioSource.Play();
        }
    }

    public void StopMarca()
    {
        animator.SetBool("macchiando", false);
        // Restores the speed saved in Start, so any change made to movSpeed in the meantime is
        // lost.
        movSpeed = movSpeed0;
        isMarcaButtonPressed = false;

        // Ferma audio marca
        if (marcaAudioSource.isPlaying)
        {
            marcaAudioSource.Stop();
        }
    }

    private void PlayFootstep()
    {
        // Checks audioSource and the clip count; Random.Range with ints excludes the upper bound,
        // so idx stays in range.
        if (audioSource != null && footstepClips.Length > 0)
        {
            int idx = Random.Range(0, footstepClips.Length);
            audioSource.PlayOneShot(footstepClips[idx]);
        }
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
            return true;
        }
        float minX = mapCenter.x - mapWidth / 2f;
        float maxX = mapCenter.x + mapWidth / 2f;
        float minY = mapCenter.y - mapHeight / 2f;
        float maxY = mapCenter.y + mapHeight / 2f;

        // Maps the world point into the texture. Example: bounds centered at (0, 0), 20 wide and
        // 10 high, with a 200 by 100 texture: point (5, 0) gives normX 0.75 and normY 0.5, so
        // pixel (150, 50).
        float normX = (worldPos.x - minX) / mapWidth;
        float normY = (worldPos.y - minY) / mapHeight;

        int px = Mathf.FloorToInt(normX * calpestabileMap.width);
        int py = Mathf.FloorToInt(normY * calpestabileMap.height);

        // Points outside the background count as walkable, so the wrap-around in Update takes the
        // player to the opposite edge.
        if (px < 0 || py < 0 || px >= calpestabileMap.width || py >= calpestabileMap.height)
        {
            return true;
        }

        // A pixel counts as walkable when its alpha exceeds 0.1; GetPixel needs a readable
        // texture.
        return (calpestabileMap.GetPixel(px, py).a > 0.1f);
    }
}
