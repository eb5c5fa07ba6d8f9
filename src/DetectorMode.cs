/// <summary>
/// Two-value choice between point and area, with point the default (zero).
/// </summary>
public enum DetectorMode
{
    point,
    area
}
