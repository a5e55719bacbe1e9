using System;
using System.Threading;
using System.Threading.Tasks;

namespace UI.Core.Helpers
{
    /// <summary>
    /// A semaphore for async code. A flow that already holds it enters again at once and gives
    /// it back when its outermost holder releases it, so a locked method may call another.
    /// Tasks that the holder starts belong to its flow.
    /// </summary>
    public sealed class AsyncSemaphore
    {
        private readonly SemaphoreSlim _semaphore;
        private readonly AsyncLocal<int> _depth = new AsyncLocal<int>();

        public AsyncSemaphore(int count)
        {
            _semaphore = new SemaphoreSlim(count, count);
        }

        /// <summary>Not async, so that the caller's flow keeps the depth it sets.</summary>
        public Task WaitAsync()
        {
            _depth.Value++;
            return _depth.Value > 1 ? Task.CompletedTask : _semaphore.WaitAsync();
        }

        public void Release()
        {
            _depth.Value--;
            if (_depth.Value == 0)
                _semaphore.Release();
        }

        /// <summary>Waits, and gives what releases the semaphore when disposed.</summary>
        public Task<IDisposable> EnterAsync() =>
            WaitAsync().ContinueWith<IDisposable>(_ => new Releaser(this), TaskContinuationOptions.ExecuteSynchronously);

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncSemaphore _owner;

            public Releaser(AsyncSemaphore owner)
            {
                _owner = owner;
            }

            public void Dispose() => _owner.Release();
        }
    }

    /// <summary>A device answer that is not of the kind asked for.</summary>
    public class InvalidResponseException : Exception
    {
        public InvalidResponseException() : base("Invalid response")
        {
        }
    }
}
