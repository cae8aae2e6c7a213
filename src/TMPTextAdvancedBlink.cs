/*
 * Makes a TMP text pulse endlessly: on enable a coroutine loop fades its alpha in, fades it out,
 * then pauses, and on disable the loop is stopped and the text is left fully opaque.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class TMPTextAdvancedBlink : MonoBehaviour
{
    [Tooltip("Assegna il testo TMP del bottone")]
    public TMP_Text buttonText;
    [Tooltip("Durata del fade-in (ON)")]
    public float fadeInDuration = 1f;
    [Tooltip("Durata del fade-out (OFF)")]
    public float fadeOutDuration = 1f;
    [Tooltip("Tempo di attesa a testo completamente visibile")]
    public float offDuration = 0.5f;

    void OnEnable()
    {
        if (buttonText != null)
        {
            // Starts only when a text is assigned; every enable starts a new loop, which OnDisable
            // stops, so loops never pile up.
            StartCoroutine(FadeLoop());
        }
    }

    IEnumerator FadeLoop()
    {
        while (true)
        {
            // Fade-in: da invisibile a visibile
            yield return StartCoroutine(Fade(0f, 1f, fadeInDuration));
            // Fade-out: da visibile a invisibile
            yield return StartCoroutine(Fade(1f, 0f, fadeOutDuration));
            // Pausa a testo non visibile
            yield return new WaitForSeconds(offDuration);
        }
    }

    IEnumerator Fade(float startAlpha, float endAlpha, float duration)
    {
        float elapsed = 0f;
        Color c = buttonText.color;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // On the last frame elapsed can pass duration, but Lerp clamps t to 1; with duration 1
            // and elapsed 1.02, alpha is exactly endAlpha.
            c.a = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
            buttonText.color = c;
            yield return null;
        }
        // Pins the target alpha; with a duration of zero or less the loop never runs and only this
        // sets it.
        c.a = endAlpha;
        buttonText.color = c;
    }
    
    // Ripristina l'alpha a 1 quando il testo viene disattivato
    void OnDisable()
    {
        // Stops FadeLoop and any running Fade first, so none overwrites the restored alpha.
        StopAllCoroutines();
        if (buttonText != null)
        {
            Color c = buttonText.color;
            c.a = 1f;
            buttonText.color = c;
        }
    }
}
