using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DbLayer.Interface;
using FreshCrmData;
using GMap.NET.GtkSharp;
using Gtk;
using TorroRen.CMS;
using Xunit;
using static TorroRen.Tests.Widgets;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024 player card, address tab: CRM company picker (013 over the CRM stand-in, 127.0.0.1:18083),
	/// coordinates from the address (014 over the geocoding stand-in, 127.0.0.1:18084), map and saved address.
	/// </summary>
	public class AddressTests
	{
		private static readonly Type AppCms = typeof(PlayerWidget).Assembly.GetType("TorroRen.CMS.AppCMS");

		/// <summary>
		/// The CRM and geocoder AppCMS sets up at start, a player named <paramref name="name"/> and its card
		/// on the address tab with the companies refreshed by the tab's "Обновить".
		/// </summary>
		private static PlayerWidget OpenAddressTab(IDatabase db, string name, out Guid pid)
		{
			Application.Init();
			AppCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
			AppCms.GetField("_bm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new BundleManager());
			AppCms.GetProperty("CrmDataProvider").SetValue(null, new FreshCrmDataProvider("cms", "cms", "http://127.0.0.1:18083/api/"));
			var companies = new ListStore(typeof(string));
			companies.SetSortColumnId(0, SortType.Ascending);
			AppCms.GetProperty("CompaniesList").SetValue(null, companies);
			AppCms.GetProperty("Geocoder").SetValue(null, GeoProviderBase.Geocoder.Instance);
			var id = pid = Guid.NewGuid();
			db.Players.InsertNewPlayer(pid, "1.0", "HW-" + pid, "MAC-" + pid);
			db.Players.UpdatePlayerName(pid, name);

			var widget = new PlayerWidget(new PointTreeNode(db.Players.GetAllPlayers().Single(p => p.PlayerID == id)));
			Find<Notebook>(widget, "PlayerPlaylist").Page = 1;
			Find<Button>(widget, "btnRefreshCompanies").Click();
			for (int i = 0; i < 100 && companies.IterNChildren() < 5; i++)
			{
				Thread.Sleep(50);
				while (Application.EventsPending())
					Application.RunIteration();
			}
			return widget;
		}

		/// <summary>Picks the company as a user does, from the combo's list.</summary>
		private static void Pick(PlayerWidget widget, string company)
		{
			var combo = Find<ComboBoxEntry>(widget, "comboCompany");
			var names = Enumerable.Range(0, combo.Model.IterNChildren())
				.Select(i => { TreeIter it; combo.Model.IterNthChild(out it, i); return (string)combo.Model.GetValue(it, 0); })
				.ToList();
			combo.Active = names.IndexOf(company);
		}

		// Picking a company fills the address and contacts, geocoding sets the coordinates and the
		// map position, and Save stores the address with the coordinates.
		[Fact]
		public void PickCompany_Geocode_Save_StoresAddressWithCoordinates()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var widget = OpenAddressTab(db, "Кофейня «Зерно»", out pid);
				Pick(widget, "Кофейня «Зерно»");
				Find<Button>(widget, "buttonGetCoordinatesFromAddress").Click();
				var position = Find<GMapControl>(widget, "GeoMap").Position;
				((Gtk.Action)typeof(PlayerWidget).GetField("saveAddressAction", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(widget)).Activate();
				widget.Destroy();

				Assert.Equal(55.75772, position.Lat, 5);
				Assert.Equal(37.613384, position.Lng, 5);
				string place, address, room, name, email, phone;
				double lat, lon;
				db.Players.GetPlayerAddress(pid, out place, out address, out room, out name, out email, out phone, out lat, out lon);
				Assert.Equal(new[] { "Кофейня «Зерно»", "ул. Тверская, 7", "Анна Смирнова, Олег Иванов", "anna@zerno.example", "+7 495 123-45-67" },
					new[] { place, address, name, email, phone });
				Assert.Equal(55.75772, lat, 5);
				Assert.Equal(37.613384, lon, 5);
			}
		}

		// Coordinates typed by hand are the ones saved with the address; a company field left empty renames
		// nothing.
		[Fact]
		public void TypedCoordinates_SavedWithAddress_EmptyCompanyKeepsName()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var name = "Точка " + Guid.NewGuid().ToString("N").Substring(0, 6);
				var widget = OpenAddressTab(db, name, out pid);
				Find<ComboBoxEntry>(widget, "comboCompany").Entry.Text = "";
				Find<Entry>(widget, "entryLatitude").Text = "59.93863";
				Find<Entry>(widget, "entryLongitude").Text = "30.31413";
				var boxes = GLib.Timeout.Add(50, () =>
				{
					foreach (var box in Gtk.Window.ListToplevels().OfType<MessageDialog>().Where(w => w.Visible))
						box.Respond(ResponseType.Close);
					return true;
				});
				((Gtk.Action)typeof(PlayerWidget).GetField("saveAddressAction", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(widget)).Activate();
				GLib.Source.Remove(boxes);
				widget.Destroy();

				string place, address, room, contact, email, phone;
				double lat, lon;
				db.Players.GetPlayerAddress(pid, out place, out address, out room, out contact, out email, out phone, out lat, out lon);
				Assert.Equal(new[] { 59.93863, 30.31413 }, new[] { lat, lon });
				Assert.Equal(name, db.Players.GetAllPlayers().Single(p => p.PlayerID == pid).Name);
			}
		}

		// A name repeated in the CRM is listed with "_ID:n": picking it fills that company, and the place name
		// drops the suffix.
		[Fact]
		public void PickDuplicateName_FillsCompanyOfThatId()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var widget = OpenAddressTab(db, "Точка " + Guid.NewGuid().ToString("N").Substring(0, 6), out pid);
				Pick(widget, "Фитнес-клуб «Атлет»_ID:12");
				var place = Find<Entry>(widget, "PlayerPlaceNameEntry").Text;
				var address = Find<TextView>(widget, "AddressText").Buffer.Text;
				var email = Find<Entry>(widget, "ContactEMailEntry").Text;
				widget.Destroy();

				Assert.Equal(new[] { "Фитнес-клуб «Атлет»", "ул. Ленина, 5", "kazan@atlet.example" }, new[] { place, address, email });
			}
		}

		// A CRM base URL written without the trailing slash still reaches {base}/companies.
		[Fact]
		public void CrmBaseUrlWithoutTrailingSlash_ReadsCompanies()
		{
			var crm = new FreshCrmDataProvider("cms", "cms", "http://127.0.0.1:18083/api");
			crm.Refresh();
			Assert.Equal(5, crm.Companies.Count());
		}
	}
}
