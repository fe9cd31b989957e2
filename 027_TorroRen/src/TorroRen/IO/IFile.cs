/*
 * File operations addressed by Uri: existence, copy, move, delete, size, modified time and read or
 * write streams.
 */
namespace TorroRen.IO
{
    using System;
    using System.IO;

    public interface IFile
    {
        void Delete(Uri uri);
        bool Exists(Uri uri);
        void Move(Uri from, Uri to);
        void Copy(Uri from, Uri to, bool overwrite);
        long GetSize(Uri uri);
        DateTime GetModifiedTime(Uri uri);
        Stream OpenRead(Uri uri);
        Stream OpenWrite(Uri uri, bool overwrite);
    }
}
