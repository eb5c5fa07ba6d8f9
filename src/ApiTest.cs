/*
 * Sends the Request chosen in the Inspector with no parameters, stores a string result in status
 * and logs any error.
 */
using System;
using UnityEngine;

public class ApiTest : MonoBehaviour
{
    public Request request;
    public string status = string.Empty;

    public void SendRequest() 
    {
        ApiManager.SendRequest<string>(request)
            .Then(x => 
            {
                status = x;
                Debug.Log("result: " + x);
            })
            .Catch((Exception e) => 
            {
                Debug.Log("error: " + e.Message);
			});
    }
}
