/*
 * A static facade over one lazily created Settings instance that holds quality, volume, look
 * sensitivity, a frame-rate flag and a GDPR flag. Setters raise a change event only when the value
 * actually differs. Values persist through PlayerPrefs by explicit Save and Load calls, and the
 * GDPR setter is the only one that saves at once. Reset swaps in defaults and fires the four
 * change events whether or not anything changed, without saving.
 */
using System;
using UnityEngine;

public class Settings
{
    private int _currentQuality = 3;
    private float _volume = 1;
    private float _sensitive = 15f;
    private bool _frameRate = false;
    /// <summary>
    /// Assigning the same value fires nothing. Listeners receive the stored new value.
    /// </summary>
    public static int m_currentQuality
    {
        get { return instance._currentQuality; }
        set
        {
            int before = instance._currentQuality;
            instance._currentQuality = value;
            if (before != instance._currentQuality) { if (qualityChanged != null) { qualityChanged.Invoke(instance._currentQuality); } }
        }
    }
    public static float m_volume
    {
        get { return instance._volume; }
        set
        {
            float before = instance._volume;
            instance._volume = value;
            // The float comparison is exact, so any tiny difference counts as a change and fires
            // the event.
            if (before != instance._volume) { if (volumeChanged != null) { volumeChanged.Invoke(instance._volume); } }
        }
    }
    public static float m_sensitive
    {
        get { return instance._sensitive; }
        set
        {
            float before = instance._sensitive;
            instance._sensitive = value;
            if (before != instance._sensitive) { if (sensitiveChanged != null) { sensitiveChanged.Invoke(instance._sensitive); } }
        }
    }
    public static bool FrameRate
    {
        get { return instance._frameRate; }
        set
        {
            bool before = instance._frameRate;
            instance._frameRate = value;
            if (before != instance._frameRate) { if (frameRateChanged != null) { frameRateChanged.Invoke(instance._frameRate); } }
        }
    }

    private bool _gdpr = false;
    /// <summary>
    /// Unlike the other setters, this one raises no event and writes every setting to PlayerPrefs,
    /// including unsaved changes to the others.
    /// </summary>
    public static bool m_gdpr
    {
        get { return instance._gdpr; }
        set
        {
            instance._gdpr = value;
          
            Save();
        }
    }
    

    /// <summary>
    /// A plain static field outside the instance, so Save, Load and Reset never touch it.
    /// </summary>
    public static float BackgroundVolume = 0.3f;
    public static event Action<int> qualityChanged;
    public static event Action<float> volumeChanged;
    public static event Action<float> sensitiveChanged;
    public static event Action<bool> frameRateChanged;

    private static Settings _instance;
    private static Settings instance
    {
        get
        {
            // The first access builds defaults, which reads bl_GameData.Instance, so that must be
            // available before any setting is used.
            if (_instance == null) { _instance = GetDefaults(); }
            return _instance;
        }
    }

    /// <summary>
    /// Only sensitivity differs from the field initializers; it comes from game data.
    /// </summary>
    public static Settings GetDefaults()
    {
        return new Settings
        {
            _sensitive = bl_GameData.Instance.DefaultSensitivity,
        };
    }

    public static void Save()
    {
        PlayerPrefs.SetInt("ph.settings.quality", instance._currentQuality);
        PlayerPrefs.SetFloat("ph.settings.volume", instance._volume);
        PlayerPrefs.SetFloat("ph.settings.sensitivity", instance._sensitive);
        PlayerPrefs.SetInt("ph.settings.framerate", instance._frameRate ? 1 : 0);
        PlayerPrefs.SetInt("ph.settings.gdpr", instance._gdpr ? 1 : 0);
    }

    /// <summary>
    /// Load writes the fields directly, so no change events fire after loading.
    /// </summary>
    public static void Load()
    {
        Settings d = Settings.GetDefaults();
        // Each missing key falls back to its default value.
        instance._currentQuality = PlayerPrefs.GetInt("ph.settings.quality", d._currentQuality);
        instance._volume = PlayerPrefs.GetFloat("ph.settings.volume", d._volume);
        instance._sensitive = PlayerPrefs.GetFloat("ph.settings.sensitivity", bl_GameData.Instance.DefaultSensitivity);
        instance._frameRate = (PlayerPrefs.GetInt("ph.settings.framerate", d._frameRate ? 1 : 0) == 1);
        instance._gdpr = (PlayerPrefs.GetInt("ph.settings.gdpr", d._gdpr ? 1 : 0) == 1);
    }

    /// <summary>
    /// The GDPR flag also returns to false here, but no event reports it and nothing is saved.
    /// </summary>
    public static void Reset()
    {
        _instance = GetDefaults();
        if (qualityChanged != null) { qualityChanged.Invoke(_instance._currentQuality); }
        if (volumeChanged != null) { volumeChanged.Invoke(_instance._volume); }
        if (sensitiveChanged != null) { sensitiveChanged.Invoke(_instance._sensitive); }
        if (frameRateChanged != null) { frameRateChanged.Invoke(_instance._frameRate); }
    }
}
