/*
 * Keeps the two players' final scores and their progress through two later steps, and shows the
 * winner once both scores are in. Other code calls RegistraFineGioco for each player; when both
 * scores are non-negative, the text is filled in and shown. The Registra methods set per-player
 * step flags, and the query methods read them. Rigioca clears all of this state and then loads the
 * MenuIniziale scene.
 */
using UnityEngine;
using TMPro;

public class CalcoloVincitore : MonoBehaviour
{
    public static CalcoloVincitore instance;
    
    public TMP_Text vincitoreText;

    /// <summary>
    /// A score of -1 means the player has not registered yet. Every check treats any value below
    /// zero as missing, so a real negative score would never let the result show.
    /// </summary>
    private float punteggioP1 = -1f;
    private float punteggioP2 = -1f;
    public UnityEngine.UI.Button bottoneRigioca;
    /// <summary>
    /// Both arrays are indexed by player, 0 or 1. The all-complete checks read exactly those two
    /// slots.
    /// </summary>
    private bool[] step3Completato = new bool[2]; 
    private bool[] stepLeaderboardCompletato = new bool[2];
   
    
    public bool TuttiHannoConfermatoLeaderboard()
    {
        return stepLeaderboardCompletato[0] && stepLeaderboardCompletato[1];
    }
    
    void Awake(){
        // Only the first instance is stored. A later one still resets its own state and hides its
        // own UI, but it does not replace the static reference.
        if (instance == null){
            instance = this;
        }
        
        //questo reset mi serve per rigiocare senza che mi acredir i punti sono solo per forzare

        ResetGame();
        

        if (vincitoreText != null)
            vincitoreText.gameObject.SetActive(false);
        
        
        if (bottoneRigioca != null)
            bottoneRigioca.gameObject.SetActive(false);
        
        
    }
    
    void OnDestroy()
    {
        // Clearing only when this is the stored instance keeps a second copy being destroyed from
        // dropping the live reference.
        if (instance == this)
            instance = null;
    }
    private void ResetGame()
    {

        punteggioP1 = -1f;
        punteggioP2 = -1f;
        
        for(int i = 0; i < 2; i++)
        {
            step3Completato[i] = false;
            stepLeaderboardCompletato[i] = false;
        }
        
        
        Debug.Log("CalcoloVincitore: Game reset completato");
    }
    
    public void RegistraFineGioco(int playerIndex, float punteggio)
    {
        // An index other than 0 or 1 is ignored, but the both-finished check below still runs. If
        // both scores are already set, the result is redrawn with the same scores.
        if (playerIndex == 0)
        {
            punteggioP1 = punteggio;
            Debug.Log($"Registrato punteggio P1: {punteggio}");
        }
        else if (playerIndex == 1)
        {
            punteggioP2 = punteggio;
            Debug.Log($"Registrato punteggio P2: {punteggio}");
        }

        
        // Each registration after both scores are set redraws the text. For example, P1 10 then P2
        // 7 shows player 1 as the winner; registering P2 again as 12 switches it to player 2.
        if (punteggioP1 >= 0 && punteggioP2 >= 0)
        {
            MostraVincitore();
        }
    }
    
    public bool EntrambiIGiocatoriHannoFinito()
    {
        return punteggioP1 >= 0f && punteggioP2 >= 0f;
    }
    
  
    
    public bool IsPareggio()
    {
        if (punteggioP1 < 0f || punteggioP2 < 0f) return false;
        // Mathf.Approximately counts nearly equal floats as a tie, while MostraVincitore compares
        // strictly. A tiny difference can therefore be a tie here but a win on screen.
        return Mathf.Approximately(punteggioP1, punteggioP2);
    }
    
    public bool HaVinto(int playerIndex)
    {
        if (punteggioP1 < 0f || punteggioP2 < 0f) return false;
        
        if (playerIndex == 0)
            return punteggioP1 > punteggioP2;
        else
            return punteggioP2 > punteggioP1;
    }
    
    void MostraVincitore()
    {
        if (vincitoreText == null) return;
        
        vincitoreText.gameObject.SetActive(true);
        
        if (punteggioP1 > punteggioP2)
        {
            vincitoreText.text = "Ha vinto il Giocatore 1!";
        }
        else if (punteggioP2 > punteggioP1)
        {
            vincitoreText.text = "Ha vinto il Giocatore 2!";
        }
        else
        {
            vincitoreText.text = "Pareggio!";
        }
        
        vincitoreText.color = Color.yellow;
        vincitoreText.fontSize = 150;
        vincitoreText.alignment = TextAlignmentOptions.Center;
        
        Debug.Log($"Vincitore mostrato - P1: {punteggioP1}, P2: {punteggioP2}");
    }

    
    public void RegistraStep3Completato(int playerIndex)
    {
        if (playerIndex >= 0 && playerIndex < step3Completato.Length)
        {
            step3Completato[playerIndex] = true;
            Debug.Log($"Player {playerIndex + 1} ha completato Step 3");
        }
    }
    
    public bool TuttiStep3Completati()
    {
        bool tuttiCompletati = step3Completato[0] && step3Completato[1];
        // The message is logged on every call that returns true, so polling this method logs
        // repeatedly.
        if (tuttiCompletati)
        {
            Debug.Log("Entrambi i giocatori hanno completato Step 3");
        }
        return tuttiCompletati;
    }
    
    public void RegistraStepLeaderboardCompletato(int playerIndex)
    {
        if (playerIndex >= 0 && playerIndex < stepLeaderboardCompletato.Length)
        {
            stepLeaderboardCompletato[playerIndex] = true;
            Debug.Log($"Player {playerIndex + 1} ha completato la visualizzazione della leaderboard");
        }
    }
    
    public bool TuttiStepLeaderboardCompletati()
    {
        bool tuttiCompletati = stepLeaderboardCompletato[0] && stepLeaderboardCompletato[1];
        if (tuttiCompletati)
        {
            Debug.Log("Entrambi i giocatori hanno completato la leaderboard");
        }
        return tuttiCompletati;
    }
    
    public bool PlayerCompletatoLeaderboard(int playerIndex)
    {
        return playerIndex >= 0 && playerIndex < stepLeaderboardCompletato.Length && 
               stepLeaderboardCompletato[playerIndex];
    }
    
    public void Rigioca()
    {
        Debug.Log("Ricaricamento scena MenuIniziale...");
        ResetGame();
        UnityEngine.SceneManagement.SceneManager.LoadScene("MenuIniziale");
    }
}
