/*
 * Holds an attribute carrying lower and upper limits, and a serializable pair of floats that
 * yields a random value between them.
 */
using UnityEngine;

public class MinMaxRangeAttribute : PropertyAttribute
{

    public float minLimit;
    public float maxLimit;

    public MinMaxRangeAttribute(float minLimit, float maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }

}

[System.Serializable]
public class MinMaxRange
{
    public float rangeStart;
    public float rangeEnd;

    public float GetRandomValue()
    {
        return Random.Range(rangeStart, rangeEnd);
    }
}
