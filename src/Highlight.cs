using UnityEngine;

/// <summary>
/// The highlight colour of an object (GameObjectExtension.AddHighlight); removing the component
/// removes the highlight.
/// </summary>
public class Highlight : MonoBehaviour
{
    public static readonly Color DefaultColor = Color.green;

    public Color m_color = DefaultColor;
}
