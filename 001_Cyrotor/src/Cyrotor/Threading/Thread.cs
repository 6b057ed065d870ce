using System.Collections.Generic;
using System;
using Cyrotor.Test;

namespace Cyrotor.Threading
{
    /// <summary>
    /// Represents a wrapper around threads.
    /// This class is only available in editor mode.
    /// </summary>
    public class Thread : IDisposable
    {
        /// <summary>
        /// The underlying thread.
        /// </summary>
        private System.Threading.Thread thread;

        /// <summary>
        /// Whether this thread has been aborted.
        /// </summary>
        private bool aborted;

        /// <summary>
        /// Whether this thread has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The unparameterized delegate starting the thread.
        /// </summary>
        private System.Threading.ThreadStart threadStart;

        /// <summary>
        /// The parameterized delegate starting the thread.
        /// </summary>
        private System.Threading.ParameterizedThreadStart parameterizedThreadStart;

        /// <summary>
        /// Records the identifier of the thread initializing this class as the main thread.
        /// </summary>
        static Thread()
        {
            // Runs on the first use of this class, so the main thread id is whichever thread
            // touches the class first.
            MainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Initializes a new instance of the Cyrotor.Threading.Thread class.
        /// </summary>
        /// <param name="name">Name of the thread.</param>
        /// <param name="start">The delegate that the thread will execute.</param>
        public Thread(StaticString name, System.Threading.ParameterizedThreadStart start) 
        {
            if (StaticString.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The thread name must be not empty.", "name");
            }
            if (start == null)
            {
                // A null start delegate throws NullReferenceException, not ArgumentNullException.
                throw new NullReferenceException("start");
            }

            this.ExceptionsHandled = new List<Exception>();
            this.parameterizedThreadStart = start;
            // The delegate runs through ParameterizedJob, which records its exceptions in
            // ExceptionsHandled.
            this.thread = new System.Threading.Thread(this.ParameterizedJob);
            // A worker must never share the main thread's id, or IsMainThread would be true on it.
            // A replacement thread is created in its place.
            if (this.thread.ManagedThreadId == MainThreadId)
            {
                Diagnostics.Log("[Thread] Trash this thread to increment thread id.");
                this.thread.Name = "Trash";
                this.thread.Abort();
                this.thread = new System.Threading.Thread(this.ParameterizedJob);
            }
            // The name is set only on the thread that is kept.
            this.thread.Name = (string)name;
            this.Name = name;
        }
        /// <summary>
        /// Initializes a new instance of the Cyrotor.Threading.Thread class.
        /// </summary>
        /// <param name="name">Name of the thread.</param>
        /// <param name="start">The delegate that the thread will execute.</param>
        public Thread(StaticString name, System.Threading.ThreadStart start)
        {
            if (StaticString.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The thread name must be not empty.", "name");
            }
            if (start == null)
            {
                throw new NullReferenceException("start");
            }

            this.ExceptionsHandled = new List<Exception>();
            this.threadStart = start;
            this.thread = new System.Threading.Thread(this.Job);
            if (this.thread.ManagedThreadId == MainThreadId)
            {
                Diagnostics.Log("[Thread] Trash this thread to increment thread id.");
                this.thread.Name = "Trash";
                this.thread.Abort();
                this.thread = new System.Threading.Thread(this.Job);
            }
            this.thread.Name = (string)name;
            this.Name = name;
        }
        /// <summary>
        /// Initializes a new instance of the Cyrotor.Threading.Thread class.
        /// </summary>
        /// <param name="name">Name of the thread.</param>
        /// <param name="start">The delegate that the thread will execute.</param>
        /// <param name="maxStackSize">The maximum stack size.</param>
        public Thread(StaticString name, System.Threading.ParameterizedThreadStart start, int maxStackSize)
        {
            if (StaticString.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The thread name must be not empty.", "name");
            }
            if (start == null)
            {
                throw new NullReferenceException("start");
            }
            // Zero is accepted, and System.Threading.Thread then uses its default stack size.
            if (maxStackSize < 0)
            {
                throw new ArgumentOutOfRangeException("maxStackSize", "maxStackSize is less than zero.");
            }
            
            this.ExceptionsHandled = new List<Exception>();
            this.parameterizedThreadStart = start;
            this.thread = new System.Threading.Thread(this.ParameterizedJob, maxStackSize);
            // Same replacement as in the other constructors, without the log line.
            if (this.thread.ManagedThreadId == MainThreadId)
            {
                this.thread.Abort();
                this.thread = new System.Threading.Thread(this.ParameterizedJob, maxStackSize);
            }
            this.thread.Name = (string)name;
            this.Name = name;

        }
        /// <summary>
        /// Initializes a new instance of the Cyrotor.Threading.Thread class.
        /// </summary>
        /// <param name="name">Name of the thread.</param>
        /// <param name="start">The delegate that the thread will execute.</param>
        public Thread(StaticString name, System.Threading.ThreadStart start, int maxStackSize)
        {
            if (StaticString.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The thread name must be not empty.", "name");
            }
            if (start == null)
            {
                throw new NullReferenceException("start");
            }
            if (maxStackSize < 0)
            {
                throw new ArgumentOutOfRangeException("maxStackSize", "maxStackSize is less than zero.");
            }

            this.ExceptionsHandled = new List<Exception>();
            this.threadStart = start;
            this.thread = new System.Threading.Thread(this.Job, maxStackSize);
            if (this.thread.ManagedThreadId == MainThreadId)
            {
                this.thread.Abort();
                this.thread = new System.Threading.Thread(this.Job, maxStackSize);
            }
            this.thread.Name = (string)name;
            this.Name = name;
        }

        /// <summary>
        /// Gets the identifier of the main thread.
        /// </summary>
        public static int MainThreadId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets if this current thread is the main thread. 
        /// </summary>
        public static bool IsMainThread
        {
            // Compares against the id recorded by the static constructor.
            get { return System.Threading.Thread.CurrentThread.ManagedThreadId == MainThreadId; }
        }

        /// <summary>
        /// Gets the identifier of the current thread.
        /// </summary>
        public static int CurrentThreadId
        {
            get { return System.Threading.Thread.CurrentThread.ManagedThreadId; }
        }

        /// <summary>
        /// Gets or sets the list of unhandled exceptions thrown during thread execution.
        /// </summary>
        public List<Exception> ExceptionsHandled
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets whether this thread is alive.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (this.thread == null)
                {
                    return false;
                }

                return this.thread.IsAlive;
            }
        }
        /// <summary>
        /// Gets the identifier of this thread.
        /// </summary>
        public int ThreadId
        {
            get 
            {
                if (this.thread == null)
                {
                    // -1 after Dispose, which clears the thread.
                    return -1;
                }

                return this.thread.ManagedThreadId; 
            }
        }
        /// <summary>
        /// Gets the name of this thread.
        /// </summary>
        public StaticString Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Aborts this thread.
        /// Keep in mind that <c>Cyrotor.Threading.Thread</c> can call <c>Abort()</c> from destructor, 
        /// since it is a wrapped version of <c>System.Threading.Thread</c>.
        /// </summary>
        public void Abort()
        {
            // Has no effect on a thread that has not started or has already ended. The flag stops
            // Job from recording exceptions that follow the abort.
            if (this.thread != null && this.thread.IsAlive)
            {
                this.thread.Abort();
                this.aborted = true;
            }
        }

        /// <summary>
        /// Tries to log handled exceptions during thread executions, and then reset this information.
        /// </summary>
        public void LogHandledExceptions()
        {
            // Logs and then clears, so each recorded exception is reported once.
            for (int i = 0; i < this.ExceptionsHandled.Count; i++)
            {
                Diagnostics.LogError("Exception thrown in thread \"{0}\" : {1}.\n{2}", this.Name, this.ExceptionsHandled[i].Message, this.ExceptionsHandled[i].StackTrace);
            }

            this.ExceptionsHandled.Clear();
        }
        /// <summary>
        /// Starts the thread.
        /// </summary>
        public void Start()
        {
            // The thread is cleared by Dispose, so this method cannot be used after disposal.
            this.thread.Start();
        }
        /// <summary>
        /// Causes a operating system process to change its state to running.
        /// </summary>
        /// <param name="parameter"></param>
        public void Start(object parameter)
        {
            this.thread.Start(parameter);
        }

        /// <summary>
        /// Logs from the main thread, then starts a thread that logs and sleeps.
        /// </summary>
        [UnitTestMethod("Framework", TestMethodAttribute.Scope.Global)]
        public static void UnitTest_Thread()
        {
            // Get on context execution
            Diagnostics.Log("Main thread log");

            // The test does not wait for the worker; it returns as soon as the thread has started.
            Thread thread = new Thread((StaticString)"MyThread", () => {
                Diagnostics.Log("Thread log");
                System.Threading.Thread.Sleep(5000);
            });
            thread.Start();
        }
        /// <summary>
        /// Releases the unmanaged resources used by the Cyrotor.Threading.Thread and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose, or the finalizer after Dispose, does nothing.
            bool disposed = this.disposed;

            if(!disposed)
            {
                // Pending exceptions are logged before the thread is dropped. A thread that is
                // still running is aborted.
                this.LogHandledExceptions();
                if (this.thread != null && this.thread.IsAlive)
                {
                    this.thread.Abort();
                }
                this.thread = null;
                this.disposed = true;
            }
        }
        /// <summary>
        /// Releases all resources used by this thread.
        /// </summary>
        public void Dispose()
        {
            // The finalizer still runs later, but it finds disposed set and does nothing.
            Dispose(true);
        }
        /// <summary>
        /// Finalizes an instance of the Cyrotor.Threading.Thread class.
        /// </summary>
        ~Thread()
        {
            // Runs on the collector's finalizer thread, which aborts a worker that is still alive
            // when it is collected.
            Dispose (false);
        }
        /// <summary>
        /// Encapsulates the delegate of the thread and its execution.
        /// </summary>
        private void Job()
        {
            try
            {
                this.threadStart();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Reported as an error but not added to ExceptionsHandled. The runtime rethrows
                // the abort when this block ends.
                Diagnostics.LogError("Thread was aborted!");
            }
            catch (Exception exception)
            {
                // Exceptions are recorded only when this wrapper did not abort the thread.
                if (!this.aborted)
                {
                    Diagnostics.LogException(exception);
                    this.ExceptionsHandled.Add(exception);
                }
            }
        }
        /// <summary>
        /// Encapsulates the parameterized delegate of the thread and its execution.
        /// </summary>
        /// <param name="parameter"></param>
        private void ParameterizedJob(object parameter)
        {
            try
            {
                this.parameterizedThreadStart(parameter);
            }
            catch(System.Threading.ThreadAbortException)
            {
                Diagnostics.LogError("Thread was aborted!");
            }
            catch(Exception exception)
            {
                if (!this.aborted)
                {
                    Diagnostics.LogException(exception);
                    this.ExceptionsHandled.Add(exception);
                }
            }
        }
    }
}
