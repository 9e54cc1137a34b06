// Stands in for the RSG C-Sharp-Promise library: promises of a value, settled synchronously.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise<T>
    {
        IPromise<T> Then(Action<T> onResolved);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved);
        IPromise<C> Then<C>(Func<T, C> transform);
        /// <summary>The returned promise resolves with default(T) once the handler has run.</summary>
        IPromise<T> Catch(Action<Exception> onRejected);
        void Done(Action<T> onResolved);
        void Done();
    }

    public class Promise<T> : IPromise<T>
    {
        readonly List<Action<T>> resolveHandlers = new List<Action<T>>();
        readonly List<Action<Exception>> rejectHandlers = new List<Action<Exception>>();
        T value;
        Exception rejection;

        public PromiseState CurState { get; private set; }

        public static IPromise<T> Resolved(T value)
        {
            var p = new Promise<T>();
            p.Resolve(value);
            return p;
        }

        public static IPromise<T> Rejected(Exception ex)
        {
            var p = new Promise<T>();
            p.Reject(ex);
            return p;
        }

        public void Resolve(T value)
        {
            // Resolving or rejecting a settled promise throws InvalidOperationException here,
            // while RSG throws its own exception type, so a handler for that type misses it.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to resolve a promise that is already " + CurState);
            this.value = value;
            CurState = PromiseState.Resolved;
            var handlers = resolveHandlers.ToArray();
            resolveHandlers.Clear();
            rejectHandlers.Clear();
            foreach (var h in handlers) h(value);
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

        void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved) onResolved(value);
            else if (CurState == PromiseState.Rejected) onRejected(rejection);
            else
            {
                resolveHandlers.Add(onResolved);
                rejectHandlers.Add(onRejected);
            }
        }

        internal static void Forward(IPromise<T> source, Promise<T> target)
        {
            source.Then((Action<T>)target.Resolve);
            source.Catch(target.Reject);
        }

        public IPromise<T> Then(Action<T> onResolved)
        {
            var result = new Promise<T>();
            Subscribe(v =>
            {
                try { onResolved(v); }
                catch (Exception e) { result.Reject(e); return; }
                result.Resolve(v);
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(v =>
            {
                try { Promise.Forward(onResolved(v), result); }
                catch (Exception e) { result.Reject(e); }
            }, result.Reject);
            return result;
        }

        public IPromise<C> Then<C>(Func<T, IPromise<C>> onResolved)
        {
            var result = new Promise<C>();
            Subscribe(v =>
            {
                try { Promise<C>.Forward(onResolved(v), result); }
                catch (Exception e) { result.Reject(e); }
            }, result.Reject);
            return result;
        }

        public IPromise<C> Then<C>(Func<T, C> transform)
        {
            var result = new Promise<C>();
            Subscribe(v =>
            {
                C next;
                try { next = transform(v); }
                catch (Exception e) { result.Reject(e); return; }
                result.Resolve(next);
            }, result.Reject);
            return result;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var result = new Promise<T>();
            Subscribe(result.Resolve, ex =>
            {
                try { onRejected(ex); }
                catch (Exception e) { result.Reject(e); return; }
                result.Resolve(default(T));
            });
            return result;
        }

        public void Done(Action<T> onResolved)
        {
            Then(onResolved).Catch(ex => Promise.PropagateUnhandledException(this, ex));
        }

        public void Done()
        {
            Catch(ex => Promise.PropagateUnhandledException(this, ex));
        }
    }
}
