/*
 * Plays one randomly chosen clip, after a random delay of up to 0.4 seconds, when sound-effect
 * preferences allow it.
 */
using System;
using UnityEngine;

public class DieSound : MonoBehaviour
{
  [SerializeField]
  private AudioClip[] sound;

  private AudioSource audioSource;

  private void Start()
  {
    audioSource = GetComponent<AudioSource>();
  }

  public void Play()
  {
    if (PrefsController.PlaySoundEffects())
    {
      double delay = UnityEngine.Random.Range(0.0f, 0.4f);
      // The integer overload excludes the max, so with three clips rnd is 0, 1 or 2.
      int rnd = UnityEngine.Random.Range(0, sound.Length);
      audioSource.clip = sound[rnd];
      audioSource.PlayScheduled(AudioSettings.dspTime + delay);
    }
  }

  public bool IsPlaying()
  {
    return audioSource.isPlaying;
  }
}
