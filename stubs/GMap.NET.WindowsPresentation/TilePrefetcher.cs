// Stand-in for GMap.NET's tile prefetch window. This stand-in downloads no tiles, so there is
// nothing to prefetch.
using System.Windows;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsPresentation
{
    public class TilePrefetcher : Window
    {
        public bool ShowCompleteMessage { get; set; }

        public void Start(RectLatLng area, int zoom, GMapProvider provider, int sleep)
        {
            if (ShowCompleteMessage)
            {
                MessageBox.Show("No tiles are fetched by this stand-in.", "GMap.NET");
            }
        }
    }
}
