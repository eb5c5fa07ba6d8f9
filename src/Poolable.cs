using UnityEngine;

/// <summary>
/// A copy made by ObjectPooler; an inactive one is free for the pool to hand out again.
/// </summary>
public class Poolable : MonoBehaviour
{
    public void ReturnToPool()
    {
        gameObject.SetActive(false);
    }
}
