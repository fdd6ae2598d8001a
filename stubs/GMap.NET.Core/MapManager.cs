// Stand-in for the map manager of GMap.NET, written from LinesMan's calls. This stand-in
// downloads no tiles, so its tile cache stays empty.
using System;

namespace GMap.NET
{
    public enum AccessMode
    {
        ServerOnly,
        ServerAndCache,
        CacheOnly,
    }

    public class TileCache
    {
        /// <summary>Removes the tiles cached before <paramref name="date"/> and returns how many.</summary>
        public int DeleteOlderThan(DateTime date, string type)
        {
            return 0;
        }
    }

    public class MapManager
    {
        public static readonly MapManager Instance = new MapManager();

        public AccessMode Mode { get; set; }
        public TileCache PrimaryCache { get; } = new TileCache();
        public bool UsePlacemarkCache { get; set; }
        public bool UseGeocoderCache { get; set; }
    }
}
