/*
 * Holds the references that a gun's effects need, set in the Inspector and grouped into three
 * serializable nested classes. GunVfx reads the muzzle sprites, light, particle systems, casing
 * prefab and casing spawn points from here.
 */
using UnityEngine;

public class GunVfxRefs : MonoBehaviour {
	public Components m_components;
	public Prefabs m_prefabs;
	public Spawnpoints m_spawnPoints;

	/// <summary>
	/// Unity shows and saves the fields of a nested class on the component only if the class is
	/// marked Serializable.
	/// </summary>
	[System.Serializable]
	public class Components
	{

		[Header("Muzzleflash Holders")]
		public GameObject sideMuzzle;
		public GameObject topMuzzle;
		public GameObject frontMuzzle;
		public Sprite[] muzzleflashSideSprites;
		[Header("Light Front")]
		public Light lightFlash;
		[Header("Particle System")]
		public ParticleSystem smokeParticles;
		public ParticleSystem sparkParticles;
		public ParticleSystem bulletTracerParticles;

		[Header("Melee Components")]
		public GameObject weaponTrail;

	}

	[System.Serializable]
	public class Prefabs
	{
		[Header("Prefabs")] 
		public Transform casingPrefab;
        [Header("Metal")]
		[Header("Bullet Impacts & Tags")]
		public Transform metalImpactStaticPrefab;
		public Transform metalImpactPrefab;

		[Header("Wood")]
		public Transform woodImpactStaticPrefab;
		public Transform woodImpactPrefab;

		[Header("Concrete")]
		public Transform concreteImpactStaticPrefab;
		public Transform concreteImpactPrefab;

		[Header("Dirt")]
		public Transform dirtImpactStaticPrefab;
		public Transform dirtImpactPrefab;
	}

	[System.Serializable]
	public class Spawnpoints
	{
		[Header("Spawnpoints")]
		public Transform[] casingSpawnPoints;
		public Transform bulletSpawnPoint;
	}
}
