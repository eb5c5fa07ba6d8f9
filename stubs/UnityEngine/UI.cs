// Stand-in for Unity's UI components: data holders the scripts and host read and set.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color { get; set; } = Color.white;
}

public class Text : Graphic
{
    public string text { get; set; } = "";
}

public class Image : Graphic
{
    public Sprite sprite { get; set; }
}

public class InputField : MonoBehaviour
{
    public string text { get; set; } = "";
}

public class Slider : MonoBehaviour
{
    public class SliderEvent : UnityEvent<float> { }

    float _value;

    /// <summary>
    /// Unlike Unity's Slider, setting minValue or maxValue here does not re-clamp the current
    /// value, and there is no wholeNumbers rounding.
    /// </summary>
    public float minValue { get; set; }
    public float maxValue { get; set; } = 1f;
    public SliderEvent onValueChanged { get; set; } = new();

    public float value
    {
        get => _value;
        set
        {
            value = Mathf.Clamp(value, minValue, maxValue);
            if (_value != value)
            {
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

public class Toggle : MonoBehaviour
{
    public class ToggleEvent : UnityEvent<bool> { }

    bool _isOn;

    public ToggleEvent onValueChanged { get; set; } = new();

    public bool isOn
    {
        get => _isOn;
        set
        {
            if (_isOn != value)
            {
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

public class Dropdown : MonoBehaviour
{
    public class OptionData
    {
        public string text { get; set; }
    }

    public class DropdownEvent : UnityEvent<int> { }

    int _value;

    public List<OptionData> options { get; set; } = new();
    public DropdownEvent onValueChanged { get; set; } = new();

    public int value
    {
        get => _value;
        set
        {
            value = Math.Max(0, Math.Min(value, options.Count - 1));
            if (_value != value)
            {
                _value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public void ClearOptions()
    {
        options.Clear();
        _value = 0;
    }

    public void AddOptions(List<OptionData> list) => options.AddRange(list);
}
