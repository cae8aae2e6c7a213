/*
 * Waits for an AudioSource clip to finish, then fades two optional TextMeshPro texts and an
 * optional background Image to transparent, and finally deactivates a Canvas. Start checks the
 * required references and schedules PlayAudio after 0.1 s. PlayAudio starts the clip and
 * FadeOutAfterAudio, which waits for playback to end plus additionalDelay and then runs
 * FadeOutUIElements. Texts fade through CanvasGroup alpha, found or added by GetCanvasGroup, while
 * the background fades through its own Image color alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class PacifyTextController : MonoBehaviour
{
    [Header("Canvas da nascondere alla fine")]
    public Canvas canvasToHide;

    [Header("Testi da far scomparire (opzionali)")]
    public TextMeshProUGUI text1ToFade;
    public TextMeshProUGUI text2ToFade;

    [Header("Immagine di sfondo da far scomparire (opzionale)")]
    public Image backgroundImageToFade;

    [Header("Audio da riprodurre e aspettare")]
    public AudioSource audioSource;

    [Header("Durata visibilità testo (aggiuntiva dopo l'audio)")]
    public float additionalDelay = 0.5f;

    [Header("Durata dissolvenza Testo 1")]
    public float fadeDurationText1 = 1f;

    [Header("Durata dissolvenza Testo 2")]
    public float fadeDurationText2 = 1f;

    [Header("Durata dissolvenza Sfondo")]
    public float fadeDurationBackground = 1f;

    void Start()
    {
        if (canvasToHide == null)
        {
            Debug.LogError("Nessun Canvas assegnato. Assegna un Canvas da nascondere.");
            return;
        }

        // Falls back to an AudioSource on the same GameObject; if none is found, Start returns and
        // nothing is ever faded or hidden.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        if (audioSource == null)
        {
            Debug.LogError("Nessun AudioSource trovato. Assegna manualmente o aggiungi componente.");
            return;
        }

        if (audioSource.clip == null)
        {
            Debug.LogError("Nessun AudioClip assegnato all'AudioSource. Assegna un audio.");
            return;
        }

        // Playback starts after 0.1 s; PlayAudio then starts the fade, which waits for it to end.
        Invoke("PlayAudio", 0.1f);
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it breaks the scheduling in Start.
    /// </summary>
    void PlayAudio()
    {
        if (audioSource.clip != null)
        {
            audioSource.Play();
            StartCoroutine(FadeOutAfterAudio());
            Debug.Log("Audio riprodotto: " + audioSource.clip.name);
        }
    }

    /// <summary>
    /// WaitWhile polls isPlaying each frame, so stopping or pausing the source also ends the wait,
    /// while a looping clip keeps it true and the fade never starts.
    /// </summary>
    IEnumerator FadeOutAfterAudio()
    {
        // Aspetta che l'audio finisca
        yield return new WaitWhile(() => audioSource.isPlaying);

        // Aspetta delay aggiuntivo
        yield return new WaitForSeconds(additionalDelay);

        // Esegui dissolvenza
        yield return StartCoroutine(FadeOutUIElements());
    }

    IEnumerator FadeOutUIElements()
    {
        CanvasGroup text1Group = GetCanvasGroup(text1ToFade);
        CanvasGroup text2Group = GetCanvasGroup(text2ToFade);
        CanvasGroup backgroundGroup = GetCanvasGroup(backgroundImageToFade);

        // The background fades from its current alpha, not from 1, so a half-transparent image
        // goes from 0.5 to 0.
        Color originalBgColor = Color.white;
        if (backgroundImageToFade != null)
            originalBgColor = backgroundImageToFade.color;

        // The loop runs for the longest of the three durations, and each element stops updating
        // once elapsed passes its own duration. Example: durations 1, 2 and 1.5 give maxDuration
        // 2, so text1 stops changing after about 1 s while text2 keeps fading.
        float maxDuration = Mathf.Max(fadeDurationText1, fadeDurationText2, fadeDurationBackground);
        float elapsed = 0f;

        while (elapsed < maxDuration)
        {
            elapsed += Time.deltaTime;

            if (text1ToFade != null && elapsed <= fadeDurationText1)
            {
                float alpha1 = Mathf.Lerp(1f, 0f, elapsed / fadeDurationText1);
                text1Group.alpha = alpha1;
            }

            if (text2ToFade != null && elapsed <= fadeDurationText2)
            {
                float alpha2 = Mathf.Lerp(1f, 0f, elapsed / fadeDurationText2);
                text2Group.alpha = alpha2;
            }

            if (backgroundImageToFade != null && elapsed <= fadeDurationBackground)
            {
                float alphaBg = Mathf.Lerp(originalBgColor.a, 0f, elapsed / fadeDurationBackground);
                Color newColor = backgroundImageToFade.color;
                newColor.a = alphaBg;
                backgroundImageToFade.color = newColor;
            }

            yield return null;
        }

        // Nascondi canvas completamente
        canvasToHide.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns null for a null component, otherwise the CanvasGroup on that object, adding one when
    /// it is missing; callers only touch the result when the matching field is non-null.
    /// </summary>
    CanvasGroup GetCanvasGroup(Component component)
    {
        if (component == null)
            return null;

        CanvasGroup cg = component.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = component.gameObject.AddComponent<CanvasGroup>();

        return cg;
    }
}
