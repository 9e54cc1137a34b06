// Stands in for the RSG C-Sharp-Promise library: non-generic promises, settled synchronously.
using System;
using System.Collections.Generic;

namespace RSG
{
    public enum PromiseState { Pending, Rejected, Resolved }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<C> Then<C>(Func<IPromise<C>> onResolved);
        /// <summary>The returned promise resolves once the handler has run (rejects if the handler throws).</summary>
        IPromise Catch(Action<Exception> onRejected);
        /// <summary>Ends a chain: a rejection reaching it is reported through Promise.UnhandledException.</summary>
        void Done(Action onResolved);
        void Done();
    }

    public class Promise : IPromise
    {
        /// <summary>Raised for rejections that reach the end of a Done chain. Never thrown.</summary>
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        readonly List<Action> resolveHandlers = new List<Action>();
        readonly List<Action<Exception>> rejectHandlers = new List<Action<Exception>>();
        Exception rejection;

        public PromiseState CurState { get; private set; }

        public static IPromise Resolved()
        {
            var p = new Promise();
            p.Resolve();
            return p;
        }

        public static IPromise Rejected(Exception ex)
        {
            var p = new Promise();
            p.Reject(ex);
            return p;
        }

        internal static void PropagateUnhandledException(object sender, Exception ex)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(ex));
        }

        public void Resolve()
        {
            // A second settle (Resolve here, Reject below) throws InvalidOperationException in
            // this stub, while RSG throws an exception of its own type, so a catch written for
            // RSG's type does not catch this one.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to resolve a promise that is already " + CurState);
            CurState = PromiseState.Resolved;
            var handlers = resolveHandlers.ToArray();
            resolveHandlers.Clear();
            rejectHandlers.Clear();
            foreach (var h in handlers) h();
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to reject a promise that is already " + CurState);
            rejection = ex;
            CurState = PromiseState.Rejected;
            var handlers = rejectHandlers.ToArray();
            resolveHandlers.Clear();
            rejectHandlers.Clear();
            foreach (var h in handlers) h(ex);
        }

        void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved) onResolved();
            else if (CurState == PromiseState.Rejected) onRejected(rejection);
            else
            {
                resolveHandlers.Add(onResolved);
                rejectHandlers.Add(onRejected);
            }
        }

        /// <summary>Settles <paramref name="target"/> the way <paramref name="source"/> settles.</summary>
        internal static void Forward(IPromise source, Promise target)
        {
            source.Then(target.Resolve);
            source.Catch(target.Reject);
        }

        public IPromise Then(Action onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                try { onResolved(); }
                catch (Exception e) { result.Reject(e); return; }
                result.Resolve();
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                try { Forward(onResolved(), result); }
                catch (Exception e) { result.Reject(e); }
            }, result.Reject);
            return result;
        }

        public IPromise<C> Then<C>(Func<IPromise<C>> onResolved)
        {
            var result = new Promise<C>();
            Subscribe(() =>
            {
                try { Promise<C>.Forward(onResolved(), result); }
                catch (Exception e) { result.Reject(e); }
            }, result.Reject);
            return result;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(result.Resolve, ex =>
            {
                try { onRejected(ex); }
                catch (Exception e) { result.Reject(e); return; }
                result.Resolve();
            });
            return result;
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Catch(ex => PropagateUnhandledException(this, ex));
        }

        public void Done()
        {
            Catch(ex => PropagateUnhandledException(this, ex));
        }
    }
}
