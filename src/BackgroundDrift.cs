/*
 * Makes a background wander and tilt slowly around its starting pose using Perlin noise. Start
 * stores the base position and random seeds that give each axis and the rotation its own noise
 * curve. Update rebuilds the pose from scratch each frame, so the offsets never accumulate.
 */
using UnityEngine;

public class BackgroundDrift : MonoBehaviour
{
    [Header("Movimento")]
    public float moveAmplitudeX = 2.5f;
    public float moveAmplitudeY = 2.5f;
    public float moveSpeedX = 0.02f;
    public float moveSpeedY = 0.015f;

    [Header("Rotazione")]
    public float rotationAmplitude = 0.8f;
    public float rotationSpeed = 0.01f;

    private Vector3 startPos;
    private float moveSeedX;
    private float moveSeedY;
    private float rotSeed;

    void Start()
    {
        startPos = transform.position;

        moveSeedX = Random.Range(0f, 1000f);
        moveSeedY = Random.Range(0f, 1000f);
        rotSeed = Random.Range(0f, 1000f);
    }

    void Update()
    {
        // Unscaled time keeps the drift going even while Time.timeScale is zero.
        float t = Time.unscaledTime;

        // centro a 0: -0.5 ... +0.5
        float noiseX = Mathf.PerlinNoise(t * moveSpeedX, moveSeedX) - 0.5f;
        float noiseY = Mathf.PerlinNoise(t * moveSpeedY, moveSeedY) - 0.5f;
        float noiseR = Mathf.PerlinNoise(t * rotationSpeed, rotSeed) - 0.5f;

        transform.position = startPos + new Vector3(
            noiseX * moveAmplitudeX,
            noiseY * moveAmplitudeY,
            0f
        );

        transform.rotation = Quaternion.Euler(0f, 0f, noiseR * rotationAmplitude);
    }
}
