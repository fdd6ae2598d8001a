// Stand-in for GMap.NET's RectLatLng, written from LinesMan's calls: an area given by its
// north-west corner, its width in longitude and its height in latitude.
namespace GMap.NET
{
    public struct RectLatLng
    {
        public double Lat { get; set; }
        public double Lng { get; set; }
        public double WidthLng { get; set; }
        public double HeightLat { get; set; }

        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
            Lat = lat;
            Lng = lng;
            WidthLng = widthLng;
            HeightLat = heightLat;
        }

        public bool IsEmpty
        {
            get { return WidthLng == 0 && HeightLat == 0; }
        }
    }
}
