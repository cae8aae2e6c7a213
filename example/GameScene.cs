using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        // Map: 16 x 9 units centred on the origin (160 x 90 pixels at 10 pixels a unit).
        internal const int MapPixelsX = 160;
        internal const int MapPixelsY = 90;
        internal const float PixelsPerUnit = 10f;

        // Both players walk 6 units a second: a physics step of 0.02 s moves 0.12, the predicted
        // point of a frame is 0.1 ahead. The controllers let a step off the map through, and
        // PlayerWrap or the controller's own wrap takes the player to the other side.
        private const float PlayerSpeed = 6f;
        private static readonly Vector3[] SpawnPoints =
        {
            new Vector3(0.03f, -0.05f, 0f),
            new Vector3(-4f, 2.5f, 0f),
            new Vector3(4f, -2.5f, 0f),
            new Vector3(-4f, -2.5f, 0f)
        };

        /// <summary>The game scene.</summary>
        public static void Piscgame()
        {
            Camera cam = Build.MainCamera(6f);
            Build.EventSystem();

            // Singletons kept across scenes; a copy from the menu makes these destroy themselves.
            GameObject labelPrefab = Engine.Prefab("EtichettaTerra", typeof(TextMeshPro));
            MacchiaLabelManager labels = Build.Obj("MacchiaLabelManager").AddComponent<MacchiaLabelManager>();
            labels.textPrefab = labelPrefab;
            Build.Obj("LeaderboardManager").AddComponent<LeaderboardManager>();
            Build.Obj("LanguageManager").AddComponent<LanguageManager>();

            // Background map with its walkability texture: opaque but for a block at x 3..5, y -1..1.
            GameObject map = Build.Obj("Mappa");
            SpriteRenderer mapRenderer = map.AddComponent<SpriteRenderer>();
            Sprite normal = Build.Sprite("mappa", MapPixelsX, MapPixelsY, PixelsPerUnit);
            mapRenderer.sprite = normal;
            var walkable = new Texture2D(MapPixelsX, MapPixelsY) { name = "calpestabile" };
            for (int x = 110; x < 130; x++)
                for (int y = 35; y < 55; y++)
                    walkable.SetPixel(x, y, new Color(1f, 1f, 1f, 0f));
            walkable.Apply();
            gestoreMappa mapManager = map.AddComponent<gestoreMappa>();
            Build.Set(mapManager, "spriteNormale", normal);
            Build.Set(mapManager, "spriteAlternativo", Build.Sprite("mappa_rovesciata", MapPixelsX, MapPixelsY, PixelsPerUnit));
            MappaCalpestabile walkQuery = map.AddComponent<MappaCalpestabile>();
            walkQuery.calpestabile = walkable;
            walkQuery.backgroundRenderer = mapRenderer;
            map.AddComponent<PrintSpriteSize>();

            // Prefabs: the stain, the particles of a blot.
            GameObject stain = Engine.Prefab("MacchiaSprite", typeof(SpriteRenderer), typeof(AssorbimentoMacchia));
            stain.GetComponent<AssorbimentoMacchia>().coloreDestinazione = new Color(0.9f, 0.8f, 0.2f);
            GameObject particles = Engine.Prefab("Particelle", typeof(ParticleSystem));
            Sprite[] stainSprites = { Build.Sprite("macchia1", 64, 64), Build.Sprite("macchia2", 64, 64) };

            // Players.
            GameObject p1 = GameParts.Player("Player1", out Animator circle1);
            GameObject p2 = GameParts.Player("Player2", out Animator circle2);
            playerCtrl ctrl1 = p1.AddComponent<playerCtrl>();
            player2Ctrl ctrl2 = p2.AddComponent<player2Ctrl>();
            ctrl1.animator = p1.GetComponent<Animator>();
            ctrl1.movSpeed = PlayerSpeed;
            ctrl1.backgroundRenderer = mapRenderer;
            ctrl1.calpestabileMap = walkable;
            ctrl1.tastoMarca = KeyCode.X;
            ctrl2.animator = p2.GetComponent<Animator>();
            ctrl2.movSpeed = PlayerSpeed;
            ctrl2.backgroundRenderer = mapRenderer;
            ctrl2.calpestabileMap = walkable;
            ctrl2.tastoMarca = KeyCode.Space;
            Build.Set(mapManager, "player1", ctrl1);
            Build.Set(mapManager, "player2", ctrl2);

            var grow1 = ScriptableObject.CreateInstance<IngrandisciMacchia>();
            grow1.macchia = stain;
            grow1.marcaSprites = stainSprites;
            circle1.AddState("macchiando", grow1, ScriptableObject.CreateInstance<alp>());
            var grow2 = ScriptableObject.CreateInstance<IngrandisciMacchiaP2>();
            grow2.macchia = stain;
            grow2.marcaSprites = stainSprites;
            circle2.AddState("macchiando", grow2, ScriptableObject.CreateInstance<alp>());

            marcata mark1 = p1.AddComponent<marcata>();
            marcata mark2 = p2.AddComponent<marcata>();
            GameParts.Marker(mark1, 0, KeyCode.X, ctrl1, circle1, mapManager, mark2, particles);
            GameParts.Marker(mark2, 1, KeyCode.Space, ctrl2, circle2, mapManager, mark1, particles);

            p1.AddComponent<ApplySelectedColor>().playerType = ApplySelectedColor.PlayerType.Player1;
            p2.AddComponent<ApplySelectedColor>().playerType = ApplySelectedColor.PlayerType.Player2;
            // P1 is held 15% of the view inside each edge (x within 7.47, y within 4.2), before the
            // map's edge; P2's clamp keeps its 5%, outside the map, so P2 wraps across the edges.
            p1.AddComponent<SimpleCameraBounds>().margin = 0.15f;
            p2.AddComponent<ClampToCamera2D>().cam = cam;

            // Spawn points.
            Transform points = Build.Obj("SpawnPoints").transform;
            for (int i = 0; i < SpawnPoints.Length; i++)
                Build.Obj("Punto" + i, points, SpawnPoints[i]);
            SpawnManager spawn = Build.Obj("SpawnManager").AddComponent<SpawnManager>();
            spawn.player1 = p1;
            spawn.player2 = p2;
            spawn.spawnPointsContainer = points;

            // Bonus notices, one per player, on their own canvas.
            Canvas bonusCanvas = Build.Canvas("CanvasBonus");
            mark1.indicatoreBonus = GameParts.Notices("IndicatoreBonusP1", bonusCanvas.transform, 0, p1.transform, cam);
            mark2.indicatoreBonus = GameParts.Notices("IndicatoreBonusP2", bonusCanvas.transform, 1, p2.transform, cam);

            // Game UI: P1's side is turned 180 degrees, as the players face each other.
            Transform ui = Build.Canvas("CanvasUI").transform;
            CalcoloVincitore winner = Build.Obj("CalcoloVincitore").AddComponent<CalcoloVincitore>();
            winner.vincitoreText = Build.Text("VincitoreText", ui);
            winner.bottoneRigioca = Build.Button("RigiocaVincitore", ui, "Rigioca", winner.Rigioca, new Vector2(0f, -200f));

            GameObject mobile = Build.Rect("MobileControls", ui, Vector2.zero, new Vector2(1920f, 1080f)).gameObject;
            VirtualJoystick stick1 = GameParts.Joystick("JoystickP1", mobile.transform, new Vector2(-700f, 300f));
            VirtualJoystick stick2 = GameParts.Joystick("JoystickP2", mobile.transform, new Vector2(700f, -300f));
            Build.Set(ctrl1, "mobileJoystick", stick1);
            Build.Set(ctrl2, "mobileJoystick", stick2);
            Build.Image("MarcaP1", mobile.transform, new Vector2(-500f, 300f), new Vector2(120f, 120f)).gameObject.AddComponent<UIButtonMarca>().player = ctrl1;
            Build.Image("MarcaP2", mobile.transform, new Vector2(500f, -300f), new Vector2(120f, 120f)).gameObject.AddComponent<UIButtonMarca>().player = ctrl2;

            GameObject replay1 = GameParts.Replay("RigiocaP1", ui, new Vector2(0f, 300f));
            GameObject replay2 = GameParts.Replay("RigiocaP2", ui, new Vector2(0f, -300f));

            GameTimer timer1 = Build.Obj("GameTimerP1").AddComponent<GameTimer>();
            Transform hud1 = Build.Rect("HudP1", ui, new Vector2(0f, 270f), new Vector2(1920f, 540f));
            hud1.localEulerAngles = new Vector3(0f, 0f, 180f);
            timer1.playerIndex = 0;
            timer1.scriptMarcata = mark1;
            timer1.timerText = Build.Text("TimerP1", hud1, "", new Vector2(-700f, 200f));
            timer1.timerTextRect = timer1.timerText.rectTransform;
            timer1.punteggioText = Build.Text("PunteggioP1", hud1, "", new Vector2(700f, 200f));
            timer1.punteggioTextRect = timer1.punteggioText.rectTransform;
            timer1.serbatoioSlider = GameParts.Tank("SerbatoioP1", hud1);
            timer1.pannelloFineGioco = GameParts.EndScreen("FineGiocoP1", hud1, "TEMPO SCADUTO");
            timer1.haiVinto = GameParts.EndScreen("HaiVintoP1", hud1, "HAI VINTO");
            timer1.haiPerso = GameParts.EndScreen("HaiPersoP1", hud1, "HAI PERSO");
            timer1.Vittoria = GameParts.EndScreen("VittoriaP1", hud1, null);
            timer1.Grosso = GameParts.EndScreen("GrossoP1", hud1, null);
            timer1.ImageGrosso = GameParts.EndScreen("ImageGrossoP1", hud1, null);
            timer1.bottoneRigioca_1 = replay1;
            timer1.bottoneRigioca_2 = replay2;
            timer1.panelMobileControls = mobile;
            timer1.leaderboardPanel = GameParts.Leaderboard("LeaderboardP1", hud1, 0, KeyCode.X);
            Build.Button("PremiX", hud1, "X", timer1.PremiX, new Vector2(0f, -200f));

            GameTimer2 timer2 = Build.Obj("GameTimerP2").AddComponent<GameTimer2>();
            Transform hud2 = Build.Rect("HudP2", ui, new Vector2(0f, -270f), new Vector2(1920f, 540f));
            timer2.playerIndex = 1;
            timer2.scriptMarcata = mark2;
            timer2.timerText = Build.Text("TimerP2", hud2, "", new Vector2(-700f, -200f));
            timer2.timerTextRect = timer2.timerText.rectTransform;
            timer2.punteggioText = Build.Text("PunteggioP2", hud2, "", new Vector2(700f, -200f));
            timer2.punteggioTextRect = timer2.punteggioText.rectTransform;
            timer2.serbatoioSlider = GameParts.Tank("SerbatoioP2", hud2);
            timer2.pannelloFineGioco = GameParts.EndScreen("FineGiocoP2", hud2, "TEMPO SCADUTO");
            timer2.haiVinto_P2 = GameParts.EndScreen("HaiVintoP2", hud2, "HAI VINTO");
            timer2.haiPerso_P2 = GameParts.EndScreen("HaiPersoP2", hud2, "HAI PERSO");
            timer2.Vittoria2 = GameParts.EndScreen("VittoriaP2", hud2, null);
            timer2.Grosso2 = GameParts.EndScreen("GrossoP2", hud2, null);
            timer2.ImageGrosso2 = GameParts.EndScreen("ImageGrossoP2", hud2, null);
            timer2.bottoneRigioca_1 = replay1;
            timer2.bottoneRigioca_2 = replay2;
            timer2.panelMobileControls = mobile;
            timer2.leaderboardPanel = GameParts.Leaderboard("LeaderboardP2", hud2, 1, KeyCode.Space);
            Build.Button("PremiSpace", hud2, "Space", timer2.PremiSpace, new Vector2(0f, 200f));

            TextMeshProUGUI lands = Build.Text("TerreText", ui, "", new Vector2(0f, 500f));
            lands.gameObject.AddComponent<Punteggio>().leMieTerre = lands;

            // Pause: Escape for P1, a button for P2; the menu resumes, restarts or quits.
            GameObject music = Build.Obj("Musica");
            Build.Audio(music, Build.Clip("musica", 120f), playOnAwake: true, loop: true);
            PauseManager pause = Build.Obj("PauseManager").AddComponent<PauseManager>();
            pause.musicSource = music.GetComponent<AudioSource>();
            Transform menu = Build.Rect("PauseMenu", ui, Vector2.zero, new Vector2(600f, 400f));
            menu.gameObject.AddComponent<Image>();
            pause.pauseMenuUI = menu.gameObject;
            pause.firstSelectedButton = Build.Button("Riprendi", menu, "Riprendi", pause.ResumeGame, new Vector2(0f, 100f)).gameObject;
            Build.Button("Ricomincia", menu, "Ricomincia", pause.RestartGame, Vector2.zero);
            Build.Button("Esci", menu, "Esci", pause.QuitGame, new Vector2(0f, -100f));
            Build.Button("PausaP2", ui, "||", () => pause.TogglePause("Player2"), new Vector2(880f, -480f));

            // Intro overlay: the narration plays, then the texts and background fade out.
            Canvas intro = Build.Canvas("IntroCanvas");
            PacifyTextController narration = Build.Obj("IntroNarrazione").AddComponent<PacifyTextController>();
            narration.canvasToHide = intro;
            narration.backgroundImageToFade = Build.Image("IntroSfondo", intro.transform, Vector2.zero, new Vector2(1920f, 1080f));
            narration.backgroundImageToFade.color = Color.black;
            narration.text1ToFade = Build.Text("IntroTesto1", intro.transform, "Marca il territorio", new Vector2(0f, 100f));
            narration.text2ToFade = Build.Text("IntroTesto2", intro.transform, "Mark your land", new Vector2(0f, -100f));
            narration.audioSource = Build.Audio(narration.gameObject, Build.Clip("narrazione", 3f));
        }

        /// <summary>The intro before the game: the clip plays and carries on into piscgame.</summary>
        public static void Ready()
        {
            Build.MainCamera();
            Build.Obj("IntroAudio").AddComponent<IntroAudioBlocker>().introAudio = Build.Clip("intro", 4f);
        }
    }

    /// <summary>Parts of the game scene.</summary>
    internal static class GameParts
    {
        /// <summary>A player with its sprite, body, running animator and the circle child that grows while marking.</summary>
        internal static GameObject Player(string name, out Animator circle)
        {
            GameObject player = Build.Obj(name, null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Animator));
            player.GetComponent<SpriteRenderer>().sprite = Build.Sprite(name.ToLowerInvariant(), 64, 64);
            // Wraps at the map's size; it runs before the controller, between the physics step and
            // the walkability check.
            PlayerWrap wrap = player.AddComponent<PlayerWrap>();
            wrap.mapWidth = Scenes.MapPixelsX / Scenes.PixelsPerUnit;
            wrap.mapHeight = Scenes.MapPixelsY / Scenes.PixelsPerUnit;
            Build.Audio(player);
            GameObject child = Build.Obj("Cerchio" + name.Substring(name.Length - 1), player.transform, typeof(SpriteRenderer), typeof(Animator));
            child.GetComponent<SpriteRenderer>().sprite = Build.Sprite("cerchio", 40, 40);
            circle = child.GetComponent<Animator>();
            return player;
        }

        internal static void Marker(marcata mark, int index, KeyCode key, MonoBehaviour controller, Animator circle,
            gestoreMappa map, marcata opponent, GameObject particles)
        {
            mark.playerIndex = index;
            mark.tastoMarca = key;
            mark.playerController = controller;
            mark.macchiaAnimator = circle;
            mark.riferimentoMappa = map;
            mark.avversario = opponent;
            mark.particellePrefab = particles;
        }

        internal static IndicatoreBonusUI Notices(string name, Transform canvas, int index, Transform target, Camera cam)
        {
            IndicatoreBonusUI notices = Build.Rect(name, canvas, Vector2.zero, new Vector2(1920f, 1080f)).gameObject.AddComponent<IndicatoreBonusUI>();
            notices.playerIndex = index;
            notices.targetGiocatore = target;
            notices.cameraRiferimento = cam;
            return notices;
        }

        internal static VirtualJoystick Joystick(string name, Transform parent, Vector2 position)
        {
            Image background = Build.Image(name, parent, position, new Vector2(200f, 200f));
            Build.Image("Handle" + name.Substring(name.Length - 2), background.transform, Vector2.zero, new Vector2(80f, 80f));
            return background.gameObject.AddComponent<VirtualJoystick>();
        }

        internal static GameObject Replay(string name, Transform parent, Vector2 position)
        {
            Button button = Build.Button(name, parent, "Rigioca", null, position);
            BottoneRigioca replay = button.gameObject.AddComponent<BottoneRigioca>();
            button.onClick.AddListener(replay.RiavviaGioco);
            button.gameObject.SetActive(false);
            return button.gameObject;
        }

        internal static Slider Tank(string name, Transform parent)
        {
            Slider slider = Build.Rect(name, parent, new Vector2(0f, 200f), new Vector2(400f, 30f)).gameObject.AddComponent<Slider>();
            return slider;
        }

        /// <summary>An end screen, hidden until its step: a text, or an image standing for its sprite.</summary>
        internal static GameObject EndScreen(string name, Transform parent, string text)
        {
            GameObject screen = text != null
                ? Build.Text(name, parent, text).gameObject
                : Build.Image(name, parent, Vector2.zero, new Vector2(400f, 400f)).gameObject;
            screen.SetActive(false);
            return screen;
        }

        internal static LeaderboardPanel Leaderboard(string name, Transform parent, int index, KeyCode confirm)
        {
            LeaderboardPanel board = Build.Rect(name, parent, Vector2.zero, new Vector2(1200f, 500f)).gameObject.AddComponent<LeaderboardPanel>();
            RectTransform panel = Build.Rect("Panel" + name.Substring(name.Length - 2), board.transform, Vector2.zero, new Vector2(1200f, 500f));
            board.panelObject = panel.gameObject;
            board.titleText = Build.Text("Titolo" + name.Substring(name.Length - 2), panel, "CLASSIFICA", new Vector2(0f, 220f));
            board.contentContainer = Build.Rect("Content" + name.Substring(name.Length - 2), panel, Vector2.zero, new Vector2(1100f, 400f));
            board.playerIndex = index;
            board.confirmKey = confirm;
            Build.Button("Conferma" + name.Substring(name.Length - 2), panel, "OK", board.OnConfirmPressed, new Vector2(500f, -220f));
            return board;
        }
    }
}
