using System.Windows.Input;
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

        /// <summary>
        /// Ends the map's pending right-button drag through its own mouse-up handling; called once
        /// the right-click dialog on the car icon has closed.
        /// </summary>
        public void EndRightButtonDrag()
        {
            OnMouseUp(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Right));
        }
    }
}
