/*
 * Contract for an application host: a name and description, a lifecycle state, a dependency
 * container, and Start, Stop and WaitCommands.
 */
using System;
using Telvevio.IoC;

namespace Telvevio.Core
{
	public interface IBootstrapper : IDisposable
	{
		string Name { get; }
		string Description { get; }
		BootstrapperState State { get; }
		IDependencyContainer Container { get; }

		void Start(string[] args);
		void Stop();
		int WaitCommands();
	}
}
