using System;
using System.Collections.Generic;
using System.Linq;
using CMSMySQLLayer;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using DbLayer.DTO.Playlists;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 004 against the private MariaDB (port 33061): migration, the repositories the console's jobs use,
	/// and the login lookup.
	/// </summary>
	public class DatabaseTests
	{
		private const string SystemClaim = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system";
		private const string RoleClaim = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role";

		// Job 1: an empty CMSos reaches the last version; a second Migrate changes nothing.
		[Fact]
		public void Migrate_TakesEmptyDatabaseToLastVersion_AndRerunIsNoOp()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				new DbMigration(db).Migrate();
				Assert.Equal("78", TestDb.Scalar("SELECT value FROM metadata WHERE name='Schema.Version'"));
				Assert.Equal(5L, TestDb.Scalar("SELECT COUNT(*) FROM copyright_types"));
				Assert.Equal(new[] { 0, 1, 2, 3, 4 }, db.DbPlayerServiceState.GetAvailablePlayerServiceStates().OrderBy(x => x).ToArray());
			}
		}

		private static UserAccount NewUser(string login, string password, Guid clientId, string role)
		{
			var id = Guid.NewGuid();
			return new UserAccount
			{
				Id = id,
				ClientId = clientId,
				Login = login,
				Name = "Пользователь " + login,
				Password = password,
				UserClaims = new[]
				{
					new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = SystemClaim, Value = "Desktop" },
					new UserClaim { Id = Guid.NewGuid(), UserId = id, Type = RoleClaim, Value = role },
				}
			};
		}

		// Job 2: the login lookup matches login and password exactly (case-sensitive) and brings the claims.
		[Fact]
		public void LoginLookup_RightPasswordFindsUserWithClaims_WrongOrOtherCaseFindsNothing()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var accounts = new DbUserAccounts(db);
				accounts.InsertUserAccount(NewUser("operator1", "Secret123", Guid.Empty, "Operator"));

				var found = accounts.GetUserAccount("operator1", "Secret123");
				Assert.NotNull(found);
				Assert.Equal("Пользователь operator1", found.Name);
				Assert.Contains(found.UserClaims, c => c.Type == SystemClaim && c.Value == "Desktop");
				Assert.Contains(found.UserClaims, c => c.Type == RoleClaim && c.Value == "Operator");

				Assert.Null(accounts.GetUserAccount("operator1", "secret123"));
				Assert.Null(accounts.GetUserAccount("Operator1", "Secret123"));
				Assert.Null(accounts.GetUserAccount("nobody", "Secret123"));
			}
		}

		// Job 13: register, list by client, edit with and without a new password, delete (claims go too).
		[Fact]
		public void UserAccounts_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var accounts = new DbUserAccounts(db);
				var clientId = Guid.NewGuid();
				var user = NewUser("editor1", "Passw0rd1", clientId, "MusicEditor");
				accounts.InsertUserAccount(user);
				Assert.Equal(new[] { "editor1" }, accounts.GetUserAccounts(clientId).Select(u => u.Login).ToArray());

				user.Login = "editor2";
				user.Password = "Ignored99";
				accounts.UpdateUserAccount(user, false);
				Assert.NotNull(accounts.GetUserAccount("editor2", "Passw0rd1"));

				user.Password = "NewPassw0rd";
				accounts.UpdateUserAccount(user, true);
				Assert.Null(accounts.GetUserAccount("editor2", "Passw0rd1"));
				Assert.NotNull(accounts.GetUserAccount(user.Id, "NewPassw0rd"));

				accounts.DeleteUserAccount(user.Id);
				Assert.Null(accounts.GetUserAccount(user.Id));
				Assert.Equal(0L, TestDb.Scalar("SELECT COUNT(*) FROM userclaims WHERE UserId=@p0", user.Id.ToString()));
			}
		}

		// Job 14: the journal counts and pages events by time range and by source.
		[Fact]
		public void UserEventLogs_InsertCountAndPage()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var logs = db.UserEventLogs;
				var t0 = new DateTime(2030, 1, 1, 12, 0, 0, DateTimeKind.Utc);
				for (int i = 0; i < 5; i++)
				{
					logs.InsertUserEventLog(new UserEventLog
					{
						UserAccountId = Guid.NewGuid(), UserAccountLogin = "admin", ClientName = "Клиент",
						EventSourceId = i % 2, Message = "Событие " + i, CreatedTimeUtc = t0.AddMinutes(i)
					});
				}
				var from = t0.AddSeconds(-1);
				var to = t0.AddHours(1);
				Assert.Equal(5L, logs.GetCountUserEventLogs(from, to));
				Assert.Equal(2L, logs.GetCountUserEventLogs(1, from, to));
				Assert.Equal(new[] { "Событие 2", "Событие 3" }, logs.GetUserEventLogs(from, to, 2, 2).Select(e => e.Message).ToArray());
				Assert.Equal(new[] { "Событие 3" }, logs.GetUserEventLogs(1, from, to, 1, 10).Select(e => e.Message).ToArray());
			}
		}

		// Jobs 3 and 4: groups in the points tree: add, rename, move, delete.
		[Fact]
		public void PointsTree_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var tree = db.PointsTree;
				Guid root = Guid.NewGuid(), a = Guid.NewGuid(), b = Guid.NewGuid();
				tree.Insert(root, Guid.Empty, "Корень");
				tree.Insert(a, root, "Группа А");
				tree.Insert(b, root, "Группа Б");
				Assert.Equal(new[] { "Группа А", "Группа Б" }, tree.GetLayers(root).Select(p => p.name).OrderBy(n => n).ToArray());

				tree.UpdateName(a, "Группа А2");
				tree.MovePoint(b, a);
				Assert.Equal(a, tree.GetParentId(b));
				Assert.Equal(new[] { b }, tree.GetChildren(a).ToArray());
				Assert.Equal("Группа А2", tree.GetAll().Single(p => p.point == a).name);

				tree.Delete(b);
				Assert.Empty(tree.GetChildren(a));
				Assert.Throws<ArgumentOutOfRangeException>(() => tree.Insert(Guid.Empty, root, "Пусто"));
			}
		}

		// Job 4: a player: register, rename, move into a group, delete to the trash, restore, delete for good.
		[Fact]
		public void Players_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var players = db.Players;
				var group = Guid.NewGuid();
				db.PointsTree.Insert(group, Guid.Empty, "Магазины");
				var pid = Guid.NewGuid();
				players.InsertNewPlayer(pid, "1.0", "HW-1", "00:11:22:33:44:55");
				Assert.Equal(new[] { 0, 1, 100, 101 }, players.GetZones(pid).Select(z => z.Z).OrderBy(z => z).ToArray());

				players.UpdatePlayerName(pid, "Касса 1");
				players.MovePlayer(pid, group, null);
				var info = players.GetChildrenPlayers(group).Single();
				Assert.Equal("Касса 1", info.Name);
				Assert.Equal(1, info.State);

				players.Delete(pid);
				Assert.Equal(0, players.GetPlayerAttributes(pid).State);
				players.Restore(pid);
				Assert.Equal(1, players.GetPlayerAttributes(pid).State);

				players.RealDelete(pid);
				Assert.Empty(players.GetChildrenPlayers(group));
			}
		}

		// Job 6: player notes (add, exists, edit, delete), address and licence of a player.
		[Fact]
		public void PlayerCard_NotesAddressLicence_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var players = db.Players;
				var pid = Guid.NewGuid();
				players.InsertNewPlayer(pid, "1.0", "HW-2", "MAC-2");
				var user = NewUser("noter", "Noter1234", Guid.Empty, "SuperAdmin");
				new DbUserAccounts(db).InsertUserAccount(user);

				var note = new PlayerNote { Id = Guid.NewGuid(), PlayerId = pid, UserId = user.Id, Text = "Первая", CreatedTimeUtc = new DateTime(2030, 1, 1) };
				Assert.False(players.PlayerNoteExists(note.Id));
				players.UpdatePlayerNote(note);
				Assert.True(players.PlayerNoteExists(note.Id));
				note.Text = "Исправлено";
				players.UpdatePlayerNote(note);
				var stored = players.GetPlayerNotes(pid).Single();
				Assert.Equal("Исправлено", stored.Text);
				Assert.Equal("noter", stored.UserLogin);
				players.DeletePlayerNote(note);
				Assert.Empty(players.GetPlayerNotes(pid));

				players.UpdatePlayerAddress(pid, "ТЦ", "Москва, ул. Ленина, 1", "12", "Иван", "i@example.org", "+7 900", 55.75, 37.61);
				players.GetPlayerAddress(pid, out var place, out var address, out var room, out var name, out var email, out var phone, out var lat, out var lon);
				Assert.Equal(new[] { "ТЦ", "Москва, ул. Ленина, 1", "12", "Иван", "i@example.org", "+7 900" }, new[] { place, address, room, name, email, phone });
				Assert.Equal(55.75, lat);
				Assert.Equal(37.61, lon);

				var key = Guid.NewGuid().ToString();
				players.UpdatePlayerLicense(pid, "ООО Ромашка", "r@example.org", key, 12, 100, 200, 300, true);
				players.GetPlayerLicense(pid, out var lname, out var lemail, out var lkey, out var months, out var created, out var renewed, out var expires, out var active);
				Assert.Equal(new object[] { "ООО Ромашка", "r@example.org", key, 12, 100L, 200L, 300L, true },
					new object[] { lname, lemail, lkey, months, created, renewed, expires, active });
				Assert.Equal(pid, players.GetPlayerByLicense(Guid.Parse(key)));
			}
		}

		// Job 7: volumes, fades and limits of a player.
		[Fact]
		public void PlayerSettings_VolumesFadesLimits_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var players = db.Players;
				var pid = Guid.NewGuid();
				players.InsertNewPlayer(pid, "1.0", "HW-3", "MAC-3");

				players.UpdatePlayerVolume(pid, 10, 20, 30, 40);
				players.GetPlayerVolume(pid, out var main, out var reel, out var video, out var videoReel);
				Assert.Equal(new[] { 10, 20, 30, 40 }, new[] { main, reel, video, videoReel });

				players.UpdatePlayerFade(pid, new FadeParams { FadeIn = 1, FadeOut = 2, FadeCross = 3, BgFadeIn = 4, BgFadeOut = 5 });
				var zone = players.GetZones(pid).Single(z => z.Z == 0).Fade;
				Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { zone.FadeIn, zone.FadeOut, zone.FadeCross, zone.BgFadeIn, zone.BgFadeOut });

				var limits = new PlayerLimits { PlayerID = pid, LimitsEnabled = true, TimeFrom = TimeSpan.FromHours(9), TimeTo = TimeSpan.FromHours(18), DaysOfWeekMask = 31, DayLimit = 100, WeekLimit = 500, MonthLimit = 2000 };
				players.UpdateLimits(pid, limits);
				var read = players.GetLimits(pid);
				Assert.True(read.LimitsEnabled);
				Assert.Equal(new object[] { TimeSpan.FromHours(9), TimeSpan.FromHours(18), 31, 100L, 500L, 2000L },
					new object[] { read.TimeFrom, read.TimeTo, read.DaysOfWeekMask, read.DayLimit, read.WeekLimit, read.MonthLimit });
			}
		}

		// Jobs 5 and 13: clients: add, read, edit, disable, delete; new clients get a home group id.
		[Fact]
		public void Clients_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var clients = db.Clients;
				var id = Guid.NewGuid();
				clients.Insert(id, "Ромашка", true);
				var client = clients.GetClient(id);
				Assert.Equal("Ромашка", client.DisplayName);
				Assert.True(client.ReelAutoconfirm);
				Assert.False(client.Disabled);
				Assert.IsType<Guid>(TestDb.Scalar("SELECT HomeGroupId FROM Clients WHERE ClientID=@p0", id.ToString()));

				clients.UpdateClient(id, "Ромашка 2", true, false);
				client = clients.GetClients().Single(c => c.ClientID == id);
				Assert.Equal("Ромашка 2", client.DisplayName);
				Assert.True(client.Disabled);
				Assert.False(client.ReelAutoconfirm);

				clients.DeleteClient(id);
				Assert.Null(clients.GetClient(id));
			}
		}

		// Job 11: playlists: add, settings (a new playlist has settings to open), rename, archive, delete.
		[Fact]
		public void Bundles_RoundTripWithSettings()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var bundles = db.Bundles;
				var id = Guid.NewGuid();
				bundles.Insert(id, "Утро");
				Assert.Contains(bundles.GetBundles(), b => b.BundleID == id && b.Name == "Утро");

				var settings = bundles.GetBundleSettings(id);
				Assert.NotNull(settings);
				settings.UpdatePeriod = BundleUpdatePeriods.Quarter;
				settings.UpdatesVolume = 15;
				settings.Tags = new List<string> { "rock", "pop" };
				settings.Notes = "Заметка";
				bundles.SetBundleSettings(settings);
				settings = bundles.GetBundleSettings(id);
				Assert.Equal(BundleUpdatePeriods.Quarter, settings.UpdatePeriod);
				Assert.Equal(15u, settings.UpdatesVolume);
				Assert.Equal(new[] { "rock", "pop" }, settings.Tags);
				Assert.Equal("Заметка", settings.Notes);

				bundles.UpdateName(id, "Вечер");
				bundles.UpdateArchive(id, true);
				var bundle = bundles.GetBundle(id);
				Assert.Equal("Вечер", bundle.Name);
				Assert.True(bundle.Archived);

				bundles.Delete(id);
				Assert.Null(bundles.GetBundle(id));
			}
		}

		// Job 11: tracks of a playlist: add, reorder, read back in order, delete.
		[Fact]
		public void Designs_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var bid = Guid.NewGuid();
				db.Bundles.Insert(bid, "Треки");
				var designs = db.Designs;
				var first = new DesignData { DesignID = Guid.NewGuid(), BundleID = bid, BundleOrder = 0, URN = Guid.NewGuid().ToString(), DurationMs = 1000, Checksum = "c1", TrackName = "Раз" };
				var second = new DesignData { DesignID = Guid.NewGuid(), BundleID = bid, BundleOrder = 1, URN = Guid.NewGuid().ToString(), DurationMs = 2000, Checksum = "c2", TrackName = "Два" };
				designs.Insert(first);
				designs.BatchInsert(new[] { second });

				first.BundleOrder = 1;
				second.BundleOrder = 0;
				designs.UpdateOrder(new List<DesignData> { first, second });
				Assert.Equal(new[] { "Два", "Раз" }, designs.GetDesignsByBundle(bid).OrderBy(d => d.BundleOrder).Select(d => d.TrackName).ToArray());
				Assert.Equal("Раз", designs.GetDesignByURN(first.URN).TrackName);

				designs.DeleteDesign(first);
				Assert.Equal(new[] { second.DesignID }, designs.GetDesignsByBundle(bid).Select(d => d.DesignID).ToArray());
			}
		}

		// Jobs 8 and 10: a player's programme: playlists in the timesheet and the tracks the player gets.
		[Fact]
		public void PlaylistExt_RoundTrip_AndDesignsByPlayer()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var pid = Guid.NewGuid();
				db.Players.InsertNewPlayer(pid, "1.0", "HW-4", "MAC-4");
				var bid = Guid.NewGuid();
				db.Bundles.Insert(bid, "Днём");
				db.Designs.Insert(new DesignData { DesignID = Guid.NewGuid(), BundleID = bid, URN = Guid.NewGuid().ToString(), DurationMs = 3000, TrackName = "Песня" });

				var playlist = new PlaylistData { PlaylistID = Guid.NewGuid(), PlayerID = pid, BundleID = bid, Start = 1, End = 4000000000, StartTimeS = 3600, EndTimeS = 7200, Shuffle = true, WeekDays = DaysOfTheWeek.Mon | DaysOfTheWeek.Fri, Percent = 40 };
				db.PlaylistExt.Update(playlist);
				var read = db.PlaylistExt.GetPlaylistByPlayer(pid).Single();
				Assert.Equal(new object[] { bid, 3600, 7200, true, DaysOfTheWeek.Monday | DaysOfTheWeek.Friday, 40, "Днём" },
					new object[] { read.BundleID, read.StartTimeS, read.EndTimeS, read.Shuffle, read.WeekDays, read.Percent, read.Name });

				var zone = db.Players.GetZones(pid).Single(z => z.Z == 0).ZoneID;
				var loop = new ZoneLoop { ZoneLoopID = Guid.NewGuid(), ZoneID = zone, Start = 0, End = 4000000000, LengthS = 60 };
				db.ZoneLoops.Insert(loop);
				db.ZoneLoopSpots.Insert(new ZoneLoopSpot { ZoneLoopSpotID = Guid.NewGuid(), ZoneLoopID = loop.ZoneLoopID, BundleID = bid, End = 4000000000, WeekDays = 127 });
				Assert.Equal(new[] { "Песня" }, db.Designs.GetDesignsDataByPlayer(pid).Select(d => d.TrackName).ToArray());
				Assert.Single(db.Designs.GetDesignsByPlayer(pid));

				db.PlaylistExt.DeleteForPlayer(pid);
				Assert.Empty(db.PlaylistExt.GetPlaylistByPlayer(pid));
			}
		}

		// Jobs 9 and 10: reels of a player: add, edit, read, copy to another player, delete.
		[Fact]
		public void Reels_RoundTripAndCopy()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid source = Guid.NewGuid(), target = Guid.NewGuid(), bid = Guid.NewGuid();
				db.Players.InsertNewPlayer(source, "1.0", "HW-5", "MAC-5");
				db.Players.InsertNewPlayer(target, "1.0", "HW-6", "MAC-6");
				db.Bundles.InsertReel(bid, "Ролик");
				db.Designs.Insert(new DesignData { DesignID = Guid.NewGuid(), BundleID = bid, URN = Guid.NewGuid().ToString(), DurationMs = 15000, TrackName = "Акция" });

				var reel = new ReelRecordData { ReelRecordID = Guid.NewGuid(), BundleID = bid, PlayerID = source, Start = 1, End = 4000000000, StartTimeS = 0, EndTimeS = 86400, Weekdays = 127, PlayOrder = 1, Min5Mask = 3 };
				db.Reels.Insert(reel);
				reel.EndTimeS = 43200;
				db.Reels.Update(reel);
				var read = db.Reels.GetReelRecordsByPlayer(source).Single();
				Assert.Equal(new object[] { "Ролик", 43200, 127, 15000L }, new object[] { read.Name, read.EndTimeS, read.Weekdays, read.DurationMs });

				db.Reels.CopyFromPlayer(target, source);
				Assert.Equal(bid, db.Reels.GetReelRecords(target, bid).Single().BundleID);

				db.Reels.Delete(reel.ReelRecordID);
				Assert.Empty(db.Reels.GetReelRecordsByPlayer(source));
			}
		}

		// Jobs 8 and 10: the music schedule of a zone: loops with spots, copied to another zone, deleted.
		[Fact]
		public void ZoneLoops_RoundTripAndCopy()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid first = Guid.NewGuid(), second = Guid.NewGuid(), bid = Guid.NewGuid();
				db.Players.InsertNewPlayer(first, "1.0", "HW-7", "MAC-7");
				db.Players.InsertNewPlayer(second, "1.0", "HW-8", "MAC-8");
				db.Bundles.Insert(bid, "Фон");
				var zone1 = db.Players.GetZones(first).Single(z => z.Z == 0).ZoneID;
				var zone2 = db.Players.GetZones(second).Single(z => z.Z == 0).ZoneID;

				var loop = new ZoneLoop { ZoneLoopID = Guid.NewGuid(), ZoneID = zone1, Start = 10, End = 4000000000, LengthS = 600, FixedSpots = true };
				db.ZoneLoops.Insert(loop);
				db.ZoneLoopSpots.Insert(new ZoneLoopSpot { ZoneLoopSpotID = Guid.NewGuid(), ZoneLoopID = loop.ZoneLoopID, BundleID = bid, LengthS = 30, End = 4000000000, WeekDays = 127, Order = 2 });
				var read = db.ZoneLoops.GetZoneLoops(first).Single();
				Assert.Equal(new object[] { zone1, 10L, 600, true }, new object[] { read.ZoneID, read.Start, read.LengthS, read.FixedSpots });
				Assert.Equal(bid, db.ZoneLoopSpots.GetZoneLoopSpots(loop.ZoneLoopID).Single().BundleID);

				db.ZoneLoops.CopyFromZone(zone2, zone1);
				var copy = db.ZoneLoops.GetZoneLoops(second).Single();
				Assert.NotEqual(loop.ZoneLoopID, copy.ZoneLoopID);
				Assert.Equal(bid, db.ZoneLoopSpots.GetZoneLoopSpots(copy.ZoneLoopID).Single().BundleID);

				db.ZoneLoops.DeleteForZone(zone1);
				Assert.Empty(db.ZoneLoops.GetZoneLoops(first));
			}
		}

		// Jobs 6 and 16: a player's service state and its work log for a date range.
		[Fact]
		public void ServiceStateAndEventLog_RoundTrip()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var pid = Guid.NewGuid();
				db.Players.InsertNewPlayer(pid, "1.0", "HW-9", "MAC-9");
				Assert.Null(db.DbPlayerServiceState.GetPlayerServiceState(pid));
				db.DbPlayerServiceState.SetPlayerServiceState(pid, 2);
				db.DbPlayerServiceState.SetPlayerServiceState(pid, 1);
				Assert.Equal(1, db.DbPlayerServiceState.GetPlayerServiceState(pid).StateId);

				var source = new EventSource { SourceID = Guid.NewGuid(), Name = "Загрузчик" };
				db.EventLog.InsertSources(new[] { source });
				var day = new DateTime(2030, 3, 10, 0, 0, 0, DateTimeKind.Utc);
				long at(int days) => (long)(day.AddDays(days) - new DateTime(1970, 1, 1)).TotalSeconds + 3600;
				db.EventLog.Insert(pid, new[]
				{
					new EventLog { EventID = Guid.NewGuid(), SourceID = source.SourceID, Level = 2, Data = "вчера", LoggedUtc = at(-1) },
					new EventLog { EventID = Guid.NewGuid(), SourceID = source.SourceID, Level = 3, Data = "сегодня", LoggedUtc = at(0) },
				});
				Assert.Equal(new[] { "сегодня" }, db.EventLog.GetPlayLogDataRange(pid, day, day).Select(e => e.Data).ToArray());
				Assert.Equal(at(0), db.EventLog.GetLastEventTime(pid));
			}
		}

		// Job 9: client reel requests written by the web side are read with their players and schedule;
		// marking one handled stores its status.
		[Fact]
		public void Requests_ReadAndUpdateStatus()
		{
			using (var db = TestDb.Open())
			{
				Guid rid = Guid.NewGuid(), pid = Guid.NewGuid();
				TestDb.Scalar("INSERT INTO requests (RequestID, URI, Remarks, Name) VALUES (@p0, 'urn:1', 'Срочно', 'Заявка')", rid.ToString());
				TestDb.Scalar("INSERT INTO requestsplayers (RequestID, PlayerID) VALUES (@p0, @p1)", rid.ToString(), pid.ToString());
				TestDb.Scalar("INSERT INTO requestsreels (RequestReelID, RequestID, StartTimeS, EndTimeS, WeekDays) VALUES (UUID(), @p0, 60, 120, 5)", rid.ToString());

				var request = db.Requests.GetRequests(pid).Single();
				Assert.Equal("Заявка", request.Name);
				Assert.Equal(new[] { pid }, db.Requests.GetPlayers(rid).ToArray());
				Assert.Equal(120, db.Requests.GetSchedule(rid).Single().EndTimeS);

				db.Requests.UpdateReqStatus(request, true);
				Assert.Equal(1, TestDb.Scalar("SELECT Status FROM requests WHERE RequestID=@p0", rid.ToString()));
			}
		}
	}
}
