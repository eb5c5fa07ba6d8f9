/*
 * Instantiates the serialized UI prefab under this transform and resets its RectTransform so its
 * edges sit on its anchors, with no rotation or scaling.
 */
using UnityEngine;

public abstract class WindowSpawner : MonoBehaviour
{
    [SerializeField] private GameObject _uiPrefab;

    public GameObject SpawnWindow()
    {
        var uiObj = Instantiate(_uiPrefab, transform);
        var rect = uiObj.GetComponent<RectTransform>();
        rect.localPosition = Vector3.zero;
        rect.localRotation = Quaternion.identity;
        rect.localScale = Vector3.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        return uiObj;
    }
}
