// Replacement of the maker's library (Maximinus.Threading): a background worker thread that
// runs the tasks given to it, in order.
using System.Collections.Generic;
using System.Threading;

namespace Maximinus.Threading
{
    public delegate void ThreadTask();

    public class ManagedThread
    {
        readonly Queue<ThreadTask> tasks = new Queue<ThreadTask>();
        bool killed;

        public ManagedThread()
        {
            new Thread(Run) { IsBackground = true, Name = "ManagedThread" }.Start();
        }

        public void AddTask(ThreadTask task)
        {
            lock (tasks)
            {
                tasks.Enqueue(task);
                Monitor.Pulse(tasks);
            }
        }

        // Drops the waiting tasks and ends the thread once its current task returns. It never
        // waits, so a task may kill its own thread.
        public void Kill()
        {
            lock (tasks)
            {
                killed = true;
                tasks.Clear();
                Monitor.Pulse(tasks);
            }
        }

        void Run()
        {
            while (true)
            {
                ThreadTask task;
                lock (tasks)
                {
                    while (!killed && tasks.Count == 0)
                        Monitor.Wait(tasks);
                    if (killed) return;
                    task = tasks.Dequeue();
                }
                task();
            }
        }
    }
}
