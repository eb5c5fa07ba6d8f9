/*
 * Public methods add a default-colored highlight, add one in the serialized color, or remove the
 * highlight from one serialized object.
 */
using UnityEngine;

public class HighlightManualTest : MonoBehaviour
{
    [SerializeField] private Color _color;
    [SerializeField] private GameObject _go;

    public void AddDefault()
    {
        _go.AddHighlight();
    }

    public void AddHighlight()
    {
        _go.AddHighlight(_color);
    }

    public void RemoveHighlight()
    {
        _go.RemoveHighlight();
    }
}
