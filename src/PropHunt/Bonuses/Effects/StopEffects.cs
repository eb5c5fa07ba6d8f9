namespace PropHunt.Bonuses.Effects
{
    // Markers: a component implementing one of these on the player blocks that action while it lives.
    public interface IStopShapingEffect { }
    public interface IStopMovementEffect { }
    public interface IStopRotationEffect { }
}
