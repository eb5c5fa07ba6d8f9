// Stand-in for the FPS kit's bl_UtilityHelper and bl_GameTexts: time format, cursor, level loading and menu texts.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class bl_UtilityHelper
{
    public static string GetTimeFormat(int minutes, int seconds)
    {
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public static void LockCursor(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    public static void LoadLevel(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public static void LoadLevel(int scene)
    {
        SceneManager.LoadScene(scene);
    }
}

public static class bl_GameTexts
{
    public const string Players = "Players";
    public const string NoRoomsCreated = "No rooms created yet";
}
