using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the copies made of each prefab; an inactive copy is taken again before a new one is made.
/// </summary>
public class ObjectPooler : MonoBehaviour
{
    public static ObjectPooler SharedInstance;

    private Dictionary<GameObject, List<Poolable>> _pools = new Dictionary<GameObject, List<Poolable>>();

    void Awake()
    {
        SharedInstance = this;
    }

    public GameObject QueueObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        List<Poolable> pool;
        if (!_pools.TryGetValue(prefab, out pool))
        {
            pool = new List<Poolable>();
            _pools[prefab] = pool;
        }

        // Copies destroyed elsewhere leave the pool.
        pool.RemoveAll(x => x == null);
        Poolable item = pool.Find(x => !x.gameObject.activeSelf);
        if (item == null)
        {
            item = Instantiate(prefab).GetOrAddComponent<Poolable>();
            pool.Add(item);
        }

        item.transform.SetPositionAndRotation(position, rotation);
        item.gameObject.SetActive(true);
        return item.gameObject;
    }
}
