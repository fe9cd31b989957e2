/*
 * Carries the address and service interface type that EndpointBase reads and validates when it is
 * constructed.
 */
using System;

namespace Telvevio.Core.Endpoints
{
	/// <summary>
	/// Inherited is false, and EndpointBase also looks the attribute up without inheritance, so
	/// each concrete endpoint needs its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class EndpointAttribute : Attribute
	{
		public EndpointAttribute()
		{
		}

		public EndpointAttribute(string address, Type @interface)
		{
			Address = address;
			Interface = @interface;
		}

		public Type Interface { get; set; }

		public string Address { get; set; }
	}
}
