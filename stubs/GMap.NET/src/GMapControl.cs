// Stand-in for GMap.NET.GtkSharp (GMapControl, GMapOverlay, markers) used by TorroRen.CMS (PlayerWidget): a plain
// GTK# 2 drawing area that shows the map centre and the markers' coordinates instead of map tiles.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GMap.NET.GtkSharp.Markers;
using GMap.NET.MapProviders;

namespace GMap.NET.GtkSharp
{
	public abstract class GMapMarker
	{
		protected GMapMarker(PointLatLng position)
		{
			Position = position;
		}

		public PointLatLng Position { get; set; }
	}

	public class GMapOverlay
	{
		public GMapOverlay() : this(string.Empty)
		{
		}

		public GMapOverlay(string id)
		{
			Id = id;
			Markers = new ObservableCollection<GMapMarker>();
		}

		public string Id { get; private set; }

		public ObservableCollection<GMapMarker> Markers { get; private set; }

		internal GMapControl Control { get; set; }
	}

	public class GMapControl : Gtk.DrawingArea
	{
		private PointLatLng _position;
		private double _zoom;

		public GMapControl()
		{
			Overlays = new OverlayCollection(this);
			MapProvider = GMapProviders.EmptyProvider;
			SetSizeRequest(200, 150);
		}

		public GMapProvider MapProvider { get; set; }

		public GMaps Manager => GMaps.Instance;

		public PointLatLng Position
		{
			get { return _position; }
			set
			{
				_position = value;
				QueueDraw();
			}
		}

		public int MinZoom { get; set; }

		public int MaxZoom { get; set; }

		/// <summary>
		/// Zoom is stored as given here, not held between MinZoom and MaxZoom as the library's
		/// control does.
		/// </summary>
		public double Zoom
		{
			get { return _zoom; }
			set
			{
				_zoom = value;
				QueueDraw();
			}
		}

		public bool CanDragMap { get; set; }

		public bool MarkersEnabled { get; set; }

		public int DragButton { get; set; }

		public bool MouseWheelZoomEnabled { get; set; }

		public bool ShowTileGridLines { get; set; }

		public bool GrayScaleMode { get; set; }

		public bool NegativeMode { get; set; }

		public bool HasFrame { get; set; }

		/// <summary>
		/// Bearing, like CanDragMap, MouseWheelZoomEnabled, ShowTileGridLines, GrayScaleMode and
		/// NegativeMode, is only stored in this stub, while the library's control uses these to
		/// rotate, move and render the map.
		/// </summary>
		public float Bearing { get; set; }

		public bool RoutesEnabled { get; set; }

		public bool PolygonsEnabled { get; set; }

		public Collection<GMapOverlay> Overlays { get; private set; }

		protected override bool OnExposeEvent(Gdk.EventExpose evnt)
		{
			Gdk.Window win = GdkWindow;
			int width, height;
			win.GetSize(out width, out height);
			win.DrawRectangle(Style.BaseGC(Gtk.StateType.Normal), true, 0, 0, width, height);
			win.DrawRectangle(Style.DarkGC(Gtk.StateType.Normal), false, 0, 0, width - 1, height - 1);

			var lines = new List<string> { "Центр: " + _position + " (масштаб " + _zoom + ")" };
			if (MarkersEnabled)
			{
				foreach (GMapOverlay overlay in Overlays)
				{
					foreach (GMapMarker marker in overlay.Markers)
					{
						lines.Add("Метка: " + marker.Position);
						if (marker.Position.Lat == _position.Lat && marker.Position.Lng == _position.Lng)
						{
							// The marker at the centre is drawn as a pin in the middle of the area.
							Gdk.GC gc = Style.TextGC(Gtk.StateType.Normal);
							win.DrawArc(gc, true, width / 2 - 5, height / 2 - 15, 10, 10, 0, 360 * 64);
							win.DrawLine(gc, width / 2, height / 2 - 5, width / 2, height / 2 + 5);
						}
					}
				}
			}

			using (var layout = CreatePangoLayout(string.Join("\n", lines)))
			{
				win.DrawLayout(Style.TextGC(Gtk.StateType.Normal), 6, 6, layout);
			}

			return true;
		}

		private class OverlayCollection : Collection<GMapOverlay>
		{
			private readonly GMapControl _owner;

			public OverlayCollection(GMapControl owner)
			{
				_owner = owner;
			}

			protected override void InsertItem(int index, GMapOverlay item)
			{
				base.InsertItem(index, item);
				item.Control = _owner;
				item.Markers.CollectionChanged += (s, e) => _owner.QueueDraw();
				_owner.QueueDraw();
			}
		}
	}
}

namespace GMap.NET.GtkSharp.Markers
{
	public enum GMarkerGoogleType
	{
		none,
		red_pushpin,
		green,
		red
	}

	public class GMarkerGoogle : GMapMarker
	{
		public GMarkerGoogle(PointLatLng position, GMarkerGoogleType type) : base(position)
		{
			Type = type;
		}

		public GMarkerGoogleType Type { get; private set; }
	}
}
