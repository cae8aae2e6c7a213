using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.IO;

public class SplashAnimationLinux : MonoBehaviour
{
    public VideoPlayer videoPlayer; // Assegna tramite Inspector o assicurati che sia pubblico
    public string nextScene = "MenuIniziale"; // Nome scena successiva

    void Start()
    {
        // StreamingAssets is copied as plain files into a build, so the path holds wherever the game
        // is launched from.
        string path = Path.Combine(Application.streamingAssetsPath, "intro_vertical_vp8.webm");
        if (!System.IO.File.Exists(path))
        {
            Debug.LogError("Video non trovato: " + path);
            // With no file the scene stays here; only SkipVideo can move on.
            return;
        }

        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = path;

        // Usa CameraFarPlane per visualizzare video come background
        videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
        videoPlayer.targetCamera = Camera.main;

        // Assegna i callback
        videoPlayer.prepareCompleted += OnPrepared;
        videoPlayer.errorReceived += OnError;
        videoPlayer.loopPointReached += OnVideoEnd; // evento fine video

        // Prepara il video 
        videoPlayer.Prepare();
    }

    void OnPrepared(VideoPlayer vp)
    {
        Debug.Log("Video prepared!");
        vp.Play();
    }

    void OnError(VideoPlayer vp, string message)
    {
        Debug.LogError("Video error: " + message);
    }

    void OnVideoEnd(VideoPlayer vp)
    {
        // Passa alla scena successiva
        SceneManager.LoadScene(nextScene);
    }

    // Funzione chiamabile da un pulsante per saltare il video
    public void SkipVideo()
    {
        SceneManager.LoadScene(nextScene);
    }
}
