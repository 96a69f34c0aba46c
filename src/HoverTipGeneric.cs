/*
 * Shows a tip after the pointer rests on this UI element for half a second and hides it when the
 * pointer leaves. The text goes to HoverTipManager through its static actions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverTipGeneric : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    protected const float timeToWait = 0.5f;
    [SerializeField] private string tip;

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Stopping first restarts the delay, so re-entering never queues a second tip.
        StopAllCoroutines();
        StartCoroutine(StartTimer());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        StopAllCoroutines();
        HoverTipManager.OnMouseLoseFocus();
    }

    protected virtual string Message()
    {
        return this.tip;
    }

    protected void ShowMessage()
    {
        HoverTipManager.OnMouseEnter(this.Message(), Input.mousePosition);
    }

    protected IEnumerator StartTimer()
    {
        yield return new WaitForSeconds(timeToWait);
        this.ShowMessage();
    }
}
