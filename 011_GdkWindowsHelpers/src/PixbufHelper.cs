/*
 * Loads a Gdk Pixbuf from an image file, reading it through a .NET stream on Windows NT and by
 * path elsewhere.
 */
using System;
using System.IO;
using PlatformID = System.PlatformID;

namespace Gdk.Windows.Helpers {
    public static class PixbufHelper {
        /// <exception cref="FileNotFoundException"></exception>
        /// <exception cref="DirectoryNotFoundException"></exception>
        /// <exception cref="PathTooLongException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static Pixbuf CreatePixbuf(string filename) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                // Read sharing lets other readers keep the file open; the stream is disposed once
                // the Pixbuf constructor returns.
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    return new Pixbuf(stream);
                }
            }
            // On every other platform, the path goes straight to the Pixbuf constructor.
            return new Pixbuf(filename);
        }
    }
}
