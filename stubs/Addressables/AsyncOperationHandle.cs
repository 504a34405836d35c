// Stand-in for Unity's Addressables package (ResourceManagement part): the handles of asynchronous
// operations and resource locations. Plain stand-in; completion always happens on the frame loop.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>An operation's handle; yielding it in a coroutine waits until it is done.</summary>
    public class AsyncOperationHandle : IEnumerator
    {
        readonly TaskCompletionSource<object> _done = new TaskCompletionSource<object>();
        object _result;

        public AsyncOperationStatus Status { get; private set; }
        public bool IsDone => Status != AsyncOperationStatus.None;
        public float PercentComplete { get; internal set; }
        public Exception OperationException { get; private set; }
        public object Result => _result;
        public Task Task => _done.Task;
        public event Action<AsyncOperationHandle> Completed;

        /// <summary>Ends the operation (call on the loop): Status and Result first, then the tasks, then Completed.</summary>
        internal void Finish(object result, Exception error = null)
        {
            _result = result;
            OperationException = error;
            Status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            PercentComplete = 1f;
            SetTasks(result, error);
            RaiseCompleted();
        }

        internal virtual void SetTasks(object result, Exception error)
        {
            if (error == null) _done.SetResult(result); else _done.SetException(error);
        }

        internal virtual void RaiseCompleted() => Completed?.Invoke(this);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public class AsyncOperationHandle<TObject> : AsyncOperationHandle
    {
        readonly TaskCompletionSource<TObject> _typed = new TaskCompletionSource<TObject>();

        public new TObject Result => base.Result is TObject r ? r : default;
        public new Task<TObject> Task => _typed.Task;
        public new event Action<AsyncOperationHandle<TObject>> Completed;

        internal override void SetTasks(object result, Exception error)
        {
            base.SetTasks(result, error);
            if (error == null) _typed.SetResult((TObject)result); else _typed.SetException(error);
        }

        internal override void RaiseCompleted()
        {
            base.RaiseCompleted();
            Completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string PrimaryKey { get; }
        string InternalId { get; }
        Type ResourceType { get; }
    }
}
