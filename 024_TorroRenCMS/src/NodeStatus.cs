/*
 * Defines combinable node status flags and a parameterless update delegate.
 */
using System;
using TorroRen.CMS.Filters;
using DbLayer.Interface;
using RattleSnake.Core;

namespace TorroRen.CMS
{
	public static class NodeStatus
	{
		[Flags]
		public enum Status{
			Ok = 1,
			Warning = 2,
			Error = 4,
			PlaylistExpiring = 16,
			PlaylistExpired = 32,
			LicenseExpiring = 64,
			LicenseExpired = 128,
		}
	}

	public delegate void UpdateEventHandler();
}
