namespace TorroRen.Kernel
{
    using System;
    using Hardcodet.Scheduling;

    #region job

    /// <summary>
    /// Defines the shared operations of both types of <see cref="KernelJob"/>.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// Cancels the job and removes it from the scheduler.
        /// </summary>
        /// <remarks>
        /// Calling <b>Cancel()</b> will cause callbacks to be ignored,
        /// and the job will be removed from the scheduler.
        /// </remarks>
        void Cancel();

        /// <summary>
        /// Gets or sets a date and time after which the job
        /// will be canceled and removed from the scheduler.
        /// </summary>
        /// <remarks>
        /// A <see cref="DateTimeOffset"/> instance that defines the job's lifetime. 
        /// The value can be <see langword="null"/>, meaning the job will not expire
        /// as long as it can be executed.
        /// </remarks>
        DateTimeOffset? ExpirationTime { get; set; }

        /// <summary>
        /// Gets or sets an interval an <see cref="IJob{T}"/> is rescheduled.
        /// </summary>
        /// <remarks>
        /// Gets or sets an <see cref="System.TimeSpan"/> that defines the amount 
        /// of time between the job's executions. Is <see cref="JobSchedule.Timeout"/>
        /// for <see cref="IJob"/> instances.
        /// </remarks>
        TimeSpan? Interval { get; set; }

        /// <summary>
        /// Gets or sets the ID used to identify the job.
        /// </summary>
        string JobId { get; set; }

        /// <summary>
        /// Gets or sets the number of times the job should be executed.
        /// </summary>
        /// <remarks>
        /// The number of times the job is executed. The value can be <see langword="null"/>.
        /// A value of <b>null</b> means the job will be infinitely rescheduled (you should then
        /// use <see cref="ExpirationTime"/>).
        /// </remarks>
        int? Loops { get; set; }

        /// <summary>
        /// Pauses the execution of the job.
        /// </summary>
        /// <remarks>
        /// Pausing a job causes callbacks to be ignored, and pausing a job
        /// will suspend all scheduled executions.
        /// </remarks>
        /// <returns>
        /// <b>true</b>, if the job was paused. Will return <b>false</b> if the scheduler 
        /// has no job with matching Id, or if the job is already paused.
        /// </returns>
        bool Pause();

        /// <summary>
        /// Resumes a paused job.
        /// </summary>
        /// <returns>
        /// <b>true</b>, if the job was having and task has been rescheduled. Will return <b>false</b> if the job is not paused.
        /// </returns>
        bool Resume();

        /// <summary>
        /// Gets the schedule the job is executed at.
        /// </summary>
        /// <seealso cref="JobSchedule"/>
        JobSchedule Run { get; }

        /// <summary>
        /// Gets or sets a <see cref="DateTimeOffset"/> that defines when the job should be executed for the first time.
        /// </summary>
        /// <remarks>
        /// A <see cref="System.DateTime"/> instance that defines when the job's execution starts.
        /// </remarks>
        DateTimeOffset StartTime { get; set; }

        /// <summary>
        /// Gets the job's current state.
        /// </summary>
        /// <remarks>
        /// May be any of the <see cref="JobState"/> values.
        /// </remarks>
        JobState State { get; }

        /// <summary>
        /// Gets the job's synchronization object.
        /// </summary>
        object SyncRoot { get; }
    }

    /// <summary>
    /// The possible states of a <see cref="IJob"/>.
    /// </summary>
    public enum JobState
    {
        /// <summary>
        /// This duplicates Hardcodet.Scheduling.JobState with equal values. Code importing both
        /// namespaces must qualify the name, as IScheduler's documentation does with
        /// Hardcodet.Scheduling.JobState.Paused. Keep the numeric values in step so a cast between
        /// the two enums maps each state to the same one.
        /// </summary>
        Active = 0,
        /// <summary>
        /// A paused job ignores callbacks and suspends its scheduled executions. Resume() and
        /// IScheduler.ResumeJob return false for any other state, and Pause() returns false for a
        /// job already in this state.
        /// </summary>
        Paused = 1,
        Finished = 2,
        /// <summary>
        /// Cancel() leads here. A canceled job is removed from the scheduler, and its callbacks are
        /// ignored from then on.
        /// </summary>
        Canceled = 3
    }

    #endregion

    #region internals

    /// <summary>
    /// Execution context of a job managed by a scheduler.
    /// </summary>
    internal interface IJobContext
    {
        /// <summary>
        /// Gets the callback that is invoked when the job is executed.
        /// </summary>
        Action<KernelJob> CallbackAction { get; }

        /// <summary>
        /// Executes the job asynchronously on behalf of the given scheduler.
        /// </summary>
        void ExecuteAsync(IScheduler scheduler);

        /// <summary>
        /// Gets or sets when the job was last evaluated.
        /// </summary>
        DateTimeOffset? LastJobEvaluation { get; set; }

        /// <summary>
        /// Gets or sets the managed job.
        /// </summary>
        KernelJob ManagedJob { get; set; }

        /// <summary>
        /// Gets or sets the next execution time of the job.
        /// </summary>
        DateTimeOffset? NextExecution { get; set; }

        /// <summary>
        /// Gets or sets the number of remaining executions.
        /// </summary>
        int? RemainingExecutions { get; set; }
    }

    #endregion
}
