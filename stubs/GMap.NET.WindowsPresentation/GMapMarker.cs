// Stand-in for GMap.NET's map markers, written from LinesMan's calls: a shape shown at a point
// of the map, and a route whose shape the map draws through its points.
using System.Collections.Generic;
using System.Windows;

namespace GMap.NET.WindowsPresentation
{
    public class GMapMarker
    {
        public GMapMarker(PointLatLng pos)
        {
            Position = pos;
        }

        public PointLatLng Position { get; set; }

        public UIElement Shape { get; set; }

        /// <summary>Pixels from the marker's point to the shape's top left corner.</summary>
        public Point Offset { get; set; }

        public object Tag { get; set; }
    }

    public class GMapRoute : GMapMarker
    {
        public GMapRoute(IEnumerable<PointLatLng> points)
            : base(default(PointLatLng))
        {
            Points = new List<PointLatLng>(points);
            if (0 < Points.Count)
            {
                Position = Points[0];
            }
        }

        public List<PointLatLng> Points { get; private set; }
    }
}
