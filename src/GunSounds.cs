/*
 * Groups three AudioClip fields, one for firing and two for reloading, serializable for Unity.
 */
using System;
using UnityEngine;

[Serializable]
public class GunSounds
{
    public AudioClip FireSound;
    public AudioClip ReloadSound;
    public AudioClip ReloadSound2;
}
