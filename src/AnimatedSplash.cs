/*
 * Plays the opening splash. The tagged title's text children fade in, hold, then fade out together
 * with its background image, while the main camera eases toward a fixed end point. Start caches
 * the original colors and hides the texts, then launches Run. Run steps through FadeIn, Hold and
 * FadeOut in order. Each step sets the phase that Update reads to decide whether to move the
 * camera. Other code polls isDone to learn when the splash has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AnimatedSplash : MonoBehaviour
{

    private float cameraMoveRate = 1.1f;


    private GameObject title;

    private TextMeshProUGUI[] texts;
    private Image background;

    private Color[] colors;
    private Color backgroundColor;

    const string GAME_TITLE = "Game Title";

    /// <summary>
    /// SmoothDamp carries its speed in velocity between calls, so the field must persist across
    /// frames for the camera to ease smoothly.
    /// </summary>
    Vector3 velocity = Vector3.zero;
    Vector3 cameraEndPoint = new Vector3(0, 23.64f, 0);
    private bool fade_in_done;
    private bool fade_out_done;
    private RunPhase phase;

    // Start is called before the first frame update
    void Start()
    {
        this.phase = RunPhase.IDLE;
        this.title = GameObject.FindGameObjectWithTag(GAME_TITLE);
        List<TextMeshProUGUI> texts_list = new List<TextMeshProUGUI>();
        foreach (Transform child in this.title.transform)
        {
            // The background is the first child that has an Image. Children checked before it
            // return null and leave the field empty, so the search continues.
            if (this.background == null)
            {
                this.background = child.GetComponent<Image>();
            }
            TextMeshProUGUI t = child.GetComponent<TextMeshProUGUI>();
            if (t != null)
            {
                texts_list.Add(t);  
            }
        }
        this.texts = texts_list.ToArray();
        this.colors = new Color[this.texts.Length];
        int i = 0;
        foreach (TextMeshProUGUI t in this.texts)
        {
            // The original colors are stored before the texts are made transparent. The fades
            // rebuild both the start and end colors from them.
            this.colors[i++] = t.color;
            t.color = Transparent(t.color);     
        }
        this.backgroundColor = this.background.color;

       

        this.StartCoroutine(this.Run());
    }



    // Update is called once per frame
    void Update()
    {
        // The camera only moves while the splash is fading in, holding or fading out. It stays
        // still during the initial delay and after DONE.
        switch (this.phase)
        {
            case RunPhase.IDLE:
            case RunPhase.DONE:
            default:
                break;
            case RunPhase.FADE_IN:
                this.ApplyZoom();
                break;
            case RunPhase.FADE_OUT:
                this.ApplyZoom();
                break;
            case RunPhase.HOLD:
                this.ApplyZoom();
                break;
        }
    }

    IEnumerator ApplyFadeIn(float duration)
    {
        //Calculate and update colors each Frame
        float time = 0.0f;
        while (time < duration)
        {
            for (int i=0; i < this.texts.Length; i++)
            {
                this.texts[i].color = Color.Lerp(Transparent(this.colors[i]), Opaque(this.colors[i]), time / duration);
            }
            time += Time.deltaTime;
            yield return null;
        }
        for (int i=0; i < this.texts.Length; i++)
        {
            this.texts[i].color = Opaque(this.colors[i]);
        }
        this.fade_in_done = true;
        yield return null;
    }

    IEnumerator ApplyFadeOut(float duration)
    {
        //Calculate and update colors each Frame
        float time = 0.0f;
        while (time < duration)
        {
            for (int i = 0; i < this.texts.Length; i++)
            {
                this.texts[i].color = Color.Lerp(Opaque(this.colors[i]), Transparent(this.colors[i]), time / duration);
            }
            this.background.color = Color.Lerp(this.backgroundColor, Transparent(this.backgroundColor), time / duration);
            time += Time.deltaTime;
            yield return null;
        }
        for (int i = 0; i < this.texts.Length; i++)
        {
            this.texts[i].color = Transparent(this.colors[i]);
        }
        this.background.color = Transparent(this.backgroundColor);
        this.fade_out_done = true;
        yield return null;
    }

    private void ApplyZoom()
    {
        Camera.main.transform.position = Vector3.SmoothDamp(Camera.main.transform.position, this.cameraEndPoint, ref velocity, this.cameraMoveRate);
    }

    IEnumerator FadeIn()
    {
        // The phase stays IDLE during this delay, so neither the camera nor the text changes until
        // it ends.
        yield return new WaitForSeconds(1.0f-0.05f);
        this.phase = RunPhase.FADE_IN;
        this.StartCoroutine(this.ApplyFadeIn(2.0f));
        yield return new WaitUntil(() => this.fade_in_done);
    }

    IEnumerator FadeOut()
    {
        this.phase = RunPhase.FADE_OUT;
        this.StartCoroutine(this.ApplyFadeOut(2.0f));
        yield return new WaitUntil(() => this.fade_out_done);
        // The extra half second keeps the splash from reporting DONE the moment the background
        // turns clear.
        yield return new WaitForSeconds(0.5f);
        this.phase = RunPhase.DONE;
    }

    IEnumerator Hold()
    {
        this.phase = RunPhase.HOLD;
        yield return new WaitForSeconds(1.0f);
    }

    IEnumerator Run()
    {
        yield return this.FadeIn();
        yield return this.Hold();
        yield return this.FadeOut();
    }


    /// <summary>
    /// Only true after the fade-out and its half-second pause have both finished.
    /// </summary>
    public bool isDone()
    {
        return this.phase == RunPhase.DONE;
    }

    private enum RunPhase { IDLE, FADE_IN, HOLD, FADE_OUT, DONE};

    private Color Transparent(Color c)
    {
        return new Color(c.r, c.g, c.b, 0.0f);
    }

    /// <summary>
    /// Forces full alpha whatever alpha the stored color had, so faded-in text always ends fully
    /// visible.
    /// </summary>
    private Color Opaque(Color c)
    {
        return new Color(c.r, c.g, c.b, 1.0f);
    }
}
