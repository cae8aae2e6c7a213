/*
 * Plays a full-screen splash video from StreamingAssets on the camera's far plane, starting
 * playback once preparation finishes, and loads nextScene when the video ends or SkipVideo is
 * called.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.IO;

public class SplashAnimationAndroid : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public string nextScene = "MenuIniziale";

    void Start()
    {
        videoPlayer.source = VideoSource.Url;

        // Usa CameraFarPlane per visualizzare video su schermo intero
        videoPlayer.renderMode = VideoRenderMode.CameraFarPlane;
        videoPlayer.targetCamera = Camera.main;

        string path = Path.Combine(Application.streamingAssetsPath, "video.mp4");
        if (!path.Contains("://"))
        {
            path = "file://" + path;
        }
        videoPlayer.url = path;

        Debug.Log("Video path: " + path);

        // Handlers are attached before Prepare, so prepareCompleted cannot fire unheard.
        videoPlayer.loopPointReached += OnVideoEnd;
        videoPlayer.prepareCompleted += OnPrepared;
        videoPlayer.errorReceived += OnError;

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
        SceneManager.LoadScene(nextScene);
    }

    public void SkipVideo()
    {
        SceneManager.LoadScene(nextScene);
    }
}
