/*
 * Exercises the MediaBase client and the helpers that tie its tracks to the database: track and
 * directory lookups, playlist designs made from a track or a local file, reel bundles, bundle
 * downloading, filter syncing and commander-entry matching. Each test builds its own client for
 * the fixed server address, so no client state passes between tests. Database tests sign in as
 * SuperAdmin before opening the test database and insert bundles under fresh GUIDs, so repeated
 * runs do not collide. File tests work in a new folder from TempDir, and expected artists,
 * durations and sizes are the ones the server reports for the fixed track GUIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbLayer.DTO;
using MediaBase.Core;
using MediaBase.Core.Entities;
using MediaBase.Core.Extensions;
using TorroRen.Tests;
using TrackInfoExCore;
using Xunit;
using Utils = DesignUtils.DesignUtils;

// The MediaBase client against the stand-in (stubs/mediabase, 127.0.0.1:18081, tracks.json) and the libraries
// that join it to the database: 009 DesignUtils, 002 BundleDownloader; rules of 020 and 036.
public class MediaBaseTests
{
	const string MediaServerUri = "http://127.0.0.1:18081";
	/// <summary>
	/// The trailing slash matters: new Uri(FileDownloadUri, guid) then appends the GUID after
	/// "mediadata/" instead of replacing that last segment.
	/// </summary>
	static readonly Uri FileDownloadUri = new Uri ("http://127.0.0.1:18081/mediadata/");
	static readonly Guid Summer = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000001");   // Ночные Огни - Летний вечер, 3:25
	static readonly Guid Coffee = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000002");   // Jazz, 2012
	static readonly Guid BlueHour = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000005"); // Jazz, 2014
	static readonly Guid Advert = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000011");   // Ролик

	static MediaBaseClient Client () => new MediaBaseClient (MediaServerUri);

	static string TempDir ()
	{
		// Format "N" gives 32 hex digits without hyphens, so each call yields a new folder name.
		var dir = Path.Combine (Path.GetTempPath (), "mbtest-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		return dir;
	}

	[Fact]
	public void PingAnswersFalseInsteadOfThrowingWhenServerIsDown ()
	{
		Assert.True (Client ().Ping ());
		// Nothing listens on port 1 here, so Ping must report false instead of throwing.
		Assert.False (new MediaBaseClient ("http://127.0.0.1:1").Ping ());
	}

	[Fact]
	public void UnknownTracksAreLeftOutOfListAndGiveNullTrack ()
	{
		var mb = Client ();
		// The random GUID in the middle is unknown to the server. It is dropped from the list
		// rather than failing the call. The result is sorted before comparing, so its order is not
		// relied on.
		var tracks = mb.GetTracks (new[] { Coffee, Guid.NewGuid (), BlueHour });
		Assert.Equal (new[] { Coffee, BlueHour }, tracks.Select (t => t.Id).OrderBy (id => id));
		var coffee = mb.GetTrack (Coffee);
		Assert.Equal ("The Quiet Room", coffee.Artist);
		// 187 s is 3:07.
		Assert.Equal (TimeSpan.FromSeconds (187), coffee.Duration);
		Assert.Null (mb.GetTrack (Guid.NewGuid ()));
	}

	[Fact]
	public void DirectoryItemsAndErrorStatusRaisedAsMediaBaseException ()
	{
		var mb = Client ();
		Assert.Contains ("Кафе", mb.GetDirectoryItems ("Tags"));
		// An unknown directory name comes back as an error status, which the client turns into a
		// MediaBaseException carrying DirectoryNotFound.
		var error = Assert.Throws<MediaBaseException> (() => mb.GetDirectoryItems ("Нет такого"));
		Assert.Equal (MediaBaseError.DirectoryNotFound, error.Error);
	}

	[Fact]
	public void DesignUtilsCreatesPlaylistEntryFromMediabaseTrackAndClonesIt ()
	{
		var mb = Client ();
		Guid first = Guid.NewGuid (), second = Guid.NewGuid ();
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			db.Bundles.Insert (first, "Медиабаза 1");
			db.Bundles.Insert (second, "Медиабаза 2");
			// The design takes the track's "artist - title" as its name and its URN from the track
			// GUID. A length of 3:25 is 205 s, which gives 205000 ms.
			var design = Utils.CheckAndCreateDesign (db, mb.GetTrack (Summer), first);
			Assert.Equal ("Ночные Огни - Летний вечер", design.TrackName);
			Assert.Equal (205000, design.DurationMs);
			Assert.Equal (Summer.ToString (), db.Designs.GetDesignsByBundle (first).Single ().URN);
			// The same track in another playlist reuses the design.
			var copy = Utils.CheckAndCreateDesign (db, mb.GetTrack (Summer), second);
			// Both playlists end up pointing at one design row.
			Assert.Equal (design.DesignID, copy.DesignID);
			Assert.Equal (design.DesignID, db.Designs.GetDesignsByBundle (second).Single ().DesignID);
		}
	}

	[Fact]
	public void DesignUtilsCreatesPlaylistEntryFromLocalFile ()
	{
		// The expected URN "jingles/tone.wav" is the file's path below this mediadata folder.
		var file = Path.Combine (TempDir (), "mediadata", "jingles", "tone.wav");
		Directory.CreateDirectory (Path.GetDirectoryName (file));
		// The local file holds exactly the bytes served for Coffee, so its checksum must equal the
		// Md5 the server reports for that track.
		File.WriteAllBytes (file, new System.Net.WebClient ().DownloadData (new Uri (FileDownloadUri, Coffee.ToString ())));
		var playlist = Guid.NewGuid ();
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			db.Bundles.Insert (playlist, "Файлы");
			var design = Utils.CheckAndCreateDesign (db, new Uri (file), playlist);
			Assert.Equal ("jingles/tone.wav", design.URN);
			Assert.Equal (Client ().GetTrack (Coffee).Md5, design.Checksum);
			Assert.Equal (1000, design.DurationMs);
			Assert.Equal ("tone.wav", db.Designs.GetDesignsByBundle (playlist).Single ().TrackName);
		}
	}

	[Fact]
	public void MediabaseReelBundleIsMadeOnceAndUnknownTrackRefused ()
	{
		var mb = Client ();
		DesignData design, again;
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			var reel = DesignUtils.ReelUtils.GetMediabaseBundle (db, mb, Advert.ToString (), "Скидки недели", out design);
			Assert.Equal (Advert.ToString (), design.URN);
			// A second call for the same track under a different name gives back the same bundle,
			// so the bundle is found by track rather than by name.
			Assert.Equal (reel.BundleID, DesignUtils.ReelUtils.GetMediabaseBundle (db, mb, Advert.ToString (), "Другое имя", out again).BundleID);
			// A track the server does not know raises ApplicationException rather than producing a
			// bundle.
			Assert.Throws<ApplicationException> (() => DesignUtils.ReelUtils.GetMediabaseBundle (db, mb, Guid.NewGuid ().ToString (), "Нет", out again));
		}
	}

	[Fact]
	public void BundleDownloaderFetchesFilesAndSkipsMissingOne ()
	{
		var dir = TempDir ();
		// The list mixes in a duplicate name, a track the server lacks and a design with no name,
		// to cover each naming and skip rule at once.
		var designs = new[] {
			new DesignData { URN = Summer.ToString (), TrackName = "Ночные Огни - Летний вечер" },
			new DesignData { URN = Guid.NewGuid ().ToString (), TrackName = "Пропавший" },
			new DesignData { URN = Summer.ToString (), TrackName = "Ночные Огни - Летний вечер" },
			// A local file's design without a name is saved under its URN.
			new DesignData { URN = Coffee.ToString () },
		};
		var messages = new List<string> ();
		var downloader = new BundleDownloader.BundleDownloader (designs, FileDownloadUri, dir);
		downloader.MessageChanged += (s, e) => messages.Add (e.Message);
		// A null result means no error stopped the run; the missing track was skipped.
		Assert.Null (downloader.Start ());
		// One message per design, four in all, the skipped one included.
		Assert.Equal (4, messages.Count);
		var files = Directory.GetFiles (dir).Select (Path.GetFileName).OrderBy (f => f, StringComparer.Ordinal);
		// Ordinal sort puts the GUID-named file first. The second copy of a name gets "_1", and
		// the missing track leaves no file.
		Assert.Equal (new[] { Coffee + ".m4a", "Ночные Огни - Летний вечер.m4a", "Ночные Огни - Летний вечер_1.m4a" }, files);
		Assert.Equal (Client ().GetTrack (Coffee).FileSize, new FileInfo (Path.Combine (dir, Coffee + ".m4a")).Length);
	}

	[Fact]
	public void BundleDownloaderStopsAndReturnsErrorWhenServerIsUnreachable ()
	{
		var designs = new[] { new DesignData { URN = Summer.ToString (), TrackName = "a" }, new DesignData { URN = Coffee.ToString (), TrackName = "b" } };
		var messages = new List<string> ();
		var downloader = new BundleDownloader.BundleDownloader (designs, new Uri ("http://127.0.0.1:1/files/"), TempDir ());
		downloader.MessageChanged += (s, e) => messages.Add (e.Message);
		// The failure is returned, not thrown. A single message shows the run stopped at the first
		// design.
		Assert.IsType<System.Net.WebException> (downloader.Start ());
		Assert.Single (messages);
	}

	[Fact]
	public void SyncFilterCriteriaCopiesOnlySetFieldsAndNotPaging ()
	{
		var to = new FilterCriteria { Artist = "Старый", Genre = "Рок", EndYear = 2000, Count = 5 };
		var from = new FilterCriteria { Genre = "Jazz", BeginYear = 1990, Offset = 10, Count = 50, IsVideo = true };
		// Only fields set on from are copied: Genre and BeginYear. Artist and EndYear keep their
		// values, while from's Offset 10, Count 50 and IsVideo are ignored.
		to.SyncFilterCriteria (from);
		Assert.Equal ("Старый", to.Artist);
		Assert.Equal ("Jazz", to.Genre);
		Assert.Equal (1990, to.BeginYear);
		Assert.Equal (2000, to.EndYear);
		Assert.Equal (0, to.Offset);
		Assert.Equal (5, to.Count);
		Assert.False (to.IsVideo);
	}

	[Fact]
	public void CommanderEntriesMatchByTrackAndFlags ()
	{
		var a = new TrackInfo { Title = "Skyline", Artist = "Marta Lind" };
		var sameSong = new TrackInfo { Title = "Skyline", Artist = "Marta Lind" };
		var commander = new TrackInfoCommanderDecoratorComparer ();
		var entry = new TrackInfoCommanderDecorator (a, DateTime.Today);
		// Equal despite different dates, so the date is not compared.
		Assert.True (commander.Equals (entry, new TrackInfoCommanderDecorator (a, DateTime.Today.AddDays (-1))));
		// An equal-valued but separate TrackInfo is unequal, so tracks are matched by reference.
		Assert.False (commander.Equals (entry, new TrackInfoCommanderDecorator (sameSong, DateTime.Today)));
		Assert.False (commander.Equals (entry, new TrackInfoCommanderDecorator (a, DateTime.Today) { Checked = true }));
	}
}
