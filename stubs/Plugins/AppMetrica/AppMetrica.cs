// Stand-in for the AppMetrica analytics SDK: each reported event is logged with its parameters and kept for the host.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppMetrica
{
    public static AppMetrica Instance { get; } = new AppMetrica();

    public readonly List<KeyValuePair<string, Dictionary<string, object>>> Reported = new List<KeyValuePair<string, Dictionary<string, object>>>();

    public void ReportEvent(string message) => ReportEvent(message, null);

    /// <summary>
    /// This stub only keeps and logs the event; the AppMetrica SDK sends it to its service.
    /// </summary>
    public void ReportEvent(string message, Dictionary<string, object> parameters)
    {
        Reported.Add(new KeyValuePair<string, Dictionary<string, object>>(message, parameters));
        Debug.Log("AppMetrica event: " + message + (parameters == null ? string.Empty : " " + Format(parameters)));
    }

    private static string Format(object value) => value is IDictionary map
        ? "{" + string.Join(", ", map.Keys.Cast<object>().Select(k => k + ": " + Format(map[k]))) + "}"
        : value?.ToString() ?? "null";
}
