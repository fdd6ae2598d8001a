// Stand-in for GMap.NET's WPF map control, written from LinesMan's calls. Downloading and drawing
// tiles is the real control's renderer and is not rebuilt: this control draws no tiles and raises
// no tile events. What is arithmetic is done for real in the Web Mercator projection (256·2^zoom
// pixels round the world, the control's centre at Position): the markers' shapes are placed at
// their points, the map is dragged with DragButton, and pixels of the control are turned into
// latitude and longitude.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsPresentation
{
    public delegate void PositionChanged(PointLatLng point);
    public delegate void MapTypeChanged(GMapProvider type);
    public delegate void TileLoadStart();
    public delegate void TileLoadComplete(long ElapsedMilliseconds);

    public class GMapControl : Control
    {
        public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register(
            "Zoom", typeof(double), typeof(GMapControl),
            new FrameworkPropertyMetadata(12d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnZoomChanged, CoerceZoom));

        public static readonly DependencyProperty MapProviderProperty = DependencyProperty.Register(
            "MapProvider", typeof(GMapProvider), typeof(GMapControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMapProviderChanged));

        // Web Mercator ends at this latitude: the map is square.
        private const double MaxLat = 85.05112878;

        private readonly Canvas canvas = new Canvas();
        private PointLatLng position;
        private int minZoom = 1;
        private int maxZoom = 19;
        private Point? dragFrom;

        public event PositionChanged OnPositionChanged;
        public event MapTypeChanged OnMapTypeChanged;
#pragma warning disable 67 // no tiles are loaded, so these are never raised
        public event TileLoadStart OnTileLoadStart;
        public event TileLoadComplete OnTileLoadComplete;
#pragma warning restore 67

        public GMapControl()
        {
            canvas.Background = Brushes.Transparent;
            canvas.ClipToBounds = true;
            AddVisualChild(canvas);
            Markers = new ObservableCollection<GMapMarker>();
            Markers.CollectionChanged += Markers_CollectionChanged;
            DragButton = MouseButton.Left;
            CanDragMap = true;
        }

        public ObservableCollection<GMapMarker> Markers { get; private set; }

        public MapManager Manager
        {
            get { return MapManager.Instance; }
        }

        public MouseButton DragButton { get; set; }
        public bool CanDragMap { get; set; }
        /// <summary>
        /// Bearing and ShowTileGridLines are only stored here. In GMap.NET, the bearing rotates the
        /// map and the flag draws tile borders.
        /// </summary>
        public float Bearing { get; set; }
        public bool ShowTileGridLines { get; set; }
        public RectLatLng SelectedArea { get; set; }

        public PointLatLng Position
        {
            get { return position; }
            set
            {
                position = value;
                UpdateMarkers();
                if (null != OnPositionChanged)
                {
                    OnPositionChanged(value);
                }
            }
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public int MinZoom
        {
            get { return minZoom; }
            set { minZoom = value; CoerceValue(ZoomProperty); }
        }

        public int MaxZoom
        {
            get { return maxZoom; }
            set { maxZoom = value; CoerceValue(ZoomProperty); }
        }

        public GMapProvider MapProvider
        {
            get { return (GMapProvider)GetValue(MapProviderProperty); }
            set { SetValue(MapProviderProperty, value); }
        }

        private static object CoerceZoom(DependencyObject d, object value)
        {
            GMapControl map = (GMapControl)d;
            return Math.Max(map.minZoom, Math.Min(map.maxZoom, (double)value));
        }

        private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GMapControl)d).UpdateMarkers();
        }

        private static void OnMapProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GMapControl map = (GMapControl)d;
            if (null != map.OnMapTypeChanged)
            {
                map.OnMapTypeChanged((GMapProvider)e.NewValue);
            }
        }

        private static Point ToWorld(PointLatLng p, double zoom)
        {
            double size = 256d * Math.Pow(2d, zoom);
            double sinLat = Math.Sin(Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat)) * Math.PI / 180d);
            return new Point((p.Lng + 180d) / 360d * size,
                (0.5 - Math.Log((1d + sinLat) / (1d - sinLat)) / (4d * Math.PI)) * size);
        }

        private static PointLatLng FromWorld(Point w, double zoom)
        {
            double size = 256d * Math.Pow(2d, zoom);
            return new PointLatLng(Math.Atan(Math.Sinh(Math.PI * (1d - 2d * w.Y / size))) * 180d / Math.PI,
                w.X / size * 360d - 180d);
        }

        private Point FromLatLngToLocal(PointLatLng p)
        {
            Point w = ToWorld(p, Zoom);
            Point c = ToWorld(position, Zoom);
            return new Point(w.X - c.X + ActualWidth / 2, w.Y - c.Y + ActualHeight / 2);
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            Point c = ToWorld(position, Zoom);
            return FromWorld(new Point(c.X + x - ActualWidth / 2, c.Y + y - ActualHeight / 2), Zoom);
        }

        /// <summary>Moves Position by that many pixels.</summary>
        public void Offset(int x, int y)
        {
            Point c = ToWorld(position, Zoom);
            Position = FromWorld(new Point(c.X + x, c.Y + y), Zoom);
        }

        /// <summary>Centres on the rectangle at the largest whole zoom at which it fits the control.</summary>
        public bool SetZoomToFitRect(RectLatLng rect)
        {
            Position = new PointLatLng(rect.Lat - rect.HeightLat / 2, rect.Lng + rect.WidthLng / 2);
            int zoom = MaxZoom;
            for (; zoom > MinZoom; zoom--)
            {
                Point nw = ToWorld(new PointLatLng(rect.Lat, rect.Lng), zoom);
                Point se = ToWorld(new PointLatLng(rect.Lat - rect.HeightLat, rect.Lng + rect.WidthLng), zoom);
                if (se.X - nw.X <= ActualWidth && se.Y - nw.Y <= ActualHeight)
                {
                    break;
                }
            }
            Zoom = zoom;
            return true;
        }

        /// <summary>Fits the markers whose Tag is <paramref name="group"/> (all of them for null).</summary>
        public bool ZoomAndCenterMarkers(string group)
        {
            double north = -90, south = 90, west = 180, east = -180;
            foreach (GMapMarker m in Markers)
            {
                if (null == group || Equals(group, m.Tag))
                {
                    north = Math.Max(north, m.Position.Lat);
                    south = Math.Min(south, m.Position.Lat);
                    west = Math.Min(west, m.Position.Lng);
                    east = Math.Max(east, m.Position.Lng);
                }
            }
            if (north < south)
            {
                return false;
            }
            return SetZoomToFitRect(new RectLatLng(north, west, east - west, north - south));
        }

        /// <summary>
        /// Only re-places the markers here; GMap.NET's control drops its tiles and loads them
        /// again.
        /// </summary>
        public void ReloadMap()
        {
            UpdateMarkers();
        }

        /// <summary>The control as it is drawn now.</summary>
        public ImageSource ToImageSource()
        {
            int width = Math.Max(1, (int)ActualWidth);
            int height = Math.Max(1, (int)ActualHeight);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(new VisualBrush(this), null, new Rect(0, 0, width, height));
            }
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(dv);
            return bmp;
        }

        /// <summary>
        /// In GMap.NET, this method and ShowImportDialog open a file dialog and export or import
        /// the tile cache; here each one only shows a message.
        /// </summary>
        public void ShowExportDialog()
        {
            MessageBox.Show("This stand-in downloads no tiles, so there is no tile cache to export.", "GMap.NET");
        }

        public void ShowImportDialog()
        {
            MessageBox.Show("This stand-in downloads no tiles, so there is no tile cache to import into.", "GMap.NET");
        }

        private void Markers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (NotifyCollectionChangedAction.Reset == e.Action)
            {
                canvas.Children.Clear();
            }
            if (null != e.OldItems)
            {
                foreach (GMapMarker m in e.OldItems)
                {
                    if (null != m.Shape)
                    {
                        canvas.Children.Remove(m.Shape);
                    }
                }
            }
            if (null != e.NewItems)
            {
                foreach (GMapMarker m in e.NewItems)
                {
                    if (null != m.Shape)
                    {
                        canvas.Children.Add(m.Shape);
                        Place(m);
                    }
                }
            }
        }

        private void UpdateMarkers()
        {
            foreach (GMapMarker m in Markers)
            {
                Place(m);
            }
        }

        private void Place(GMapMarker m)
        {
            if (null == m.Shape)
            {
                return;
            }
            GMapRoute route = m as GMapRoute;
            Path path = m.Shape as Path;
            if (null != route && null != path)
            {
                StreamGeometry line = new StreamGeometry();
                using (StreamGeometryContext ctx = line.Open())
                {
                    for (int i = 0; i < route.Points.Count; i++)
                    {
                        Point p = FromLatLngToLocal(route.Points[i]);
                        if (0 == i)
                        {
                            ctx.BeginFigure(p, false, false);
                        }
                        else
                        {
                            ctx.LineTo(p, true, true);
                        }
                    }
                }
                path.Data = line;
                return;
            }
            Point local = FromLatLngToLocal(m.Position);
            Canvas.SetLeft(m.Shape, local.X + m.Offset.X);
            Canvas.SetTop(m.Shape, local.Y + m.Offset.Y);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return canvas;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            canvas.Measure(constraint);
            return new Size();
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            canvas.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateMarkers();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanDragMap && DragButton == e.ChangedButton)
            {
                dragFrom = e.GetPosition(this);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (null == dragFrom)
            {
                return;
            }
            if (!IsMouseCaptured)
            {
                CaptureMouse();
            }
            Point p = e.GetPosition(this);
            int dx = (int)(dragFrom.Value.X - p.X);
            int dy = (int)(dragFrom.Value.Y - p.Y);
            if (0 != dx || 0 != dy)
            {
                dragFrom = new Point(dragFrom.Value.X - dx, dragFrom.Value.Y - dy);
                Offset(dx, dy);
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (DragButton == e.ChangedButton)
            {
                dragFrom = null;
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
            }
        }
    }
}
