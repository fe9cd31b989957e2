using System;

namespace BundleDownloader
{
  /// <summary>
  /// Progress message of a download run (MessageChanged).
  /// </summary>
  public sealed class MessageEventArgs : EventArgs
  {
    public MessageEventArgs(string message)
    {
      Message = message;
    }

    public string Message { get; private set; }
  }
}
