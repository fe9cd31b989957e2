/*
 * Service that builds an Agatha Request and receives a Response through OnResponse.
 */
using Agatha.Common;

namespace TorroRen.ServiceStack
{
	public interface IRequestResponseService
	{
		Request GetRequest();

		void OnResponse(Response response);
	}
}
