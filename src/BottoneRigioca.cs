using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BottoneRigioca : MonoBehaviour
{
    private Button button;

    void Awake()
    {
        button = GetComponent<Button>();
    }

    void OnEnable()
    {
        if (button != null && EventSystem.current != null)
        {
            // Selecting on enable lets the X/Space check in Update fire without a prior mouse
            // click.
            EventSystem.current.SetSelectedGameObject(button.gameObject);
        }
    }

    void Update()
    {
        // Simula il click con X o Spazio SOLO se il bottone è selezionato
        if (button != null && EventSystem.current != null && 
            EventSystem.current.currentSelectedGameObject == button.gameObject)
        {
            if (Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.Space))
            {
                button.onClick.Invoke();
            }
        }
    }

    public void RiavviaGioco()
    {
        // Time.timeScale is global and survives scene loads, so without this reset the menu would
        // stay frozen.
        Time.timeScale = 1f; // Rimetti il gioco in movimento!
        SceneManager.LoadScene("MenuIniziale"); // Torna al menu iniziale
    }
}
