using RSG;
using UnityEngine;

/// <summary>
/// None is 0 and the default; All is 3, after both teams.
/// </summary>
public enum Team{
    None,
    Delta,
    Recon,
    All
}

public enum PlayerState{
    Idle,
    Walking,
    Running,
    Crouching,
    Jumping,
    Climbing
}

public enum ServerConnection{
    MasterServer, GameServer, NameServer
}

public enum UserStatus{
    regular, banned, admin, moder
}
