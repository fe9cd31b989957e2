namespace Hardcodet.Scheduling
{
    /// <summary>
    /// The possible states of a scheduled job.
    /// </summary>
    public enum JobState
    {
        /// <summary>
        /// These are the same names and values as TorroRen.Kernel.JobState, but the two are
        /// separate types and must be converted.
        /// </summary>
        Active = 0,
        Paused = 1,
        Finished = 2,
        Canceled = 3
    }

    /// <summary>
    /// Strategies for rescheduling jobs after a system time change.
    /// </summary>
    public enum ReschedulingStrategy
    {
        KeepFixedTimes = 0,
        RescheduleNextExecution = 1,
        RescheduleNextExecutionAndExpirationTime = 2
    }
}
