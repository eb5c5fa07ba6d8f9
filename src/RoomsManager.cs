/*
 * Keeps a persistent singleton that orders the playable levels with the most recently played one
 * last. Awake fills the list from the main menu's scenes. HasPlayedLevel moves a played name to
 * the end, and once any level has been played, GetOrderedLevels leaves that last entry out, so the
 * same level isn't offered twice in a row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class RoomsManager : MonoBehaviour
{

    #region Settings

    [Header("Settings")]
    private static PersistentInstance<RoomsManager> _instanceHandler = new PersistentInstance<RoomsManager>();

    #endregion

    #region Dependencies

    [Header("Dependencies")]


    #endregion

    #region Private Variables

    private List<string> _levels;

    #endregion

    #region Public Properties

    /// <summary>
    /// Open singleton handler
    /// </summary>
    public static RoomsManager Instance { get { return _instanceHandler.value; } }
    public bool isFirstRound { get; set; }

    #endregion

    #region MonoBehaviour Callbacks

    private void Awake()
    {
        _instanceHandler.SetInstance(this);
        _Init();
    }

    #endregion

    #region Public Methods

    public void HasPlayedLevel(string played)
    {
        // An unknown name leaves the order unchanged but still ends the first-game state.
        var index = _levels.IndexOf(played);
        if(index >= 0)
        {
            _levels.RemoveAt(index);
            _levels.Add(played);
        }
        _isFirstGame = false;
    }

    public string[] GetOrderedLevels()
    {
        // For example, [A,B,C] becomes [B,C,A] after A is played, and the offered levels are
        // [B,C].
        var qualifiedRange = _isFirstGame ? _levels : _levels.Take(_levels.Count - 1);

        return qualifiedRange.ToArray();
    }

    public void Reset(List<MainMenu.AllScenes> levels)
    {
        _levels = new List<string>(levels.Select(x => x.m_SceneName));
        _isFirstGame = true;
    }

    #endregion

    #region Private Methods

    private void _Init()
    {
        MainMenu mainMenu = FindObjectOfType<MainMenu>();
        var levels = mainMenu.m_scenes;
        Reset(levels);
    }

    #endregion
    private bool _isFirstGame = true;
}
