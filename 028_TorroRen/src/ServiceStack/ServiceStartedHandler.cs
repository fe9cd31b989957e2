/*
 * Callback type for a service-started notification, which receives ServiceStartedArgs.
 */
namespace TorroRen.ServiceStack
{
	public delegate void ServiceStartedHandler(ServiceStartedArgs args);
}
