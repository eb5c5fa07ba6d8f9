/*
 * A countdown synchronized over Photon. The master client records network time at launch and
 * shares that reference through serialization, and each client computes the remaining time from it
 * in fixed updates. When time runs out, ended fires once per launch and m_currentTime is set to 0.
 */
using UnityEngine;

public class Timer: bl_MonoBehaviour, IPunObservable {

    public event System.Action ended;

    float _duration;
    bool _running;
    bool _ended = false;
    /// <summary>
    /// Network time at the moment the timer was started
    /// </summary>
    float _timeReference;

    [HideInInspector]
    public float m_currentTime = float.MaxValue;

    public bool isEnded { get { return _ended; } }
    public bool isRuning { get { return _running; } }

    #region Public

    protected override void Awake()
    {
        base.Awake();
        Stop();
    }

    public override void OnFixedUpdate()
    {
        if (!_running) return;

        // Example: a duration of 60 launched at network time 100 leaves 15 at time 145.
        float remainingTime = _duration - ((float)PhotonNetwork.time - _timeReference);
        if (remainingTime > 0)
        { 
            m_currentTime = remainingTime;
        }
        else if (remainingTime <= 0.001 && !_ended)
        {
            // end current round, once: the timer still counts as running until stopped
            FinishRound();
        }
    }

    public void Launch(float duration)
    {
        _ended = false;
        _duration = duration;
        // Only the master sets the reference. Other clients keep the last value received in
        // OnPhotonSerializeView, so their count depends on that sync.
        if (PhotonNetwork.isMasterClient)
        {
            _timeReference = (float)PhotonNetwork.time;
        }
        _running = true;
    }

    public void Pause()
    {
        _running = false;
    }

    public void Resume()
    {
        _running = true;
    }

    public void Stop()
    {
        _running = false;
    }

    #endregion

    #region Private

    void FinishRound()
    {
        m_currentTime = 0.0f;
        _ended = true;
        if (ended != null) { ended.Invoke(); }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(this._timeReference);
        }
        else
        {
            // The cast matches the float written by SendNext on the writing side.
            this._timeReference =(float) stream.ReceiveNext();
        }
    }

    #endregion
}
