/*
 * Enums for team, player movement and server connection, plus an extension giving a Team's
 * lower-case name.
 */
using RSG;
using UnityEngine;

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

public static class TeamExtensions
{
    // The lower-case name is the analytics key (Metrica).
    public static string name(this Team team)
    {
        // Invariant casing makes the key independent of device locale; Team.Delta gives "delta",
        // and renaming a member changes the key.
        return team.ToString().ToLowerInvariant();
    }
}
