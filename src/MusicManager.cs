/*
 * Plays background music that carries across scene loads, with only one instance kept. Start picks
 * a random starting point and runs a coroutine that plays each clip in turn for the clip's length.
 * SkipToNextTrack replaces that coroutine so the next clip starts at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    [SerializeField] private bool loopMusic = true;
    [SerializeField] private int currentTrack = -1;

    private AudioSource audioSource;

    [SerializeField] private AudioClip[] audioClips;

    private Coroutine playing;

    private void Awake()
    {
        // When a music player already exists, this copy is switched off and destroyed, so an
        // earlier instance keeps playing across scenes.
        if (FindObjectsByType<MusicManager>(FindObjectsSortMode.None).Length > 1)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        currentTrack = -1;
        audioSource = GetComponent<AudioSource>();

        SetVolume(PrefsController.GetMasterVolume());

        playing = StartCoroutine(PlayNextTrack());
    }

    private IEnumerator PlayNextTrack()
    {

        if (currentTrack < 0)
            currentTrack = Random.Range(0, audioClips.Length);

        do
        {
            currentTrack += 1;

            if (currentTrack >= audioClips.Length)
                currentTrack = 0;

            audioSource.clip = audioClips[currentTrack];
            audioSource.Play();
            // Real time is used, so changes to Time.timeScale neither stretch nor shorten the
            // wait.
            yield return new WaitForSecondsRealtime(audioSource.clip.length);

        } while (loopMusic);
    }

    public void SetVolume(float volume)
    {
        audioSource.volume = volume;
    }

    public void SkipToNextTrack()
    {
        if(playing != null)
            StopCoroutine(playing);
        // Restarting the coroutine advances from the current index, because currentTrack is left
        // at its last value.
        playing = StartCoroutine(PlayNextTrack());
    }
}
