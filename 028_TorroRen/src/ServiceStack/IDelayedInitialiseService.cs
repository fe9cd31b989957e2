/*
 * Service variant with a DelayedInitialise step, separate from IInitialiseService's Initialise.
 */
namespace TorroRen.ServiceStack
{
	public interface IDelayedInitialiseService : IService
	{
		void DelayedInitialise();
	}
}
