namespace TorroRen.Kernel
{
    using System;
    using Hardcodet.Scheduling;
    
    #region scheduler
    
    /// <summary>
    /// A simple scheduler for executing background tasks.
    /// </summary>
    public interface IScheduler 
    {
        /// <summary>
        /// Cancels the execution of any jobs on the scheduler.
        /// </summary>
        /// <remarks>
        /// Callbacks will be ignored, the scheduler will stop executing
        /// jobs.
        /// </remarks>
        void CancelAll();

        /// <summary>
        /// Cancels the job with the specified job Id.
        /// </summary>
        /// <param name="jobId">
        /// The id of the job. Id's are assigned to jobs when submitting them
        /// to the scheduler and can also be defined via <see cref="IJob.JobId"/>.
        /// </param>
        /// <returns>
        /// <b>true</b>, if the job was found and was canceled, otherwise <b>false</b>.
        /// </returns>
        bool CancelJob(string jobId);

        /// <summary>
        /// Stops all operations and disposes the scheduler. 
        /// </summary>
        /// <remarks>
        /// The scheduler does not perform any additional jobs after <see cref="Dispose"/> 
        /// has been called. AppDomain will not be alive as long as a scheduler instance
        /// is still running jobs, unless the instance has been disposed. Calling
        /// <b>Dispose</b> is necessary to prevent memory leaks.
        /// </remarks>
        void Dispose();

        /// <summary>
        /// A handler that is invoked in cases where an exception was raised inside a task.
        /// </summary>
        /// <remarks>
        /// If this value is defined, any exception that is raised in the job's callback
        /// method is caught and the handler method defined here is invoked. The value
        /// accepts null references, in which case exceptions are rethrown and surface.
        /// </remarks>
        Action<IJob, Exception> JobExceptionHandler { get; set; }

        /// <summary>
        /// The minimum interval a job has to run when rescheduled.
        /// </summary>
        /// <remarks>
        /// The default value is 10 milliseconds. This value avoids that
        /// invalid interval values (0 or negative) flood the CPU. The value
        /// is defined in milliseconds.
        /// </remarks>
        int MinJobInterval { get; set; }

        /// <summary>
        /// When the scheduler is next executing a job.
        /// </summary>
        /// <remarks>
        /// A <see cref="DateTimeOffset"/> that represents the next point in time the scheduler
        /// is executing a job. If no jobs are scheduled, the return value is NULL.
        /// </remarks>
        DateTimeOffset? NextExecution { get; }

        /// <summary>
        /// Pauses the execution of the job with Id <paramref name="jobId"/>.
        /// </summary>
        /// <param name="jobId">
        /// The Id of the job that is to pause.
        /// </param>
        /// <remarks>
        /// Pausing a job causes callbacks to be ignored, and pausing a job
        /// will suspend all scheduled executions. Any pooled threads
        /// factored out by the job may continue to execute their tasks.  
        /// </remarks>
        /// <returns>
        /// <b>true</b>, if the job was paused. Will return <b>false</b> if the scheduler 
        /// has no job with matching Id.
        /// </returns>
        bool PauseJob(string jobId);

        /// <summary>
        /// Resumes the one of the scheduler's <see cref="Hardcodet.Scheduling.JobState.Paused"/> jobs.
        /// </summary>
        /// <param name="jobId">The Id of the job that is to resume.</param>
        /// <returns>
        /// <b>true</b>, if the job was having and task has been rescheduled. Will return <b>false</b>
        /// if the scheduler has no job with matching Id or if the job is not paused
        /// and therefore cannot be resumed.
        /// </returns>
        bool ResumeJob(string jobId);

        /// <summary>
        /// The interval a run is triggered by accident to perform a self test.
        /// </summary>
        /// <remarks>
        /// The scheduler uses a timer instance that may become corrupted under
        /// specific environment settings like changing system times or dates.
        /// An accidental, additional trigger makes the scheduler check
        /// is it is still consistent. In case the scheduler determines the
        /// timer has been started too soon, it will reschedule the internal timer instance.
        /// The default value is 10,000 milliseconds.
        /// Set this value to 0 to disable the self test.
        /// </remarks>
        int SelfTestInterval { get; set; }

        /// <summary>
        /// Submits a job to its scheduler.
        /// </summary>
        /// <param name="job">
        /// The job being rescheduled at the scheduler. 
        /// </param>
        /// <param name="callback">
        /// The callback being invoked whenever the job's 
        /// interval time has elapsed.
        /// <para>
        /// The last argument indicates whether the job has expired,
        /// and the scheduler will reject more executions after this
        /// method has returned (jobs are rejected if they are already
        /// expired when submitted to a scheduler).
        /// </para>
        /// </param>
        void SubmitJob(KernelJob job, Action<KernelJob> callback);

        /// <summary>
        /// Submits a job to its scheduler.
        /// </summary>
        /// <typeparam name="T">The type of the custom data instance.</typeparam>
        /// <param name="job">
        /// The <see cref="KernelJob{T}"/> being rescheduled at the scheduler. 
        /// </param>
        /// <param name="callback">
        /// A lambda expression (or method) being invoked whenever the job's 
        /// interval time has elapsed. The last argument indicates whether the 
        /// job has expired, and the scheduler will reject more executions after 
        /// this method has returned (jobs are rejected if they are already
        /// expired when submitted to a scheduler).
        /// </param>
        void SubmitJob<T>(KernelJob<T> job, Action<KernelJob<T>, T> callback);

        /// <summary>
        /// Gets the jobs synchronization object.
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Policy on how the <see cref="KernelJob"/> is rescheduled in cases
        /// where the system time has been changed. This value determine how this
        /// scheduler deals with jobs if the system time differs from the
        /// scheduler's internal time.
        /// </summary>
        /// <remarks>
        /// The value defaults to <see cref="ReschedulingStrategy.RescheduleNextExecution"/>. That is,
        /// the next run after a detected system time change is delayed by the defined interval, ignoring
        /// any previous execution point.
        /// </remarks>
        /// <seealso cref="Hardcodet.Scheduling.ReschedulingStrategy">Rescheduling strategies</seealso>
        ReschedulingStrategy SystemTimeChangeRescheduling { get; set; }

        /// <summary>
        /// Retrieves an instance of a <see cref="KernelJob"/> with the specified ID.
        /// </summary>
        /// <param name="jobId">
        /// The job's ID as assigned on submission.
        /// </param>
        /// <returns>
        /// The <see cref="KernelJob"/> with the specified ID if it exists at this scheduler,
        /// otherwise <see langword="null"/>.
        /// </returns>
        IJob TryGetJob(string jobId);
    }
    
    #endregion
}
