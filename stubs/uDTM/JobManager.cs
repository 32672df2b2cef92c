// Stand-in for the uDTM framework's job machinery (uDTM.Common.JobManager): a job runs its Execute on a
// worker and ends when it completes its asynchronous operation. Written from how the project calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace uDTM.Common.JobManager
{
    public interface IJobManager { }

    public abstract class Job : IDisposable
    {
        private volatile bool _CancellationRequested;

        protected Job(IJobManager jobManager) : this(Guid.NewGuid(), jobManager) { }

        protected Job(Guid jobId, IJobManager jobManager)
        {
            JobId = jobId;
            JobManager = jobManager;
        }

        public Guid JobId { get; }
        protected IJobManager JobManager { get; }

        /// <summary>The job's operation; the job passes its result to Complete.</summary>
        protected internal IAsyncResult _AsyncResult;

        protected abstract void Execute();

        internal void Run() { Execute(); }

        public virtual void Cancel() { _CancellationRequested = true; }

        protected void ThrowIfCancellationRequested()
        {
            if (_CancellationRequested) throw new OperationCanceledException($"Job {JobId} was cancelled");
        }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool isDisposable) { }
    }

    public class JobManager : IJobManager
    {
        private readonly Dictionary<Guid, Job> _Jobs = new Dictionary<Guid, Job>();

        /// <summary>Creates a job with the public constructor that takes the given arguments.</summary>
        public object CreateJob(Type jobType, params object[] args)
        {
            args = args ?? new object[] { null };
            var constructor = jobType.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), args));
            if (constructor == null) return null;
            var job = (Job)constructor.Invoke(args);
            lock (_Jobs) _Jobs[job.JobId] = job;
            return job;
        }

        private static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length) return false;
            for (int i = 0; i < args.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (args[i] == null ? type.IsValueType : !type.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        /// <summary>Runs the job on a worker; the returned operation completes with the job's result.</summary>
        public IAsyncResult BeginJob(Guid jobId, AsyncCallback callback, object asyncState)
        {
            var job = Find(jobId);
            if (job == null) return null;
            var operation = new AsyncOperation<object>(jobId, callback, asyncState);
            job._AsyncResult = operation;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    job.Run();
                }
                catch (Exception)
                {
                    operation.Complete(null);
                }
            });
            return operation;
        }

        /// <summary>Waits for the job to complete and returns its result.</summary>
        public object EndJobWithResult(Guid jobId)
        {
            var job = Find(jobId);
            if (job == null) return null;
            var operation = (AsyncOperation<object>)job._AsyncResult;
            operation.AsyncWaitHandle.WaitOne();
            lock (_Jobs) _Jobs.Remove(jobId);
            job.Dispose();
            return operation.Result;
        }

        public void CancelJob(Guid jobId)
        {
            Find(jobId)?.Cancel();
        }

        private Job Find(Guid jobId)
        {
            lock (_Jobs) return _Jobs.TryGetValue(jobId, out var job) ? job : null;
        }
    }
}
