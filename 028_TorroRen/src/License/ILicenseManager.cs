/*
 * Disposable license component contract, exposing a key and an Initialise step.
 */
using System;

namespace TorroRen.License
{
	public interface ILicenseManager : IDisposable
	{
		string LicenseKey { get; }

		void Initialise();
	}
}
