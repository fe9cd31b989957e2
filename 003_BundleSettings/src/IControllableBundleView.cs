using DbLayer.DTO;
using EventHandlerExtensions;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BundleSettings
{
	/// <summary>
	/// View contract for the bundle settings dialog. The presenter reads and writes its fields and
	/// reacts to its events.
	/// </summary>
	public interface IControllableBundleView
	{
		event EventHandler<EventArgs> RaiseTagAdded;
		/// <summary>
		/// Carries the text of one tag; it is raised once per selected tag.
		/// </summary>
		event EventHandler<EventArgs<string>> RaiseTagDeleted;

		event EventHandler<EventArgs> RaiseAllCommited;

		event EventHandler<EventArgs> RaiseAllCanceled;

		event EventHandler<EventArgs> RaiseViewClosed;
		event EventHandler<EventArgs> RaiseClientUnbinded;

		string PlaylistName { get; set; }

		bool Shuffle { get; set; }

		bool Video { get; set; }

		bool Public { get; set; }

		bool Shared { get; set; }

		BundleUpdatePeriods UpdatePeriod { get; set; }

		IList<string> Tags { get; set; }

		uint UpdatesVolume { get; set; }

		Bitmap Cover { get; set; }
		uint SimilarArtistTracksStep { get; set; }

		string Notes { get; set; }

		KeyValuePair<Guid, string> CopyrightType { get; set; }

		/// <summary>
		/// Null means no bound client.
		/// </summary>
		KeyValuePair<Guid, string>? Client { get; set; }


		void ShowView();
		void CloseView();

		void Commit();

		void SetAvalibleCopyrightTypes(IDictionary<Guid, string> types);
		void SetAvalibleClients(IDictionary<Guid, string> clients);
	}
}
