/*
 * Lifecycle states that a bootstrapper reports through IBootstrapper.State.
 */
namespace Telvevio.Core
{
	public enum BootstrapperState
	{
		Unknown,
		Starting,
		Started,
		Stopping,
		Stopped
	}
}
