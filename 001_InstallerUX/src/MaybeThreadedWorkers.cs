/*
 * Runs tasks on their own threads and falls back to running them inline on the caller's thread
 * when a thread cannot start. MaybeThreadedWorker wraps one delegate, with or without a parameter.
 * It records success or the caught exception, and raises Ended only after a run on a separate
 * thread. MaybeThreadedWorkerPool tags each worker with a name and logs exceptions. It hears about
 * threaded workers through Ended and checks inline runs directly. It keeps only threaded workers,
 * and WaitAll joins them.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace InstallerUX
{
    public class MaybeThreadedWorkerPool
    {
        /// <summary>
        /// With no log function, messages are dropped silently.
        /// </summary>
        private Action<string> logFunction = null;
        private List<MaybeThreadedWorker> workers = new List<MaybeThreadedWorker>();

        public MaybeThreadedWorkerPool() { }

        public MaybeThreadedWorkerPool(Action<string> logFunction)
        {
            this.logFunction = logFunction;
        }

        /// <summary>
        /// Returns true when the worker runs on its own thread and is tracked for WaitAll. Returns
        /// false when it already ran inline; its exception, if any, has been logged by the time
        /// this returns.
        /// </summary>
        public bool ExecuteOrAdd(string name, MaybeThreadedWorker worker, object workParameter = null)
        {
            worker.Tag = name;

            // Attached before the start, so a task that ends at once still reports its exception.
            worker.Ended += HandleException;
            if (worker.StartOrWait(workParameter))
            {
                workers.Add(worker);
                return true;
            }
            else
            {
                // Inline runs never raise Ended, so the result is reported directly. Detaching
                // first means the worker keeps no reference to this pool.
                worker.Ended -= HandleException;
                HandleException(worker);
                return false;
            }
        }

        public bool ScheduleOrExecute(string name, MaybeThreadedWorker.WorkDelegate work)
        {
            MaybeThreadedWorker worker = new MaybeThreadedWorker(work);
            return ExecuteOrAdd(name, worker, null);
        }

        /// <summary>
        /// Returns false only when no worker was ever threaded. Otherwise it joins every unfinished
        /// worker and returns true, whatever the tasks' outcome. The list is not cleared.
        /// </summary>
        public bool WaitAll()
        {
            if (workers.Count > 0)
            {
                foreach (MaybeThreadedWorker worker in workers)
                {
                    if (!worker.IsEnded)
                    {
                        Log("Waiting for " + GetWorkerName(worker) + " task to be ended.");
                        worker.Wait();
                    }
                }
                return true;
            }
            return false;
        }

        private string GetWorkerName(MaybeThreadedWorker worker)
        {
            // Only a tag whose exact type is string is used as the name.
            if (worker.Tag != null && worker.Tag.GetType() == typeof(string))
                return (string)worker.Tag;

            return "unamed";
        }

        private void HandleException(MaybeThreadedWorker worker)
        {
            if (worker.Exception != null)
                Log("The " + GetWorkerName(worker) + " task raised an exception: " + worker.Exception.Message);
        }

        private void Log(string message)
        {
            if (logFunction != null)
            {
                logFunction(message);
            }
        }
    }

    public class MaybeThreadedWorker
    {
        private Thread mThread;
        /// <summary>
        /// Selects which of the two delegates DoWork invokes.
        /// </summary>
        private bool mHasParameter;
        private object mParameter;
        private WorkWithParameterDelegate mWorkWithParam;
        private WorkDelegate mWork;

        public delegate void EndedEventHandler(MaybeThreadedWorker sender);
        public event EndedEventHandler Ended;

        public delegate void WorkWithParameterDelegate(object parameter);

        public delegate void WorkDelegate();

        public MaybeThreadedWorker(WorkWithParameterDelegate work)
        {
            IsEnded = false;
            IsRunning = false;
            IsInSeparateThread = false;
            Succeeded = false;
            Exception = null;

            mWorkWithParam = work;
            mHasParameter = true;
        }

        public MaybeThreadedWorker(WorkDelegate work)
        {
            IsEnded = false;
            IsRunning = false;
            IsInSeparateThread = false;
            Succeeded = false;
            Exception = null;

            mWork = work;
            mHasParameter = false;
        }

        /// <summary>
        /// Returns true when the work is already running or a thread was started. Returns false
        /// after running the work inline, in which case the call returns only once the work has
        /// finished. When the worker is already running, the new parameter is ignored.
        /// </summary>
        public bool StartOrWait(object parameter = null)
        {
            if (IsRunning)
            {
                return true;
            }

            // IsEnded and Exception are reset so that a finished worker can be started again.
            IsEnded = false;
            Exception = null;
            // Set before the start, because the thread may reach the end of DoWork before Start
            // returns.
            IsInSeparateThread = true;
            mParameter = parameter;
            mThread = new Thread(DoWork);

            try
            {
                mThread.Start();
            }
            catch
            {
                // In the inline fallback, IsInSeparateThread is false. As a result, Ended is
                // not raised and Wait returns immediately.
                IsInSeparateThread = false;
                mThread = null;
                // DoWork captures exceptions into Exception, so the inline run never throws here.
                DoWork();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Blocks until the thread ends. Returns at once for inline runs or a worker that was never
        /// started, and swallows any error from Join.
        /// </summary>
        public void Wait()
        {
            if (!IsInSeparateThread || mThread == null)
                return;

            try
            {
                mThread.Join();
            }
            catch
            { }
        }

        public object Tag { get; set; }
        public bool IsRunning { get; private set; }
        public bool Succeeded { get; private set; }
        public Exception Exception { get; private set; }
        public bool IsEnded { get; private set; }
        public bool IsInSeparateThread { get; private set; }

        /// <summary>
        /// The flags are updated before Ended is raised, so handlers see the final Succeeded and
        /// Exception values.
        /// </summary>
        private void DoWork()
        {
            IsRunning = true;

            try
            {
                if (mHasParameter)
                    mWorkWithParam(mParameter);
                else
                    mWork();

                Succeeded = true;
            }
            catch (Exception e)
            {
                Succeeded = false;
                Exception = e;
            }

            IsRunning = false;
            IsEnded = true;

            if (IsInSeparateThread && Ended != null)
                 Ended(this);
        }
    }
}
