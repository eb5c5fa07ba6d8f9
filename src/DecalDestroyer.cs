/*
 * Each time the object is enabled, waits lifeTime seconds, then returns it to its pool if it has a
 * Poolable component, or destroys it otherwise.
 */
using System.Collections;
using UnityEngine;

public class DecalDestroyer : MonoBehaviour
{
	public float lifeTime = 5f;

	private void OnEnable()
	{
		StartCoroutine(_Destroy());
	}

	IEnumerator _Destroy()
	{
		yield return new WaitForSeconds(lifeTime);
		Poolable pl = null;
		if((pl = GetComponent<Poolable>()) != null)
		{
			pl.ReturnToPool();
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
