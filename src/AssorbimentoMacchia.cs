/*
 * After a start delay, fades the attached sprite part of the way from its starting color toward a
 * target color and final alpha, then disables itself. Start saves the starting color and arms the
 * effect, and Update adds up elapsed time and blends from that saved color.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class AssorbimentoMacchia : MonoBehaviour
{
    [Tooltip("Tempo in secondi prima che inizi la trasparenza")]
    public float ritardoInizio = 2f;

    [Tooltip("Velocità con cui aumenta la trasparenza e cambia colore")]
    public float velocitaTrasparenza = 1f;

    [Tooltip("Colore verso cui sfumare")]
    public Color coloreDestinazione = Color.white;

    [Range(0f, 1f)]
    [Tooltip("Percentuale di arrivo del colore (0 = nessun cambiamento, 1 = pieno coloreDestinazione)")]
    public float percentualeColore = 0.5f;

    [Range(0f, 1f)]
    [Tooltip("Percentuale di arrivo della trasparenza (0 = nessuna trasparenza, 1 = piena trasparenza finale)")]
    public float percentualeTrasparenza = 0.5f;

    [Tooltip("Trasparenza finale desiderata")]
    public float alphaFinale = 0.4f;

    private SpriteRenderer spriteRenderer;
    private float tempoTrascorso = 0f;
    private bool iniziato = false;
    private Color coloreIniziale;

    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            coloreIniziale = spriteRenderer.color;
        }

        iniziato = true;
    }

    void Update()
    {
        if (!iniziato || spriteRenderer == null)
            return;

        tempoTrascorso += Time.deltaTime;

        if (tempoTrascorso >= ritardoInizio)
        {
            // Progress runs from 0 to 1 at velocitaTrasparenza per second once the delay has
            // passed. With a delay of 2 and a speed of 1, t is 0.5 at 2.5 s and 1 from 3 s onward.
            float t = Mathf.Clamp01((tempoTrascorso - ritardoInizio) * velocitaTrasparenza);

            Color colorTarget = coloreDestinazione;
            colorTarget.a = alphaFinale;

            Color nuovoColore = Color.Lerp(coloreIniziale, colorTarget, t * percentualeColore);
            // Alpha is blended on its own so it follows percentualeTrasparenza, and it replaces
            // the alpha that the color blend produced.
            float nuovaAlpha = Mathf.Lerp(coloreIniziale.a, alphaFinale, t * percentualeTrasparenza);

            nuovoColore.a = nuovaAlpha;
            spriteRenderer.color = nuovoColore;

            // The target is where alpha settles when t reaches 1. If percentualeTrasparenza is 0,
            // the target equals the starting alpha, so the component turns off on the first frame
            // after the delay.
            if (Mathf.Approximately(nuovaAlpha, coloreIniziale.a + (alphaFinale - coloreIniziale.a) * percentualeTrasparenza))
            {
                enabled = false;
            }
        }
    }
}
