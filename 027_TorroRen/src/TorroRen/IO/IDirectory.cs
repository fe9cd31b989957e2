/*
 * Directory operations an IO provider can supply. Paths are strings, except in Move, which takes
 * Uris.
 */
namespace TorroRen.IO
{
    using System.Collections.Generic;
    
    public interface IDirectory
    {
        bool Exists(string directory);
        void Create(string directory);
        void Move(System.Uri from, System.Uri to);
        void Delete(string directory);
        void Delete(string directory, bool recursive);
        IEnumerable<string> GetFiles(string directory);
        IEnumerable<string> GetDirectories(string directory);
    }
}
