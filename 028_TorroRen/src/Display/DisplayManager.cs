using System;
using System.Collections.Generic;
using TorroRen.Common;
using TorroRen.Logging;
using TorroRen.Download;
using TorroRen.ServiceStack;
using TorroRen.IO;
using TorroRen.Addins;

namespace TorroRen.Display
{
	/// <summary>
	/// Entry point to the display API
	/// Lets you the manager and controller of all IDisplay instances on the system
	/// You hire it and all your displays are taken care of
	/// </summary>
	public sealed class DisplayManager : IDisplayManager
	{
		#region Private fields

		private IDisplayManager displayManager;
		#endregion

		#region Instance
		private static DisplayManager instance;
		private static readonly object instanceMutex = new object();

		/// <summary>
		/// Created lazily under a lock so that only one instance, and one add-in load, ever
		/// happens.
		/// </summary>
		public static IDisplayManager Instance
		{
			get
			{
				lock (instanceMutex)
				{
					if (instance == null)
					{
						instance = new DisplayManager();
					}
					return instance;
				}
			}
		} 
		#endregion

		#region Constructors
		/// <summary>
		/// Forwards to the display manager loaded from add-ins, preferring the WinForms one. It
		/// fails if none can be loaded.
		/// </summary>
		private DisplayManager()
		{
			displayManager = ExtensionLoader.LoadOrderedExtension<IDisplayManager>("/TorroRen/Display/DisplayManager","TorroRen.Display.WinForms.DisplayManager");
			if (displayManager == null)
			{
				throw new Exception("No DisplayManager extension could be loaded");
			}
		}
		#endregion

		#region Public methods

		IEnumerable<IDisplay> IDisplayManager.GetAllDisplays()
		{
			return displayManager.GetAllDisplays();
		}

		#endregion
	}
}
