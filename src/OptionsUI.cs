/*
 * Binds the options window's volume, sensitivity, quality and frame-rate controls to the static
 * Settings. ReloadSettings loads the saved values, applies the volume to AudioListener and fills
 * the controls; Start calls it only if OptionsWindow has not already done so. Control callbacks
 * write straight into Settings, and disabling the window saves them.
 */
using PropHunt;
using Rewards;
using SocialNetworks;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UI = UnityEngine.UI;

public class OptionsUI : MonoBehaviour 
{
    [SerializeField] UI.Slider VolumeSlider;
    [SerializeField] UI.Slider SensitivitySlider;
    [SerializeField] UI.Dropdown QualityDropdown;
    [SerializeField] UI.Toggle FrameRateToggle;

    bool _initialized;
	void Start () 
	{
        if (!_initialized)
        {
            ReloadSettings();
        }
	}

    void OnDisable()
    {
        SaveSettings();
    }

    void _SetUpUI()
    {
        SensitivitySlider.value = Settings.m_sensitive;
        VolumeSlider.value = Settings.m_volume;
        // The dropdown is rebuilt from QualitySettings.names so that option i is quality level i;
        // the stored level is then applied directly through ChangeQuality.
        List<UI.Dropdown.OptionData> o = new List<UI.Dropdown.OptionData>();
        for (int i = 0; i < QualitySettings.names.Length; i++)
        {
            Dropdown.OptionData p = new Dropdown.OptionData();
            p.text = QualitySettings.names[i];
            o.Add(p);
        }
        QualityDropdown.ClearOptions();
        QualityDropdown.AddOptions(o);
        QualityDropdown.value = Settings.m_currentQuality;
        FrameRateToggle.isOn = Settings.FrameRate;

        ChangeQuality(Settings.m_currentQuality);
    }

    public void ChangeQuality(int id)
    {
        QualitySettings.SetQualityLevel(id);
        Settings.m_currentQuality = id;
    }

    public void ChangeVolume(float v)
    {
        Settings.m_volume = v;
    }

    public void ChangeSensitivity(float s)
    {
        Settings.m_sensitive = s;
    }

    public void ChangeFrameRate(bool b)
    {
        Settings.FrameRate = b;
    }

    public void SaveSettings()
    {
        Settings.Save();
    }

    public void ResetSettings()
    {
        // Controls are refilled from the reset values; nothing is saved until SaveSettings or
        // OnDisable runs.
        Settings.Reset();
        _SetUpUI();
    }


    public void ReloadSettings()
    {
        _LoadSettings();
        _SetUpUI();
        _initialized = true;
    }

    void _LoadSettings()
    {
        Settings.Load();
        AudioListener.volume = Settings.m_volume;
    }
}
