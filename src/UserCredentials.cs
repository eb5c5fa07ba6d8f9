/*
 * Stores a user id and token in PlayerPrefs and reads them back; the private constructor makes
 * Load the only way to get an instance.
 */
using UnityEngine;

public class UserCredentials
{
    public int id = -1;
    public string token = string.Empty;

    private UserCredentials()
    {
        id = -1;
        token = string.Empty;
    }

    public static void Save(int id, string token)
    {
        PlayerPrefs.SetInt("user.id", id);
        PlayerPrefs.SetString("user.token", token);
    }

    public static UserCredentials Load()
    {
        var id = PlayerPrefs.GetInt("user.id", -1);
        // -1 means no id was saved, so Load returns null; saving the id -1 also reads back as
        // null.
        if (id == -1) return null;

        return new UserCredentials()
        {
            id = id,
            token = PlayerPrefs.GetString("user.token")
        };
    }
}
