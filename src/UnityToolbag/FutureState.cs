/*
 * Four future states, Pending through Error, with implicit values 0 to 3.
 */
namespace UnityToolbag {
    public enum FutureState { Pending, Processing, Success, Error };
}
