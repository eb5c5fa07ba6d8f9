// Stand-in for the RSG promise library: Promise<T>, IPromise<T> and IPromise with the calls the game makes.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>
    /// Unlike RSG's IPromise, which also has Then and Done overloads, this one offers only Catch
    /// and Finally, so a non-generic promise can be chained no further than these.
    /// </summary>
    public interface IPromise
    {
        IPromise Catch(Action<Exception> onRejected);

        IPromise Finally(Action onComplete);
    }

    /// <summary>
    /// Only two Then overloads, without the Catch, Done or Finally that RSG's IPromise&lt;T&gt;
    /// has, so a rejection is caught on the IPromise a Then returns.
    /// </summary>
    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);

        IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved);
    }

    // The settlement shared by both promise kinds: a null error means resolved. Unhandled rejections are not logged.
    internal sealed class Promise : IPromise
    {
        private List<Action<Exception>> _waiting = new List<Action<Exception>>();
        private Exception _error;

        internal void Settle(Exception error)
        {
            if (_waiting == null)
            {
                throw new InvalidOperationException("The promise is already settled.");
            }
            _error = error;
            var waiting = _waiting;
            _waiting = null;
            waiting.ForEach(w => w(error));
        }

        internal void OnSettled(Action<Exception> action)
        {
            if (_waiting == null)
            {
                action(_error);
            }
            else
            {
                _waiting.Add(action);
            }
        }

        // The returned promise settles with the body's outcome, or is rejected when the body throws.
        internal Promise Chain(Func<Exception, Exception> body)
        {
            var next = new Promise();
            OnSettled(error =>
            {
                Exception outcome;
                try
                {
                    outcome = body(error);
                }
                catch (Exception e)
                {
                    outcome = e;
                }
                next.Settle(outcome);
            });
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected) => Chain(error =>
        {
            if (error != null)
            {
                onRejected(error);
            }
            return null;
        });

        public IPromise Finally(Action onComplete) => Chain(error =>
        {
            onComplete();
            return error;
        });
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        private readonly Promise _state = new Promise();
        private PromisedT _value;

        public void Resolve(PromisedT value)
        {
            _value = value;
            _state.Settle(null);
        }

        public void Reject(Exception ex) => _state.Settle(ex);

        public IPromise Then(Action<PromisedT> onResolved) => _state.Chain(error =>
        {
            if (error == null)
            {
                onResolved(_value);
            }
            return error;
        });

        public IPromise<ConvertedT> Then<ConvertedT>(Func<PromisedT, IPromise<ConvertedT>> onResolved)
        {
            var next = new Promise<ConvertedT>();
            _state.OnSettled(error =>
            {
                if (error != null)
                {
                    next.Reject(error);
                    return;
                }
                try
                {
                    onResolved(_value).Then(next.Resolve).Catch(next.Reject);
                }
                catch (Exception e)
                {
                    next.Reject(e);
                }
            });
            return next;
        }
    }
}
