/*
 * Plays the visual effects of each gun shot, using the references held in a GunVfxRefs component.
 * Awake hides the three muzzle sprites and the flash light, so they appear only during a shot.
 * Each OnFire call starts two coroutines that run side by side. One spawns a pooled casing at
 * every casing spawn point after casingDelay seconds. The other shows the muzzle sprites and
 * light, plays the chosen particle systems, and hides the sprites and light again 0.02 seconds
 * later, with the bool fields choosing which effects run.
 */
using UnityEngine;
using System.Collections;

public class GunVfx : MonoBehaviour {
	public GunVfxRefs refs;
	public bool useMuzzleflash;
	public bool useLightFlash;
	public bool playSmoke;
	public bool playSparks;
	public bool playTracers;
	public float casingDelay = 0f;
	/// <summary>
	/// Looked up among the parents in Awake; CasingDelayed reads its collider, so a parent
	/// controller is expected before the first shot.
	/// </summary>
	bl_FirstPersonController _controller;
	void Awake() {
		refs.m_components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = false;
		refs.m_components.topMuzzle.GetComponent<SpriteRenderer>().enabled = false;
		refs.m_components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = false;
		refs.m_components.lightFlash.GetComponent<Light>().enabled = false;
		_controller = GetComponentInParent<bl_FirstPersonController>();
	}

	public void OnFire()
	{
		// Rapid calls start overlapping coroutines, and an earlier MuzzleFlash can switch off
		// sprites and light that a later call has just turned on.
		StartCoroutine(CasingDelayed());
		StartCoroutine (MuzzleFlash ());
	}

	IEnumerator CasingDelayed()
	{
		yield return new WaitForSeconds(casingDelay);
		for (int i = 0; i < refs.m_spawnPoints.casingSpawnPoints.Length; i++)
		{
			GameObject casing = ObjectPooler.SharedInstance.QueueObject(refs.m_prefabs.casingPrefab.gameObject,
				refs.m_spawnPoints.casingSpawnPoints[i].transform.position, refs.m_spawnPoints.casingSpawnPoints[i].transform.rotation);
			// Moves the casing to the scene root so it does not move with the gun after it spawns.
			casing.transform.SetParent(null);
			// Keeps the casing from colliding with the player's own collider.
			Physics.IgnoreCollision(casing.GetComponent<Collider>(), _controller.GetComponent<Collider>());
		}
	}
		
	IEnumerator MuzzleFlash () {
		if (useMuzzleflash == true) {
			// Random.Range with int arguments leaves out the upper bound, so with 4 sprites the
			// index is 0 to 3.
			refs.m_components.sideMuzzle.GetComponent<SpriteRenderer>().sprite = refs.m_components.muzzleflashSideSprites[Random.Range(0, refs.m_components.muzzleflashSideSprites.Length)];
			refs.m_components.topMuzzle.GetComponent<SpriteRenderer>().sprite = refs.m_components.muzzleflashSideSprites[Random.Range(0, refs.m_components.muzzleflashSideSprites.Length)];
			refs.m_components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = true;
			refs.m_components.topMuzzle.GetComponent<SpriteRenderer>().enabled = true;
			refs.m_components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = true;
		}
		if (useLightFlash == true) {
			refs.m_components.lightFlash.GetComponent<Light>().enabled = true;
		}
		if (playSmoke == true) {
			refs.m_components.smokeParticles.Play();
		}
		if (playSparks == true) {
			refs.m_components.sparkParticles.Play();
		}
		if (playTracers == true) {
			refs.m_components.bulletTracerParticles.Play();
		}
		
		// Effects stay visible for 0.02 seconds, which is about one to two frames at 60 frames per
		// second.
		yield return new WaitForSeconds(0.02f);
		
		// Only the sprites and the light are turned off here; the particle systems are left to run
		// their own course.
		if (useMuzzleflash == true) {
			refs.m_components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = false;
			refs.m_components.topMuzzle.GetComponent<SpriteRenderer>().enabled = false;
			refs.m_components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = false;
		}
		if (useLightFlash == true) {
			refs.m_components.lightFlash.GetComponent<Light>().enabled = false;
		}
	}
}
