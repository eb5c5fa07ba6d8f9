/*
 * Delegate type whose handler receives the IFuture<T> itself.
 */
namespace UnityToolbag {
    public delegate void FutureCallback<T>(IFuture<T> future);
}
