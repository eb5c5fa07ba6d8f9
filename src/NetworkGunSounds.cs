/*
 * Plays gun audio through one AudioSource that must sit on the same object. OnFire plays the fire
 * clip. OnReloadStart plays ReloadSound once, then repeats ReloadSound2 until OnReloadFinish stops
 * it. All clips share one source, so starting any clip cuts off the one already playing.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class NetworkGunSounds : bl_MonoBehaviour
{
    public GunSounds m_localSounds;
    AudioSource _source;
    /// <summary>
    /// Set when a reload coroutine starts and cleared only by OnReloadFinish, so a second
    /// OnReloadStart before that call is ignored even if the coroutine has already ended.
    /// </summary>
    Coroutine _reloadCoroutine = null;

    protected override void Awake()
    {
        _source = GetComponent<AudioSource>();
    }

    public void OnFire()
    {
        if (m_localSounds.FireSound)
        {
            _source.clip = m_localSounds.FireSound;
            _source.Play();
        }
    }

    public void OnReloadStart()
    {
        if (_reloadCoroutine == null)
        {
            _reloadCoroutine = StartCoroutine(_ReloadSound());
        }
    }

    public void OnReloadFinish()
    {
        if (_reloadCoroutine != null)
        {
            StopCoroutine(_reloadCoroutine);
        }
        _reloadCoroutine = null;
    }

    IEnumerator _ReloadSound()
    {
        if (m_localSounds.ReloadSound != null)
        {
            _source.clip = m_localSounds.ReloadSound;
            _source.Play();
            yield return new WaitForSeconds(m_localSounds.ReloadSound.length);
        }
        if (m_localSounds.ReloadSound2 != null)
        {
            // Replays ReloadSound2 after each full clip length until OnReloadFinish stops the
            // coroutine.
            while (true)
            {
                _source.clip = m_localSounds.ReloadSound2;
                _source.Play();
                yield return new WaitForSeconds(m_localSounds.ReloadSound2.length);
            }
        }
    }

}
