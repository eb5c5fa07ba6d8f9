/*
 * Holds the scene's props in five lists and picks a random prop weighted by rarity. A static cache
 * finds the scene's SceneProps once per scene. The cache is cleared on every scene load by a
 * handler registered the first time any instance is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneProps : MonoBehaviour
{

    #region Public Fields

    public List<Prop> m_0props, m_1props, m_2props, m_3props, m_4props;

    #endregion

    #region Static Methods

    public Prop GetRandomProp()
    {
        // The roll falls into bands: below 20 uses m_0props (20%), 20 to 65 uses m_1props (45%),
        // 65 to 85 uses m_2props (20%), 85 to 95 uses m_3props (10%), and 95 or more uses m_4props
        // (5%). A roll of 70, for example, picks m_2props.
        float rand = Random.value * 100f;
        int rarity = -1;
        if (rand >= 95)
        {
            rarity = 5;
        }
        else if (rand >= 85)
        {
            rarity = 4;
        }
        else if (rand >= 65)
        {
            rarity = 3;
        }
        else if (rand >= 20)
        {
            rarity = 2;
        }
        else
        {
            rarity = 1;
        }

        List<Prop> props = null;
        switch (rarity)
        {
            case 1: props = m_0props; break;
            case 2: props = m_1props; break;
            case 3: props = m_2props; break;
            case 4: props = m_3props; break;
            case 5: props = m_4props; break;
        }
        // Integer Random.Range excludes its upper bound, so any returned index is in range. An
        // empty list gives 0, and the index access throws.
        int index = Random.Range(0, props.Count);
        return props[index];
    }


    #endregion

    #region MonoBehaviour Callbacks

    private void OnEnable()
    {
        if (_subscribed == false)
        {
            // The static flag adds the static handler only once across all instances and scenes.
            SceneManager.sceneLoaded += _ClearCachedInstance;
            _subscribed = true;
        }
    }


    private static void _ClearCachedInstance(Scene scene, LoadSceneMode mode)
    {
        _cachedInstance = null;
    }

    public static SceneProps GetInstance()
    {
        if (_cachedInstance == null)
        {
            // FindObjectOfType returns null when no SceneProps exists, so the search repeats on
            // each call until one is found.
            _cachedInstance = FindObjectOfType<SceneProps>();
        }
        return _cachedInstance;
    }

    #endregion

    #region Private Fields

    private static SceneProps _cachedInstance;
    private static bool _subscribed = false;


    #endregion


}
