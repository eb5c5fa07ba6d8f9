// MenuUI lists these names as the modes a room can be created with.
public enum GameMode
{
    PH
}
