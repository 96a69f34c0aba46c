/*
 * Slides the object that holds the stones between an off-board position and its play position
 * using SmoothDamp. It slides in from Start and out from ResetGame, each time playing its sound if
 * effects are on. While sliding in, once it is within spawnPrecisionBeforeStart of its target and
 * the StateManager is BLOCKING, it calls InitializeTurnPhase, so the first turn can begin before
 * the stones settle. ResetComplete reports true after the slide out has finished.
 */
using System.Collections;
using UnityEngine;

public class StoneSpawner : MonoBehaviour
{
    StateManager stateManager;

    [SerializeField] AudioClip spawnInSound;
    [SerializeField] AudioClip spawnOutSound;

    AudioSource audioSource;

    Vector3 normalPosition = new Vector3(-1.0f, 0f, 0.0f);
    Vector3 endPosition = new Vector3(25.0f, 0f, 0.0f);
    /// <summary>
    /// SmoothDamp state shared by both coroutines; SmoothDamp updates it each frame through the ref
    /// argument.
    /// </summary>
    Vector3 spawnVelocity = Vector3.zero;
    float spawnDuration = 0.6f;
    float spawnPrecisionBeforeStart = 0.07f;
    /// <summary>
    /// Each slide stops once the distance to its target is within 0.005 units.
    /// </summary>
    float stopPrecision = 0.005f;

    float spawnDistanceRemaining;
    bool resetCompleted;

    // Start is called before the first frame update
    void Start()
    {
        stateManager = FindFirstObjectByType<StateManager>();
        audioSource = GetComponent<AudioSource>();
        Spawn();
    }

    IEnumerator SpawnPieces()
    {
        while (Vector3.Distance(transform.position, normalPosition) > stopPrecision)
        {
            spawnDistanceRemaining = Vector3.Distance(transform.position, normalPosition);
            transform.position = Vector3.SmoothDamp(transform.position, normalPosition, ref spawnVelocity, spawnDuration);

            // This is checked on every frame of the final approach, so InitializeTurnPhase runs
            // once the phase is BLOCKING there.
            if ((spawnDistanceRemaining < spawnPrecisionBeforeStart) && stateManager.IsBlocking()) 
            {
                stateManager.InitializeTurnPhase();
            }

            yield return null;
        }
    }

    IEnumerator ResetPieces()
    {
        while (Vector3.Distance(transform.position, endPosition) > stopPrecision)
        {
            spawnDistanceRemaining = Vector3.Distance(transform.position, endPosition);
            transform.position = Vector3.SmoothDamp(transform.position, endPosition, ref spawnVelocity, spawnDuration);
            yield return null;
        }
        resetCompleted = true;
    }

    public void Spawn()
    {
       
        if (PrefsController.PlaySoundEffects() == true)
        {
            audioSource.clip = spawnInSound;
            audioSource.PlayScheduled(AudioSettings.dspTime);
        }

        StartCoroutine(SpawnPieces());
    }

    public void ResetGame()
    {
        if (PrefsController.PlaySoundEffects() == true)
        {
            audioSource.clip = spawnOutSound;
            audioSource.PlayScheduled(AudioSettings.dspTime);
        }

        StartCoroutine(ResetPieces());
    }

    public bool ResetComplete()
    {
        return resetCompleted;
    }
}
