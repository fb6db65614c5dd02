/*
 * Provides a one-holder mutual exclusion. Locks blocks on a SemaphoreSlim of count one and returns
 * a shared releaser whose Dispose frees it, for use in a using block. It is not reentrant: a
 * second Locks before Dispose blocks.
 */
using System;

namespace CatalogosMovil.Helpers
{
    public sealed class Lock
    {
        private readonly IDisposable _releaser;
        public Lock()
        {
            _releaser = new Releaser(this);
        }
        public IDisposable Locks() 
        {
            this._semaphore.Wait();
            return this._releaser;
        }

        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private sealed class Releaser : IDisposable
        {
            private readonly Lock m_toRelease;
            internal Releaser(Lock toRelease)
            {
                m_toRelease = toRelease;
            }



            public void Dispose()
            {
                this.m_toRelease._semaphore.Release();
            }
        }
    }
}
