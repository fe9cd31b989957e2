/*
 * Disposable update component contract, exposing an update channel name and an Initialise step.
 */
using System;

namespace TorroRen.Update
{
	public interface IUpdateManager : IDisposable
	{
		string UpdateChannel { get; }

		void Initialise();
	}
}
