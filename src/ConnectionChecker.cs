/*
 * Polls connectivity every second through an ordered list of watchers, each a condition with an
 * optional request that restores it, and raises changed when the Connected/Disconnected state
 * flips. Each tick stops at the first failing watcher, starts its fetch and records its error.
 * Fetched values are written into globals or _apiAvailable, so a later tick sees that watcher
 * pass. A drop from Connected waits out m_timeout seconds, counted from the last tick on which all
 * watchers passed.
 */
using System;
using System.Collections.Generic;
using PropHunt;
using RSG;
using UnityEngine;
using UnityEngine.Events;

public class StateChangedEvent : UnityEvent<ConnectionState>
{
    
}

public class ConnectionChecker : Singleton<ConnectionChecker>
{
    public StateChangedEvent changed = new StateChangedEvent();
    public ConnectionState m_currentState;
    /// <summary>
    /// Can be other than none while m_currentState still reads Connected during that wait.
    /// </summary>
    public ConnectionError m_error;

    public float m_timeout = 5f;
    /// <summary>
    /// Time.time of the last tick on which all watchers passed; Start also sets it.
    /// </summary>
    private float _lastTime;
    private bool _configNull = true;
    private bool _apiAvailable;
    public bool m_configRequested;

    void Start()
    {
        _UpdateTime();
        _CreateWatchers();

        // _CheckState runs every second from now on, so _watchersList has to exist first.
        InvokeRepeating("_CheckState", 0f, 1f);
    }

    private List<IPropertyWatcher> _watchersList;
    private void _CreateWatchers()
    {
        // List order is check order: only the first failing watcher fetches per tick. The API is
        // pinged only after network and Photon pass, and the configs and profile load one at a
        // time.
        _watchersList = new List<IPropertyWatcher>()
        {
            new PropertyWatcher(() => Application.internetReachability != NetworkReachability.NotReachable) { m_error = ConnectionError.network },
            new PropertyWatcher(() => PhotonNetwork.connected) { m_error = ConnectionError.photon },
            new PropertyWatcher<bool>(() => _apiAvailable, b => _apiAvailable = b, () =>
            {
                var res = new Promise<bool>();
                // A failed ping resolves false instead of rejecting, so the setter runs either
                // way.
                ApiManager.SendRequest<object>(Request.ping).Then(x => res.Resolve(true)).Catch(e => res.Resolve(false));
                return res;
            }) { m_error = ConnectionError.api },
            new PropertyWatcher<GameConfigServer>(() => Globals.gameConfig != null, c => Globals.gameConfig = c, () =>
            {
                var res = new Promise<GameConfigServer>();
                ApiManager.SendRequest<GameConfigServer>(Request.gameConfig).Then(x =>
                {
                    res.Resolve(x);
                }).Catch(e => res.Reject(e));
                return res;
            }) { m_error = ConnectionError.api },
            new PropertyWatcher<PriceConfig>(() => Globals.priceConfig != null, c => Globals.priceConfig = c, () =>
            {
                var res = new Promise<PriceConfig>();
                ApiManager.SendRequest<Product[]>(Request.pricesConfig).Then(x =>
                {
                    res.Resolve(new PriceConfig { products = x });
                }).Catch(e => res.Reject(e));
                return res;
            }) { m_error = ConnectionError.api },
            new PropertyWatcher<AdvertConfig>(() => Globals.advertsConfig != null, c => Globals.advertsConfig = c, () =>
            {
                var res = new Promise<AdvertConfig>();
                ApiManager.SendRequest<EventAdverts[]>(Request.advertConfig).Then(x =>
                {
                    res.Resolve(new AdvertConfig { eventConfigs = x });
                }).Catch(e => res.Reject(e));
                return res;
            }) { m_error = ConnectionError.api },
            new PropertyWatcher<PlayerInfo>(() => PlayerInfo.Instance != null, pi => PlayerInfo.Instance = pi, () =>
            {
                var res = new Promise<PlayerInfo>();
                ApiManager.SendRequest<PlayerInfo>(Request.profile).Then(x =>
                {
                    res.Resolve(x);
                }).Catch(e => res.Reject(e));

                return res;
            }) { m_error = ConnectionError.api },
        };
    }

    void _CheckState()
    {
        m_error = ConnectionError.none;
        var newState = ConnectionState.Connected;
        foreach (var watcher in _watchersList)
        {
            if (watcher.Check())
                continue;

            watcher.Fetch();
            m_error = watcher.m_error;
            newState = ConnectionState.Disconnected;
            break;
        }

        if (newState == ConnectionState.Connected)
        {
            _UpdateTime();
        }

        // With m_timeout 5 and the last all-pass tick at t=10, a failure at t=12 stays Connected
        // and one at t=15 (5 >= 5) turns Disconnected. Going back to Connected is not delayed.
        if (m_currentState == ConnectionState.Connected && newState == ConnectionState.Disconnected && !_isTimeOut)
        {
            newState = m_currentState;
        }

        // Raised only on a real change, not on every tick.
        if (newState != m_currentState)
        {
            m_currentState = newState;
            changed.Invoke(newState);
        }
    }

    void _UpdateTime()
    {
        _lastTime = Time.time;
    }

    private bool _isTimeOut { get { return (Time.time - _lastTime) >= m_timeout; } }
}

public class PropertyWatcher : IPropertyWatcher
{
    private Func<bool> _getFunc;
    public PropertyWatcher(Func<bool> get)
    {
        _getFunc = get;        
    }

    public ConnectionError m_error { get; set; }
    public bool Check()
    {
        return _getFunc();
    }

    public void Fetch()
    {
            
    }
}

public class PropertyWatcher<T> : IPropertyWatcher
{
    private Func<bool> _getFunc;
    private Action<T> _setFunc;
    private Func<Promise<T>> _fetchFunc;
    private bool _isFetching = false;

    public PropertyWatcher(Func<bool> get, Action<T> set = null, Func<Promise<T>> fetch = null)
    {
        _getFunc = get;
        _setFunc = set;
        _fetchFunc = fetch;
    }

    public ConnectionError m_error { get; set; }

    public bool Check()
    {
        return _getFunc();
    }

    public void Fetch()
    {
        // Skips while a request is in flight, since a failing check calls Fetch every second.
        if (_isFetching || _fetchFunc == null)
            return;

        _isFetching = true;
        var promise = _fetchFunc();
        // Finally clears the flag on both resolve and reject, allowing a retry.
        promise.Then(x => _setFunc(x)).Finally(() => _isFetching = false);
    }
}
