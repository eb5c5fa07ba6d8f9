/*
 * Declares an empty PropertyAttribute and an empty component with an add-component menu entry.
 */
using UnityEngine;
namespace UnityToolbag
{
    public class SortingLayerAttribute : PropertyAttribute
    {
    }

    [AddComponentMenu("UnityToolbag/Sorting Layer Exposed")]
    public class SortingLayerExposed : MonoBehaviour
    {
    }
}
