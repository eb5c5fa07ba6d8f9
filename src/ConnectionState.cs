// Connected is first, so ConnectionChecker starts as connected before any check.
public enum ConnectionState
{
    Connected,
    Disconnected
}

public enum ConnectionError
{
    none,
    network,
    photon,
    api
}

public interface IPropertyWatcher
{
    ConnectionError m_error { get; }
    bool Check();
    void Fetch();
}
