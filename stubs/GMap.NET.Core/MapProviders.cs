// Stand-in for GMap.NET's map providers, written from LinesMan's calls: named map types for the
// combo boxes. No tiles are fetched from them.
using System.Collections.Generic;

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        public abstract string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    public abstract class OpenStreetMapProviderBase : GMapProvider
    {
    }

    public class OpenCycleMapProvider : OpenStreetMapProviderBase
    {
        public static readonly OpenCycleMapProvider Instance = new OpenCycleMapProvider();

        public override string Name
        {
            get { return "OpenCycleMap"; }
        }
    }

    public class OpenCycleLandscapeMapProvider : OpenStreetMapProviderBase
    {
        public static readonly OpenCycleLandscapeMapProvider Instance = new OpenCycleLandscapeMapProvider();

        public override string Name
        {
            get { return "OpenCycleLandscapeMap"; }
        }
    }

    public static class GMapProviders
    {
        /// <summary>
        /// This list holds just these two providers; GMap.NET's own list holds the many providers
        /// the library defines.
        /// </summary>
        public static readonly List<GMapProvider> List = new List<GMapProvider>
        {
            OpenCycleMapProvider.Instance,
            OpenCycleLandscapeMapProvider.Instance,
        };
    }
}
