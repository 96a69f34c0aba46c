/*
 * Draws an outline through shader properties on each material of the object's renderer. Start
 * caches the materials and hides the outline; SelectColor picks a color, UpdateMat applies color,
 * width and corner values, and RevertMat hides the outline again.
 */
using UnityEngine;

public class OutlineControl : MonoBehaviour
{
    private Material[] _outlineMat;
    public Color _outlineColorGood;
    public Color _outlineColorBad;
    public Color _outlineColor;
    [Range(0f, 0.5f)]
    public float _outlineWidth;
    [Range(0f, 2f)]
    public float _corners;

    public bool _editMode = false;

    // Start is called before the first frame update
    void Start()
    {
        _outlineMat = GetComponent<Renderer>().materials;
        RevertMat();
    }

    // Update is called once per frame
    void Update()
    {
        // In edit mode, inspector changes are pushed to the materials every frame.
        if (_editMode)
        {
            UpdateMat();
        }
    }

    public void SelectColor(string color)
    {
        // Any other string leaves the color unchanged, and a new color shows only after UpdateMat.
        if (color == "good")
        {
            _outlineColor = _outlineColorGood;
        }
        else if (color == "bad")
        {
            _outlineColor = _outlineColorBad;
        }
    }

    public void UpdateMat()
    {
        // Null until Start runs, so earlier calls do nothing.
        if (_outlineMat != null)
        {
            foreach (Material mat in _outlineMat)
            {
                mat.SetColor("g_vOutlineColor", _outlineColor);
                mat.SetFloat("g_flOutlineWidth", _outlineWidth);
                mat.SetFloat("g_flCornerAdjust", _corners);
            }
        }

    }

    public void RevertMat()
    {
        if (_outlineMat != null)
        {
            foreach (Material mat in _outlineMat)
            {
                mat.SetFloat("g_flOutlineWidth", 0.0f);
                mat.SetColor("g_vOutlineColor", Color.clear);
            }
        }
    }
}
