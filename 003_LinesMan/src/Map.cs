using GMap.NET.WindowsPresentation;

namespace LinesMan
{
    public class Map : GMapControl
    {
        /// <summary>
        /// Milliseconds value kept on the control for callers to read or write; this class never
        /// sets it.
        /// </summary>
        public long ElapsedMilliseconds;
    }
}
