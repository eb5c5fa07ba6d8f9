/*
 * Maps a connection error kind to one of three serialized message windows, and hides those windows
 * together with the disconnected message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConnectionErrorMessages : MonoBehaviour
{
    [SerializeField] private Transform _networkError;
    [SerializeField] private Transform _photonError;
    [SerializeField] private Transform _apiError;
    public Transform m_disconnectedMessage;



    public GameObject GetMessageWindow(ConnectionError error)
    {
        // The map is rebuilt on every call. Mapping none to null makes it return no window instead
        // of throwing.
        var dict = new Dictionary<ConnectionError, Transform>()
        {
            {ConnectionError.network, _networkError},
            {ConnectionError.photon, _photonError},
            {ConnectionError.api, _apiError},
            {ConnectionError.none, null},
        };

        // Any enum value outside the four mapped kinds throws instead of returning null.
        if (dict.ContainsKey(error) == false) throw new ArgumentOutOfRangeException("error");
        Transform message = dict[error];
        // Covers both the none case and a window left unassigned in the inspector.
        if (message == null) return null;
        return message.gameObject;
    }

    /// <summary>
    /// All four references must be assigned, because each one is dereferenced without a null check.
    /// </summary>
    public void CloseWindow()
    {
        _networkError.gameObject.SetActive(false);
        _photonError.gameObject.SetActive(false);
        _apiError.gameObject.SetActive(false);
        m_disconnectedMessage.gameObject.SetActive(false);
    }
}
