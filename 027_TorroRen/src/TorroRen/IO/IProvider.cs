namespace TorroRen.IO
{
    using System;

    /// <summary>
    /// Interface to be implemented by all IO providers
    /// </summary>
    public interface IProvider
    {
        /// <summary>
        /// The <see cref="Type"/> of the <see cref="IDirectory"/> implementation to use with this provider.
        /// </summary>
        Type DirectoryProvider { get; }
        
        /// <summary>
        /// The <see cref="Type"/> of the <see cref="IFile"/> implementation to use with this provider.
        /// </summary>
        Type FileProvider { get; }
    }
}
