/*
 * Fades the lobby's CanvasGroup in when the scene starts and out on request. FadeIn and FadeOut
 * only set a requested phase and then wait until the phase returns to IDLE. Update sees the
 * request, starts the matching Apply coroutine, and marks the phase BUSY. The Apply coroutine
 * resets the phase to IDLE when done, which releases the waiting caller.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedLobby : MonoBehaviour
{
    [SerializeField]
    private float fade_in_duration = 1.5f;
    [SerializeField]
    private float fade_out_duration = 1.5f;

    private CanvasGroup lobbyCanvas;
    [SerializeField]
    private TMP_InputField inputField;
    /// <summary>
    /// Shared by the requesting coroutines, Update and the Apply coroutines. Only the finished
    /// Apply coroutine returns it to IDLE.
    /// </summary>
    private RunPhase phase;


    // Start is called before the first frame update
    void Start()
    {
        this.phase = RunPhase.IDLE;
        this.lobbyCanvas = this.GetComponent<CanvasGroup>();
        // Starting at alpha 0 keeps the lobby from appearing for a frame before the fade begins.
        this.lobbyCanvas.alpha = 0.0f;
        this.AnimateFadeIn();
    }

    // Update is called once per frame
    void Update()
    {
        switch (this.phase)
        {
            case RunPhase.IDLE:
            case RunPhase.BUSY:
            default:
                break;
            case RunPhase.FADE_IN:
                this.StartCoroutine(this.ApplyFadeIn(this.fade_in_duration));
                // Moving to BUSY in the same frame stops Update from starting the fade coroutine
                // again on the next frame.
                this.phase = RunPhase.BUSY;
                break;
            case RunPhase.FADE_OUT:
                this.StartCoroutine(this.ApplyFadeOut(this.fade_out_duration));
                this.phase = RunPhase.BUSY;
                break;
        }
    }



    IEnumerator ApplyFadeIn(float duration)
    {
        //Calculate and update colors each Frame
        float time = 0.0f;
        while (time < duration)
        {
            this.lobbyCanvas.alpha = Mathf.Lerp(0f, 1f, time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        // The loop ends on the frame before time reaches duration, so the final alpha is set
        // explicitly.
        this.lobbyCanvas.alpha = 1f;
        this.phase = RunPhase.IDLE;
        yield return null;
    }

    IEnumerator ApplyFadeOut(float duration)
    {
        //Calculate and update colors each Frame
        float time = 0.0f;
        while (time < duration)
        {
            this.lobbyCanvas.alpha = Mathf.Lerp(1f, 0f, time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        this.lobbyCanvas.alpha = 0f;
        // After fading out, the lobby also stops taking clicks and text input, not just being
        // invisible.
        this.lobbyCanvas.interactable = false;
        this.inputField.enabled = false;
        this.phase = RunPhase.IDLE;
        yield return null;
    }


    IEnumerator FadeIn()
    {
        this.phase = RunPhase.FADE_IN;
        yield return new WaitUntil(() => this.phase == RunPhase.IDLE);
    }

    IEnumerator FadeOut()
    {
        this.phase = RunPhase.FADE_OUT;
        yield return new WaitUntil(() => this.phase == RunPhase.IDLE);
    }


    private void AnimateFadeIn()
    {
        this.StartCoroutine(this.FadeIn());
    }
    public void AnimateFadeOut()
    {
        this.StartCoroutine(this.FadeOut());
    }

    private enum RunPhase
    {
        IDLE = 0,
        BUSY = 1,
        FADE_IN = 2,
        FADE_OUT = 3
    }
}
