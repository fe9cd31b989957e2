/*
 * Starts an external player program on a media file, passing the path as one command-line argument
 * quoted by QuoteArgument.
 */
using System.Diagnostics;

namespace ExternalMediaPlayerCore
{
    public class ExternalMediaPlayer
    {
        private readonly string _playerPath;

        public string MediaPath { get; set; }

        public ExternalMediaPlayer(string playerPath, string mediaPath = null)
        {
            _playerPath = playerPath;
            MediaPath = mediaPath;
        }

        public void Play()
        {
            new Process {StartInfo = {FileName = _playerPath, Arguments = QuoteArgument(MediaPath)}}.Start();   
        }

        /// <summary>
        /// Doubles a trailing backslash so it can't escape the closing quote, so C:\Films\ becomes
        /// "C:\Films\\". Inner quotes get a backslash, and null, empty or already-quoted values
        /// pass unchanged.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.StartsWith("\""))
                return value;
            if (value.EndsWith("\\"))
                value += "\\";
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }
    }
}
