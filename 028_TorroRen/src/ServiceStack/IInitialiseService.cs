/*
 * Service variant that adds a single Initialise step to IService.
 */
namespace TorroRen.ServiceStack
{
	public interface IInitialiseService : IService
	{
		void Initialise();
	}
}
