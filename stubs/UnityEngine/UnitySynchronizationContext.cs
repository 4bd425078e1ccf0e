// Stand-in for Unity's UnitySynchronizationContext: await continuations come back to the main thread and run in the player loop.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private static UnitySynchronizationContext instance;
        private readonly Queue<KeyValuePair<SendOrPostCallback, object>> tasks = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly int mainThreadId;

        private UnitySynchronizationContext(int mainThreadId)
        {
            this.mainThreadId = mainThreadId;
        }

        internal static void InitializeSynchronizationContext()
        {
            instance = new UnitySynchronizationContext(Thread.CurrentThread.ManagedThreadId);
            SetSynchronizationContext(instance);
        }

        internal static void ExecuteTasks()
        {
            if (instance == null) return;
            if (Current != instance) SetSynchronizationContext(instance);
            instance.Exec();
        }

        public override void Post(SendOrPostCallback callback, object state)
        {
            lock (tasks) tasks.Enqueue(new KeyValuePair<SendOrPostCallback, object>(callback, state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                callback(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { callback(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            // This stub hands back the same instance, whereas Unity returns a new context sharing
            // the work queue and main-thread id.
            return this;
        }

        private void Exec()
        {
            int count;
            lock (tasks) count = tasks.Count;
            for (int i = 0; i < count; i++)
            {
                KeyValuePair<SendOrPostCallback, object> task;
                lock (tasks) task = tasks.Dequeue();
                try
                {
                    task.Key(task.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
