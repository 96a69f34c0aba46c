/*
 * Fades the board's annotation overlays in and out. The overlays are the MeshRenderers under this
 * object: indices 0 and 1 are the two players' path annotations and index 2 is the rosette
 * annotation. Each public call starts a coroutine that lerps the material colors from their
 * current values over half a second. The same coroutine records in AnnotationDisplayed which
 * overlays are now meant to be shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Board : MonoBehaviour
{
    /// <summary>
    /// Indexed like the renderers: 0 and 1 for the players' paths, 2 for rosettes. Flags are set
    /// when a transition starts, not when it ends.
    /// </summary>
    private bool[] AnnotationDisplayed = new bool[3];

    public void ShowPathAnnotation(int playerID)
    {
        StartCoroutine(this.UpdatePathAnnotation(playerID, true));
    }

    public void HidePathAnnotation(int playerID)
    {
        StartCoroutine(this.UpdatePathAnnotation(playerID, false));
    }

    public void ShowRosetteAnnotation()
    {
        StartCoroutine(this.UpdateRosetteAnnotation(true));
    }

    public void HideRosetteAnnotation()
    {
        StartCoroutine(this.UpdateRosetteAnnotation(false));
    }

    public bool IsDisplayed(int index)
    {
        return this.AnnotationDisplayed[index];
    }

    IEnumerator UpdatePathAnnotation(int forPlayerId, bool showAnnotation)
    {
        Color[] playerShowColor = { new Color(0.9f, 0.9f, 0.9f, 0.85f), new Color(0.1f, 0.1f, 0.1f, 0.85f) };
        Color[] playerHideColor = { new Color(0.9f, 0.9f, 0.9f, 0.0f), new Color(0.1f, 0.1f, 0.1f, 0.0f) };
        Color[,] playerColor = new Color[2,2];
        int numberOfPlayers = 2;
        // For now, all annotations are in one group
        MeshRenderer[] annotations = transform.GetComponentsInChildren<MeshRenderer>();
        // With fewer than two renderers the coroutine does nothing, and the flags keep their old
        // values.
        if (annotations.Length >= numberOfPlayers)
        {
            for (int id = 0; id < numberOfPlayers; id++)
            {
                playerColor[id, 0] = annotations[id].material.color;
                // Showing one player's path hides the other's. ShowPathAnnotation(1) fades path 1
                // to dark at alpha 0.85 and path 0 to alpha 0.
                if (id == forPlayerId & showAnnotation)
                {
                    this.AnnotationDisplayed[id] = true;
                    playerColor[id, 1] = playerShowColor[id];
                }
                else
                {
                    this.AnnotationDisplayed[id] = false;
                    playerColor[id, 1] = playerHideColor[id];
                }
            }

            // Lerping from each material's current color lets a new call start from wherever the
            // last one stopped.
            float duration = 0.5f;
            float elapsed = 0.0f;
            while (elapsed < duration)
            {
                for (int id = 0; id < numberOfPlayers; id++)
                {
                    annotations[id].material.color = Color.Lerp(playerColor[id, 0], playerColor[id, 1], elapsed / duration);

                }

                elapsed += Time.deltaTime;
                yield return null;
            }
            for (int id = 0; id < numberOfPlayers; id++)
            {
                annotations[id].material.color = playerColor[id, 1];

            }

            yield return null;
        }
    }


    IEnumerator UpdateRosetteAnnotation(bool showAnnotation)
    {
        Color annotationShown = new Color(0.9f, 0.9f, 0.9f, 0.95f);
        Color annotationHidden = new Color(0.9f, 0.9f, 0.9f, 0.0f);

        int index = 2;
        // For now, all annotations are in one group
        MeshRenderer[] annotations = transform.GetComponentsInChildren<MeshRenderer>();
        // The rosette overlay needs a third renderer. Otherwise nothing changes, including its
        // flag.
        if (annotations.Length >= index+1)
        {
            this.AnnotationDisplayed[index] = showAnnotation;
            Color color = annotationHidden;
            if (showAnnotation)
            {
                color = annotationShown;
            }
            
            Color previous = annotations[index].material.color;

            float duration = 0.5f;
            float elapsed = 0.0f;
            while (elapsed < duration)
            {
                annotations[index].material.color= Color.Lerp(previous, color, elapsed / duration);
                elapsed += Time.deltaTime;
                yield return null;
            }
            annotations[index].material.color = color;
            yield return null;
        }
    }

}
