/*
 * Loads plugin instances from Mono.Addins extension points by creating each node's type with
 * Activator. The single-result loaders walk the nodes in turn, log and skip any that throw, and
 * stop at the first that constructs. If none constructs, they fall back to an optional default
 * type, and a failure there is rethrown. The ordered variant first keeps only nodes with an id and
 * sorts them by where that id sits in a caller-supplied list. The multi-result loader is lazy, so
 * nodes are only instantiated as its sequence is enumerated.
 */
namespace TorroRen.Addins
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Mono.Addins;
    using Logging;

    /// <summary>
    /// Helper
    /// </summary>
    public static class ExtensionLoader
    {
        /// <summary>
        /// One logger named after this class, shared by every loader.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static IEnumerable<TypeExtensionNode> GetExtensions(string extensionPoint)
        {
            // Cast throws during enumeration if a node is not a TypeExtensionNode, and the loaders
            // enumerate outside their try blocks.
            return AddinManager.GetExtensionNodes(extensionPoint).Cast<TypeExtensionNode>();
        }

        private static IEnumerable<TypeExtensionNode> GetOrderedExtensions(string extensionPoint, params string[] orderedIds)
        {
            // Nodes without an id are dropped here, even when orderedIds is empty.
            return AddinManager
                .GetExtensionNodes(extensionPoint)
                .Cast<TypeExtensionNode>()
                .Where(n => n.HasId)
                .OrderBy(
                    n =>
                        {
                            // Ids missing from the list sort last, and OrderBy is stable, so they
                            // keep their add-in order. For example, list {"b","a"} and nodes a,b,c
                            // give keys 1,0,MaxValue, which yields b,a,c.
                            int index = Array.IndexOf(orderedIds, n.Id);
                            return index == -1 ? int.MaxValue : index;
                        });
        }
        
        public static T LoadExtension<T>(string path)
        {
            // This binds to the overload taking a default type with an empty argument list, so
            // there is no fallback and parameterless constructors are used.
            return LoadExtension<T>(path, (Type)null);
        }

        public static T LoadOrderedExtension<T>(string path, params string[] orderedIds)
        {
            // There is no fallback type, so if no ordered node constructs, the result is
            // default(T).
            return LoadOrderedExtension<T>(path, null, orderedIds);
        }

        public static T LoadOrderedExtension<T>(string path, Type defaultProvider, params string[] orderedIds)
        {
            IEnumerable<TypeExtensionNode> extensions = GetOrderedExtensions(path, orderedIds);

            T provider = default(T);

            foreach (TypeExtensionNode extension in extensions)
            {
                try
                {
                    // The first node that both constructs and casts to T wins, and the rest are
                    // never instantiated.
                    provider = (T)Activator.CreateInstance(extension.Type);
                    break;
                }
                catch (Exception ex)
                {
                    logger.Warn("Failed to load IO provider extension", ex);
                }
            }

            if (provider == null && defaultProvider != null)
            {
                try
                {
                    provider = (T)Activator.CreateInstance(defaultProvider);
                }
                catch (Exception ex)
                {
                    logger.Warn(string.Format("Failed to load default [{0}] extension", typeof(T).FullName), ex);
                    // Rethrown so a broken default surfaces instead of returning null.
                    throw;
                }
            }

            if (provider != null)
                logger.DebugFormat("[{0}] extension loaded [{1}]", typeof(T).FullName, provider.GetType().FullName);
            // The result is default(T) when nothing loaded and no default type was given.
            return provider;
        }

        public static T LoadExtension<T>(string path, params object[] args)
        {
            // The null binds to the default-type parameter, and args go to every constructor
            // tried.
            return LoadExtension<T>(path, null, args);
        }

        public static T LoadExtension<T>(string path, Type defaultProvider, params object[] args)
        {
            if (path == null) throw new ArgumentNullException("path cannot be null");
            if (path == string.Empty) throw new ArgumentException("path cannot be empty");
            // The default type is checked against T before any extension node is instantiated.
            if (defaultProvider != null && !typeof(T).IsAssignableFrom(defaultProvider))
            {
                throw new ArgumentException(string.Format("T must be assignable from defaultProvider ([{0}] is not assignable from [{1}])", typeof(T).FullName, defaultProvider.FullName));
            }

            IEnumerable<TypeExtensionNode> extensions = GetExtensions(path);

            T provider = default(T);

            foreach (TypeExtensionNode extension in extensions)
            {
                try
                {
                    // A null args uses the parameterless constructor; otherwise a constructor
                    // matching args is required.
                    if(args == null)
                    {
                        provider = (T)Activator.CreateInstance(extension.Type);
                    }
                    else
                    {
                        provider = (T)Activator.CreateInstance(extension.Type, args);
                    }

                    break;
                }
                catch(Exception ex)
                {
                    logger.Warn(string.Format("Failed to load [{0}] extension", typeof(T).FullName), ex);
                }
            }

            if (provider == null && defaultProvider != null)
            {
                try
                {
                    if (args == null)
                    {
                        provider = (T)Activator.CreateInstance(defaultProvider);
                    }
                    else
                    {
                        provider = (T)Activator.CreateInstance(defaultProvider, args);
                    }
                }
                catch(Exception ex)
                {
                    logger.Warn(string.Format("Failed to load default [{0}] extension", typeof(T).FullName), ex);
                    throw;
                }
            }

            if (provider != null)
                logger.DebugFormat("[{0}] extension loaded [{1}]", typeof(T).FullName, provider.GetType().FullName);
            return provider;
        }

        public static IEnumerable<T> LoadExtensions<T>(string path)
        {
            // Because this is an iterator, these argument checks only run when enumeration starts,
            // not at the call.
            if (path == null) throw new ArgumentNullException("path cannot be null");
            if (path == string.Empty) throw new ArgumentException("path cannot be empty");

            IEnumerable<TypeExtensionNode> extensions = GetExtensions(path);

            T provider = default(T);

            foreach(TypeExtensionNode extension in extensions)
            {
                try
                {
                    provider = (T)Activator.CreateInstance(extension.Type);
                }
                catch(Exception ex)
                {
                    // Reset so that an instance built in an earlier iteration is not yielded a
                    // second time.
                    provider = default(T);
                    logger.Warn(string.Format("Failed to load [{0}] extension", typeof(T).FullName), ex);
                }

                if(provider != null)
                {
                    logger.DebugFormat("[{0}] extension loaded [{1}]", typeof(T).FullName, provider.GetType().FullName);
                    // Enumerating again creates fresh instances for every node.
                    yield return provider;
                }
            }
        }
    }
}
