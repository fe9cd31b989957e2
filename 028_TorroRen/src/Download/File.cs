/*
 * Immutable file descriptor whose ID, target URI and URN are set once in the constructor.
 */
using System;

namespace TorroRen.Download
{
	public class File : IFile
	{
		public Guid FileID { get; private set; }
		public Uri Target { get; private set; }
		public string URN { get; private set; }

		public File(Guid fileID, Uri target, string urn)
		{
			FileID = fileID;
			Target = target;
			URN = urn;
		}
	}
}
