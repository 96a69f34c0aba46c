/*
 * Shows a single tooltip window for the scene. It listens on static actions that any hover source
 * can invoke, only while this component is enabled.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UIElements;

public class HoverTipManager : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI tipText;
    [SerializeField] RectTransform tipWindow;

    const int maxWidth = 500;

    public static Action<string, Vector2> OnMouseEnter;
    public static Action OnMouseLoseFocus;

    private void OnEnable()
    {
        OnMouseEnter += ShowTip;
        OnMouseLoseFocus += HideTip;
    }

    private void OnDisable()
    {
        OnMouseEnter -= ShowTip;
        OnMouseLoseFocus -= HideTip;
    }

    private void Start()
    {
        HideTip();
    }

    void ShowTip(string tip, Vector2 mousePos)
    {
        tipText.text = tip;
        tipWindow.sizeDelta = new Vector2(tipText.preferredWidth > maxWidth ? maxWidth : tipText.preferredWidth, tipText.preferredHeight);

        tipWindow.gameObject.SetActive(true);
        // Places the window left of the pointer by two thirds of its width and one height above
        // it. A tip 300 wide sits at x = mouse.x − 200. Widths are capped at 500.
        tipWindow.transform.position = new Vector2(mousePos.x - tipWindow.sizeDelta.x/1.5f, mousePos.y + tipWindow.sizeDelta.y);
    }

    void HideTip()
    {
        tipText.text = default;
        tipWindow.gameObject.SetActive(false);
    }

}
