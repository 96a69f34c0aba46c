/*
 * Loads scenes by their build order, and waits for a splash animation to finish before moving on
 * automatically.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
 
public class LevelLoader : MonoBehaviour
{
    AnimatedSplash anim;

    void Start()
    {
        anim = FindFirstObjectByType<AnimatedSplash>();
        if (anim) {
            // The automatic load only starts when a splash animation is present in the scene.
            StartCoroutine(WaitForAnimationThenLoadNextScene());
        }
    }

    IEnumerator WaitForAnimationThenLoadNextScene()
    {
        if (anim) {
            // Checks anim.isDone() once per frame and resumes only after it returns true.
            yield return new WaitUntil(() => anim.isDone());
        }

        LoadNextScene();
    }

    public void LoadPreviousScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
    }

    public void LoadNextScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }
}
