/*
 * Disposable endpoint contract that exposes the endpoint's service interface type and its address.
 */
using System;

namespace Telvevio.Core.Endpoints
{
	public interface IEndpoint : IDisposable
	{
		Type Interface { get; }
		string Address { get; }
	}
}
