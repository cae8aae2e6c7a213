/*
 * Keeps a persistent top-ten list of scores in a single instance that survives scene loads.
 * Records are loaded from PlayerPrefs once, when the first instance wakes. Every add re-sorts and
 * trims the list, and each change is written back as JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LeaderboardManager : MonoBehaviour
{
    public static LeaderboardManager Instance { get; private set; }
    private const string SAVE_KEY = "LeaderboardData";
    private const int MAX_RECORDS = 10;

    private List<LeaderboardRecord> records = new List<LeaderboardRecord>();

    void Awake()
    {
        // Later copies destroy themselves, so only the first instance holds, loads and saves
        // records.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadRecords();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void AddRecord(string nome, float punteggio)
    {
        LeaderboardRecord record = new LeaderboardRecord(nome, punteggio);
        records.Add(record);

        // Ordina per punteggio decrescente
        records = records.OrderByDescending(r => r.punteggio).ToList();

        // Mantieni solo i top 10
        if (records.Count > MAX_RECORDS)
        {
            // OrderByDescending is stable, so among equal scores the older record stays ahead.
            // When ten records exist and the new score is the lowest, RemoveRange(10, 1) drops it
            // at once.
            records.RemoveRange(MAX_RECORDS, records.Count - MAX_RECORDS);
        }

        SaveRecords();
    }

    /// <summary>
    /// Returns a new list of at most count records, best first; a count above the stored number
    /// returns them all.
    /// </summary>
    public List<LeaderboardRecord> GetTopRecords(int count = 10)
    {
        return records.Take(count).ToList();
    }

    /// <summary>
    /// Deletes the saved key and the in-memory list, so the old records are neither shown nor
    /// written back.
    /// </summary>
    public void ResetLeaderboardOvunque()
    {
        records.Clear();
        PlayerPrefs.DeleteKey(SAVE_KEY);
        PlayerPrefs.Save();
        Debug.Log("Leaderboard resettata.");
    }

    /// <summary>
    /// Unlike the reset above, this keeps the key and saves an empty list under it.
    /// </summary>
    public void ClearRecords()
    {
        records.Clear();
        SaveRecords();
    }

    private void SaveRecords()
    {
        // JsonUtility cannot serialize a bare list as the top-level value, so the list is wrapped
        // in LeaderboardData.
        LeaderboardData data = new LeaderboardData { records = records };
        string json = JsonUtility.ToJson(data);
        PlayerPrefs.SetString(SAVE_KEY, json);
        PlayerPrefs.Save();
    }

    private void LoadRecords()
    {
        if (PlayerPrefs.HasKey(SAVE_KEY))
        {
            string json = PlayerPrefs.GetString(SAVE_KEY);
            LeaderboardData data = JsonUtility.FromJson<LeaderboardData>(json);
            // Saved JSON without a list yields an empty list; with no saved key the list stays as
            // initialized.
            records = data.records ?? new List<LeaderboardRecord>();
        }
    }

    [System.Serializable]
    public class LeaderboardRecord
    {
        public string nome;
        public float punteggio;
        public string data;

        /// <summary>
        /// The timestamp is local time at the moment the record is created, not when it is saved.
        /// </summary>
        public LeaderboardRecord(string nome, float punteggio)
        {
            this.nome = nome;
            this.punteggio = punteggio;
            this.data = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
        }
    }

    [System.Serializable]
    private class LeaderboardData
    {
        public List<LeaderboardRecord> records;
    }
}
