/*
 * A persistent singleton that groups each player's stains by proximity and keeps one 3D name label
 * per group. RegisterMacchia adds a circle to the first nearby group of the same player or starts
 * a new group. It then keeps absorbing that player's other groups that now touch it. When any
 * merge happened, it computes a bonus and raises OnFusioneAvvenuta. Every label is placed and
 * sized from its group's circles. Player names are read from PlayerPrefs when the first instance
 * wakes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class MacchiaLabelManager : MonoBehaviour
{
    public static MacchiaLabelManager Instance;

    [Header("Nomi Player")]
    public string[] NomeTerre = { "Player 1", "Player 2" };

    [Header("Prefab TextMeshPro 3D")]
    public GameObject textPrefab;

    [Header("Impostazioni Font")]
    public float baseFontSize = 3f;
    public float scaleFactor = 0.6f;
    public float verticalOffset = 0.5f;
    public float maxFontSize = 10f;

    [Header("Impostazioni Fusione")]
    public float raggioFusioneExtra = 1f;

    [Header("Bonus Fusione")]
    public bool abilitaBonusFusione = true;
    public float moltiplicatoreBonusFusione = 0.5f;
    public float bonusFusioneMinimo = 5f;

    // ===== EVENTO PER IL BONUS =====
    public delegate void FusioneAvvenutaHandler(int playerIndex, int numeroMacchieFuse, float bonusCalcolato);
    /// <summary>
    /// Static, so subscribers receive the player, the number of groups absorbed in one
    /// registration, and the computed bonus.
    /// </summary>
    public static event FusioneAvvenutaHandler OnFusioneAvvenuta;

    /// <summary>
    /// positions and radii are parallel lists: index i in both describes one stain's circle.
    /// </summary>
    private class MacchiaGroup
    {
        public List<Vector3> positions = new List<Vector3>();
        public List<float> radii = new List<float>();
        public int playerIdx;
        public string playerName;
        public GameObject textGO;
        public TextMeshPro tmp;

        private float baseFontSize;
        private float scaleFactor;
        private float verticalOffset;
        private float maxFontSize;
        private float raggioFusioneExtra;

        public MacchiaGroup(int pIdx, string nome, GameObject prefab, float baseSize, float scale, float offset, float maxFSize)
        {
            playerIdx = pIdx;
            playerName = nome;
            baseFontSize = baseSize;
            scaleFactor = scale;
            verticalOffset = offset;
            maxFontSize = maxFSize;
            // Reads the singleton, so groups can only be built after Awake has set Instance.
            raggioFusioneExtra = Instance.raggioFusioneExtra;

            // Every group owns its own label object. Merge destroys the absorbed group's label, so
            // only the surviving group's label stays visible.
            textGO = Instantiate(prefab);
            tmp = textGO.GetComponent<TextMeshPro>();
            if (tmp == null)
            {
                tmp = textGO.AddComponent<TextMeshPro>();
            }

            tmp.text = playerName;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.fontSize = baseFontSize;
        }

        public void AddMacchia(Vector3 pos, float radius)
        {
            positions.Add(pos);
            radii.Add(radius);
            UpdateCenter();
        }

        public void Merge(MacchiaGroup other)
        {
            positions.AddRange(other.positions);
            radii.AddRange(other.radii);
            UpdateCenter();

            if (other.textGO != null)
                Destroy(other.textGO);
        }

        public bool Overlaps(Vector3 pos, float radius)
        {
            for (int i = 0; i < positions.Count; i++)
            {
                // Circles count as touching when their centers are closer than the sum of the
                // radii plus the extra margin. Radii 1 and 2 with a margin of 1 merge at any
                // distance under 4.
                if (Vector3.Distance(pos, positions[i]) < radius + radii[i] + raggioFusioneExtra)
                    return true;
            }
            return false;
        }

        public bool OverlapsGroup(MacchiaGroup other)
        {
            for (int i = 0; i < positions.Count; i++)
            {
                for (int j = 0; j < other.positions.Count; j++)
                {
                    if (Vector3.Distance(positions[i], other.positions[j]) < radii[i] + other.radii[j] + raggioFusioneExtra)
                        return true;
                }
            }
            return false;
        }

        public float GetAreaTotale()
        {
            float areaTotale = 0f;
            for (int i = 0; i < radii.Count; i++)
            {
                // Areas are summed circle by circle, so overlapping parts are counted more than
                // once.
                areaTotale += Mathf.PI * radii[i] * radii[i];
            }
            return areaTotale;
        }

        private void UpdateCenter()
        {
            if (positions.Count == 0 || tmp == null) return;

            Vector3 sum = Vector3.zero;
            float totalArea = 0f;

            for (int i = 0; i < positions.Count; i++)
            {
                sum += positions[i];
                totalArea += Mathf.PI * radii[i] * radii[i];
            }

            // The label goes at the plain average of the centers, not an area-weighted one.
            sum /= positions.Count;

            // This is the radius of one circle with the group's total area. Two circles of radius
            // 1 give a radius of about 1.414, so the font is about 3 + 1.414 × 0.6 ≈ 3.85, capped
            // at maxFontSize.
            float equivalentRadius = Mathf.Sqrt(totalArea / Mathf.PI);
            float calcSize = baseFontSize + equivalentRadius * scaleFactor;

            float sizeToSet = Mathf.Min(calcSize, maxFontSize);

            textGO.transform.position = sum + Vector3.up * verticalOffset;
            tmp.fontSize = sizeToSet;
            tmp.text = playerName;
        }
    }

    private List<MacchiaGroup> groups = new List<MacchiaGroup>();

    void Awake()
    {
        // The first instance survives scene loads. Any later copy destroys itself, so Instance and
        // the group list stay single.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            LoadPlayerNames();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void LoadPlayerNames()
    {
        if (PlayerPrefs.HasKey("Player1Name"))
        {
            NomeTerre[0] = PlayerPrefs.GetString("Player1Name", "Player 1");
        }
        if (PlayerPrefs.HasKey("Player2Name"))
        {
            NomeTerre[1] = PlayerPrefs.GetString("Player2Name", "Player 2");
        }

        Debug.Log($"Nomi caricati - Player 1: {NomeTerre[0]}, Player 2: {NomeTerre[1]}");
    }

    /// <summary>
    /// playerIdx must be a valid index into NomeTerre, or the lookup below throws.
    /// </summary>
    public void RegisterMacchia(Vector3 pos, float radius, int playerIdx)
    {
        string playerName = NomeTerre[playerIdx];
        // The groups of an earlier round went with their labels when that scene was unloaded.
        groups.RemoveAll(g => g.textGO == null);

        MacchiaGroup foundGroup = null;
        // The stain joins the first group in list order that touches it, and the cascade below
        // handles any others.
        foreach (MacchiaGroup group in groups)
        {
            if (group.playerIdx == playerIdx && group.Overlaps(pos, radius))
            {
                foundGroup = group;
                break;
            }
        }

        if (foundGroup == null)
        {
            foundGroup = new MacchiaGroup(playerIdx, playerName, textPrefab,
                baseFontSize, scaleFactor, verticalOffset, maxFontSize);
            groups.Add(foundGroup);
        }

        foundGroup.AddMacchia(pos, radius);

        // Ciclo do-while per gestire fusioni multiple in cascata
        int numeroFusioniTotali = 0;
        bool mergeEffettuato;
        // After a merge, the grown group can reach groups it did not touch before, so the scan
        // repeats until a full pass merges nothing. The scan runs backwards so that RemoveAt does
        // not skip the next group.
        do
        {
            mergeEffettuato = false;
            for (int g = groups.Count - 1; g >= 0; g--)
            {
                MacchiaGroup other = groups[g];
                if (other == foundGroup || other.playerIdx != playerIdx) continue;

                if (foundGroup.OverlapsGroup(other))
                {
                    int numeroMacchieFuse = other.positions.Count;
                    foundGroup.Merge(other);
                    groups.RemoveAt(g);
                    numeroFusioniTotali++;
                    mergeEffettuato = true;

                    Debug.Log($"Player {playerIdx} - Fusione rilevata! Gruppo con {numeroMacchieFuse} macchie unito.");
                }
            }
        } while (mergeEffettuato);

        // ===== BONUS: SE CI SONO STATE FUSIONI, CALCOLA IL BONUS =====
        if (numeroFusioniTotali > 0 && abilitaBonusFusione)
        {
            // The bonus is scaled by the merged group's total area, with a floor per merge. Two
            // merges, a multiplier of 0.5 and an area of 20 give max(20, 10) = 20.
            float bonusCalcolato = Mathf.Max(
                numeroFusioniTotali * moltiplicatoreBonusFusione * foundGroup.GetAreaTotale(),
                bonusFusioneMinimo * numeroFusioniTotali
            );

            Debug.Log($"Player {playerIdx} - BONUS FUSIONE! {numeroFusioniTotali} gruppi uniti = +{bonusCalcolato:F2} punti");

            // Trigger evento per segnalare il bonus
            OnFusioneAvvenuta?.Invoke(playerIdx, numeroFusioniTotali, bonusCalcolato);
        }
    }
}
