/// <summary>
/// Defines three round styles and three room states: lobby, inGame and finishing.
/// </summary>
public enum RoundStyle
{
    Rounds,
    OneMacht,
    Cycle
}

public enum RoomState{
    lobby,
    inGame,
    finishing
}
