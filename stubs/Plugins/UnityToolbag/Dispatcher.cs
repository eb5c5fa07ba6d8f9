// Stand-in for UnityToolbag's Dispatcher and IFuture<T>: actions queued from any thread run on the main thread on the next frame.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace UnityToolbag
{
    public interface IFuture<T>
    {
    }

    public static class Dispatcher
    {
        private static readonly List<(int frame, Action action)> _pending = new List<(int, Action)>();

        public static void InvokeAsync(Action action)
        {
            lock (_pending)
            {
                // Other threads (a timer's) only queue: engine objects are made on the main thread.
                if (PluginLoop.OnMainThread)
                {
                    PluginLoop.Ensure();
                }
                _pending.Add((Time.frameCount, action));
            }
        }

        internal static void RunPending()
        {
            List<Action> due;
            lock (_pending)
            {
                due = _pending.FindAll(PluginLoop.Due).ConvertAll(p => p.action);
                _pending.RemoveAll(PluginLoop.Due);
            }
            foreach (var action in due)
            {
                PluginLoop.Run(action);
            }
        }
    }

    // Not a plugin API: the hidden kept object whose Update drives the Dispatcher and Photon's message queue.
    internal sealed class PluginLoop : MonoBehaviour
    {
        private static readonly object _sync = new object();
        private static PluginLoop _instance;
        private static Thread _mainThread;

        internal static bool OnMainThread => Thread.CurrentThread == _mainThread;

        // Work is stamped with Time.frameCount when queued and runs in the first Update of another frame.
        internal static bool Due((int frame, Action action) work) => work.frame != Time.frameCount;

        // Called on the main thread only: by the SDK calls the scripts make, and by main-thread queueing.
        internal static void Ensure()
        {
            lock (_sync)
            {
                _mainThread = Thread.CurrentThread;
                if (_instance == null)
                {
                    var go = new GameObject("PluginLoop");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<PluginLoop>();
                }
            }
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is System.Reflection.TargetInvocationException t ? t.InnerException : e);
            }
        }

        private void Update()
        {
            Dispatcher.RunPending();
            PhotonServer.RunPending();
        }
    }
}
