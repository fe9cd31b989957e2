namespace TorroRen.Kernel
{
    /// <summary>
    /// A type-safe interface for jobs with data context.
    /// </summary>
    /// <typeparam name="T">
    /// Your custom data class.
    /// </typeparam>
    /// <remarks>
    /// Type support means callbacks are invokable with the given data type,
    /// and data is type-safe when accessed inside a callback method. This
    /// means there is no need for down-casting. The version of
    /// <see cref="IScheduler.SubmitJob{T}"/> that is used with a <see cref="KernelJob{T}"/>
    /// invokes callbacks with a typed data object that also is returned
    /// by the job. This allows you to define custom methods on your data
    /// class and to access them without reverting to down-casts.
    /// </remarks>
    public interface IJob<T>
    {
        /// <summary>
        /// Gets or sets a context for the current job.
        /// </summary>
        /// <remarks>
        /// Any object, usually a custom data class that is accessible
        /// inside of callbacks.
        /// </remarks>
        T Data { get; set; }
    }
}
