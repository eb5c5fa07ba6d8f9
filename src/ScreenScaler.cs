/*
 * Resizes the canvas every frame, in edit mode too, so its rectangle follows the screen's aspect
 * ratio, keeping width, height or a blend fixed.
 */
using UnityEngine;

//重写canvas组件，用于动态调节canvas窗口比例
[ExecuteInEditMode]
[RequireComponent(typeof(Canvas))]
public class ScreenScaler : MonoBehaviour
{
    [Tooltip("0 - width, 1 - height"), Range(0, 1)]
    public float Match; // range 0..1, 0 - width, 1 - height
    RectTransform _canvas;

    private void Awake()
    {
        _canvas = transform as RectTransform;
    }

    private void Update()
    {
        var ar = (float)Screen.width / Screen.height;
        // Match 1 keeps the height and sets the width to height × aspect; Match 0 keeps the width
        // and sets the height to width ÷ aspect.
        _canvas.sizeDelta = new Vector2(
            _canvas.rect.width + ((_canvas.rect.height * ar) - _canvas.rect.width) * Match,
            _canvas.rect.height + ((_canvas.rect.width / ar) - _canvas.rect.height) * (1 - Match));
    }
}
