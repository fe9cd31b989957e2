/*
 * Base service contract that gives each service a ServiceName.
 */
namespace TorroRen.ServiceStack
{
	public interface IService
	{
		string ServiceName { get; }
	}
}
