// Stand-in for the FPS kit's bl_RoundTime: counts the room's round time down from its start and ends the round.
using System;
using System.Collections;
using UnityEngine;

public class bl_RoundTime : MonoBehaviour
{
    public float CurrentTime;
    public RoundStyle m_RoundStyle { get; set; }

    private float _start;
    private bool _finished;

    private void Awake()
    {
        if (PhotonNetwork.room == null) return;
        CurrentTime = PhotonNetwork.room.GetRoundDuration();
        _WriteStart();
    }

    // Enabled by bl_RoomSettings when the round starts.
    private void OnEnable()
    {
        if (PhotonNetwork.room != null) _WriteStart();
    }

    private void Update()
    {
        if (_finished || PhotonNetwork.room == null) return;

        // The master's own start counts until the room's copy catches up; the others (and a new master) use the room's.
        float start = Math.Max(_start, PhotonNetwork.room.GetStartRef());
        CurrentTime = Math.Max(PhotonNetwork.room.GetRoundDuration() - (float)(PhotonNetwork.time - start), 0f);
        if (CurrentTime <= 0f) FinishRound();
    }

    public void FinishRound()
    {
        if (_finished) return;
        _finished = true;
        CurrentTime = 0f;
        bl_EventHandler.RoundEnd();
        StartCoroutine(_FinishGame(PhotonNetwork.room.GetMatchResultDuration()));
    }

    public void RestartRound()
    {
        if (_finished) return;
        _finished = true;
        if (PhotonNetwork.isMasterClient) GetComponent<bl_RoomSettings>().RestartGame();
    }

    private void _WriteStart()
    {
        if (!PhotonNetwork.isMasterClient) return;
        _start = (float)PhotonNetwork.time;
        PhotonNetwork.room.SetStartRef(_start);
    }

    private IEnumerator _FinishGame(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Asked at the end, so a master that took over meanwhile still moves the room on.
        if (PhotonNetwork.isMasterClient) GetComponent<bl_RoomSettings>().FinishGame();
    }
}
