/*
 * Plays a random bump clip through the main camera's AudioSource, scheduled on the audio DSP clock
 * after an optional delay in seconds, when sound effects are on.
 */
using UnityEngine;

public class StoneSound : MonoBehaviour
{
    [SerializeField] private AudioClip[] bump;
    private AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = Camera.main.GetComponent<AudioSource>();

    }

    /// <summary>
    /// Returns null for an empty array, which leaves the source without a clip.
    /// </summary>
    AudioClip SelectRandomClip(AudioClip[] collection)
    {
        if (collection.Length == 0)
        { return null; }
        else
        {
            return collection[Random.Range(0, collection.Length)];
        }
    }

    public void Bump(float delay = 0.0f)
    {
        if (PrefsController.PlaySoundEffects() == true)
        {
            audioSource.clip = SelectRandomClip(bump);
            audioSource.PlayScheduled(AudioSettings.dspTime + delay);
        }
    }

    public bool IsPlaying()
    {
        return audioSource.isPlaying;
    }
}
