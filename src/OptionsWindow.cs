/*
 * On Awake, unless an OptionsUI already sits among this object's children, spawns the options
 * window through WindowSpawner and loads its settings.
 */
using UnityEngine;

/// <summary>
/// Spawn option window
/// </summary>
public class OptionsWindow : WindowSpawner
{
    [HideInInspector]
    public OptionsUI m_ui;

    void Awake()
    {
        if (!_CheckWindow())
        {
            _SpawnWindow();
        }
    }

    bool _CheckWindow()
    {
        return GetComponentInChildren<OptionsUI>() != null;
    }

    void _SpawnWindow()
    {
        GameObject g = SpawnWindow();
        m_ui = g.GetComponent<OptionsUI>();
        m_ui.ReloadSettings();
    }
}
