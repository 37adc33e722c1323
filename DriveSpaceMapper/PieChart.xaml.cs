/*
 * Draws a pie chart of each item's FileSize share into a bitmap and binds a legend list to the
 * same items. Adding items assigns them palette colors and hooks their property changes. Both
 * collection and item changes start a 250 ms one-shot timer, whose handler runs UpdateChart on the
 * UI thread; resizing and replacing Items redraw at once. DrawChart builds one wedge per item by
 * walking an angle kept in shared fields, so its point helpers must run in wedge order. Hit
 * testing maps the mouse angle back onto the drawn fractions to drive selection, tooltips and
 * PieItemSelected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for PieChart.xaml
    /// </summary>
    public partial class PieChart : UserControl, IDisposable
    {
        #region Members Variables
        
        /// <summary>
        /// A selected wedge is drawn on a radius 10 px larger. Its apex also moves HIGHLIGHT_OFFSET
        /// / 5 (integer division, so 2 px) out from the center along the wedge's bisector.
        /// </summary>
        const int HIGHLIGHT_OFFSET = 10;
        const int BOUNDING_CIRCLE_OFFSET = HIGHLIGHT_OFFSET + 5;

        private ObservableCollection<PieItem> mItems = new ObservableCollection<PieItem>();

        #endregion

        #region Constructor
        
        public PieChart()
        {
            InitializeComponent();

            mItems.CollectionChanged += new NotifyCollectionChangedEventHandler(mItems_CollectionChanged);

            lbLegenda.ItemsSource = this.mItems;

            // With AutoReset false, the timer fires once per Start, so a burst of changes
            // collapses into one redraw.
            mTimer.Stop();
            mTimer.Elapsed += new System.Timers.ElapsedEventHandler(mTimer_Elapsed);
            mTimer.AutoReset = false;            
        }

        /// <summary>
        /// This handler runs on a thread-pool thread. It stops the timer under the lock, because
        /// Dispose may have nulled it, and then uses Dispatcher.Invoke to run UpdateChart on the UI
        /// thread.
        /// </summary>
        void mTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (mTimerLock)
            {
                if (mTimer != null)
                    mTimer.Stop();
            }
            
            this.Dispatcher.Invoke(new System.Timers.ElapsedEventHandler(
                (timerSender, timerArgs) =>
                    {
                        UpdateChart();
                    }
                ), new object[] { sender, e });
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The palette is static, so one palette is shared by every PieChart. Colors are copied
        /// onto items when they are added, so replacing the palette only affects items added
        /// afterwards.
        /// </summary>
        public static ObservableCollection<Color> Palette
        {
            get { return mPalette; }
            set { mPalette = value; }
        }

        private static ObservableCollection<Color> mPalette =
            new ObservableCollection<Color>(
            new List<Color>()
                    {
                        Color.FromRgb(255, 165, 255),
                        Color.FromRgb( 24, 188, 90),
                        Color.FromRgb(245, 229, 167),
                        Color.FromRgb(167, 255, 177),
                        Color.FromRgb(127, 39, 143),
                        Color.FromRgb(166, 243, 235),
                        Color.FromRgb( 28, 77, 48),
                        Color.FromRgb(242, 192, 29),
                        Color.FromRgb(236, 75, 67),
                        Color.FromRgb(165, 169, 255),
                        Color.FromRgb(125, 34, 43)
                    });

        public event PieItemSelectedEventHandler PieItemSelected;

        /// <summary>
        /// The collection already holds the new items when this fires. When the Items setter
        /// replays a four-item collection, Count is 4 and i runs from 0 to 3, giving palette
        /// positions 4 to 7 modulo the palette size. Every kind of change, Remove and Reset
        /// included, schedules a redraw.
        /// </summary>
        void mItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int i = 0;
                foreach (PieItem c in e.NewItems)
                {
                    int newItemCount = this.mItems.Count + i++; // if our items collection already has three items, then adding first item should be palette[4]
                    int palettePosition = newItemCount % Palette.Count;

                    c.Color = PieChart.Palette[palettePosition];
                    c.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(item_PropertyChanged);
                }
            }

            // add a delay before doing the expensive drawing operation            
            lock (mTimerLock)
            {
                if (mTimer != null)
                    mTimer.Start();
            }
        }

        /// <summary>
        /// Any property change on any item schedules a redraw. An ObjectDisposedException from a
        /// timer disposed between the null check and Start is swallowed.
        /// </summary>
        void item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // add a delay before doing the expensive drawing operation            
            lock (mTimerLock)
            {
                if (mTimer != null)
                {
                    try
                    {
                        mTimer.Start();
                    }
                    catch (ObjectDisposedException)
                    { }
                }
            }

            // The event is raised only when IsSelected becomes true, never on deselection, and
            // only if it has subscribers.
            if (e.PropertyName == "IsSelected" && PieItemSelected != null)
            {
                PieItem p = (PieItem)sender;
                if (p.IsSelected)
                {
                    PieItemSelectedEventArgs args = new PieItemSelectedEventArgs()
                    {
                        SelectedItem = p
                    };
                    PieItemSelected(this, args);
                }
            }
        }

        /// <summary>
        /// Set to null by Dispose, which is why every use checks it under mTimerLock.
        /// </summary>
        private System.Timers.Timer mTimer = new System.Timers.Timer(250);
        private readonly object mTimerLock = new object();

        public ObservableCollection<PieItem> Items
        {
            get { return this.mItems; }
            // Moves the CollectionChanged hook to the new collection. It then replays all items as
            // one Add so they get colors and property hooks, rebinds the legend, and redraws
            // immediately instead of waiting for the timer.
            set
            {
                this.mItems.CollectionChanged -= new NotifyCollectionChangedEventHandler(mItems_CollectionChanged);
                this.mItems = value;
                this.mItems.CollectionChanged += new NotifyCollectionChangedEventHandler(mItems_CollectionChanged);
                mItems_CollectionChanged(this.mItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, this.mItems.ToList()));
                lbLegenda.ItemsSource = this.mItems;
                UpdateChart();
            }
        }

        /// <summary>
        /// With more than 150 items, only the 150 largest by FileSize are drawn, largest first. For
        /// example, 200 items give a 150-wedge pie in descending size. Otherwise the wedges follow
        /// collection order.
        /// </summary>
        private void UpdateChart()
        {
            // only display the top 150 segments on the pie chart
            if (this.mItems.Count > 150)
            {
                List<PieItem> bigItems = new List<PieItem>(this.mItems.OrderByDescending(i => i.FileSize).Take(150));
                DrawChart(bigItems);
            }
            else
            {
                DrawChart(new List<PieItem>(this.mItems));
            }
        }

        /// <summary>
        /// Holds the list last passed to DrawChart, in drawing order with its fractions.
        /// GetPieItemUnderMouse walks this list so that hits match the wedges on screen.
        /// </summary>
        private List<PieItem> mItemsToDraw;

        #endregion

        #region Drawing Methods

        private void DrawChart(List<PieItem> itemsToDraw)
        {
            // The list is stored before the zero-height check, so hit testing sees the newest list
            // even when drawing waits for layout.
            this.mItemsToDraw = itemsToDraw;

            if (this.ActualHeight == 0)
            {
                return;
            }

            // calculate new fraction value of each item
            double allSize = 0;
            // Fractions are shares of the drawn items only. Sizes 30 and 10 give 0.75 and 0.25; if
            // every size is 0, all fractions are 0.
            foreach (PieItem item in itemsToDraw)
                allSize += item.FileSize;
            foreach (PieItem item in itemsToDraw)
                item.Fraction = allSize > 0 ? item.FileSize / allSize : 0;

            // Half of the bounding square gives the radius pair that ArcTo expects. The offset
            // copy is the 10 px larger radius pair used for selected wedges.
            Size pieContainingSize = this.GetPieContainingSize();
            pieContainingSize.Height = pieContainingSize.Height / 2;
            pieContainingSize.Width = pieContainingSize.Width / 2;

            Size pieContainingSizeOffset = this.GetPieContainingSize();
            pieContainingSizeOffset.Height = (pieContainingSizeOffset.Height / 2) + HIGHLIGHT_OFFSET;
            pieContainingSizeOffset.Width = (pieContainingSizeOffset.Width / 2) + HIGHLIGHT_OFFSET;

            Point pieCenter = GetPieCenterPoint();

            // The first wedge starts at angle 0, the 3 o'clock point. With y pointing down,
            // growing angles move clockwise, matching SweepDirection.Clockwise.
            mLastArcPoint = new Point(0.0, 0.0);
            mRadiansArced = 0;
            mFirstArc = true;

            foreach (PieItem item in itemsToDraw)
            {
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext sgc = geometry.Open())
                {
                    // The helper calls below must keep this order. GetPieSelectedStartPoint and
                    // GetPieArcStartPoint read the wedge's start angle, GetPieArcEndPoint advances
                    // it by the sweep, and the closing GetPieSelectedStartPoint reads the end
                    // angle.
                    bool highlight = item.IsSelected;

                    if (highlight)
                        // pie is hightlighted, start segment at the apex
                        sgc.BeginFigure(GetPieSelectedStartPoint(item.Fraction, true), true, true);
                    else    
                        // pie isn't highlighted, start segment at center
                        sgc.BeginFigure(pieCenter, true, true);

                    sgc.LineTo(GetPieArcStartPoint(highlight), true, true);

                    // isLargeArc is set for wedges over half the circle, so a 0.7 wedge takes the
                    // long way between its end points.
                    sgc.ArcTo(GetPieArcEndPoint(item.Fraction, highlight),
                        highlight ? pieContainingSizeOffset : pieContainingSize,
                        0,
                        (item.Fraction > 0.5),
                        SweepDirection.Clockwise,
                        true,
                        true);

                    if (highlight)
                        // pie is hightlighted, close segment at the apex
                        sgc.LineTo(GetPieSelectedStartPoint(item.Fraction, false), true, true);
                    else
                        // pie isn't highlighted, close segment at center
                        sgc.LineTo(pieCenter, true, true);

                    sgc.Close();
                }
                item.Geometry = geometry;
            }

            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                // draw pie
                foreach (PieItem item in itemsToDraw)
                {
                    Brush itemBrush;
                    Pen itemPen;

                    if (item.IsSelected)
                    {
                        // A selected wedge is drawn twice. The first pass uses the gradient with a
                        // 3 px outline in the item's color. The second pass, at the end of the
                        // loop, lays a translucent system highlight fill (alpha 50) over it with
                        // the same pen.
                        itemPen = new System.Windows.Media.Pen(new SolidColorBrush(item.Color), 3);

                        // calculate a ligher version of the color
                        int r = Colors.AliceBlue.R + item.Color.R;
                        int g = Colors.AliceBlue.G + item.Color.G;
                        int b = Colors.AliceBlue.B + item.Color.B;

                        // Averaging with AliceBlue (240, 248, 255) lightens the color. For
                        // example, (24, 188, 90) becomes (132, 218, 172), with integer division
                        // dropping the half. Each halved sum is at most 255, so the byte cast
                        // never wraps.
                        Color newColor = Color.FromRgb((byte)(r / 2), (byte)(g / 2), (byte)(b / 2));

                        itemBrush = new RadialGradientBrush(new GradientStopCollection() 
                        {
                            new GradientStop(newColor, 0),
                            new GradientStop(item.Color, 1.0)
                        }) { GradientOrigin = new Point(0, 0) };

                        dc.DrawGeometry(itemBrush, itemPen, item.Geometry);

                        Color outlineColor = System.Windows.SystemColors.HighlightColor;
                        outlineColor.A = 50;
                        itemBrush = new SolidColorBrush(outlineColor);
                    }
                    else
                    {
                        int r = Colors.AliceBlue.R + item.Color.R;
                        int g = Colors.AliceBlue.G + item.Color.G;
                        int b = Colors.AliceBlue.B + item.Color.B;

                        Color newColor = Color.FromRgb((byte)(r / 2), (byte)(g / 2), (byte)(b / 2));

                        itemBrush = new RadialGradientBrush(new GradientStopCollection() 
                        {
                            new GradientStop(newColor, 0),
                            new GradientStop(item.Color, 1.0)
                        }) { GradientOrigin = new Point(0, 0) };

                        // The 1 px outline uses the fill brush, so the wedge's edge blends with
                        // its fill.
                        itemPen = new System.Windows.Media.Pen(itemBrush, 1);
                    }
                    dc.DrawGeometry(itemBrush, itemPen, item.Geometry);
                }
            }

            // render pie
            if (pieContainer.ActualWidth < 10)
            {
                // While pieContainer is under 10 px wide, the bitmap takes the whole control's
                // size. Otherwise it matches pieContainer, whose coordinates the geometry uses.
                // Sizes are truncated to whole pixels at 96 DPI.
                System.Windows.Media.Imaging.RenderTargetBitmap rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)this.ActualWidth, (int)this.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                rtb.Render(dv);
                imPie.Source = rtb;
            }
            else
            {
                System.Windows.Media.Imaging.RenderTargetBitmap rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    (int)pieContainer.ActualWidth, (int)pieContainer.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
                rtb.Render(dv);
                imPie.Source = rtb;
            }
        }

        /// <summary>
        /// The center sits 12 px in from the left plus half the square, and is centered vertically
        /// in the container. For example, a 400×300 container gives a side of 267 and a center at
        /// (145.5, 150).
        /// </summary>
        private Point GetPieCenterPoint()
        {
            Size containingSize = GetPieContainingSize();

            return new Point()
            {
                X = 12 + (containingSize.Width / 2),
                Y = pieContainer.ActualHeight / 2
            };
        }

        /// <summary>
        /// The bounding area is square, so this is half its side: 133.5 in that example. It is the
        /// unselected radius, used both for drawing and for the inside-circle test.
        /// </summary>
        private double GetPieRadius()
        {
            Size containingSize = GetPieContainingSize();

            return Math.Min(containingSize.Height / 2,
                containingSize.Width / 2);
        }

        /// <summary>
        /// The side is the smaller container dimension minus 33, clamped to at least 1. A tiny or
        /// unmeasured container therefore still gives a positive size.
        /// </summary>
        private Size GetPieContainingSize()
        {
            double boundingBoxSize = 1;

            boundingBoxSize = Math.Min(
                pieContainer.ActualHeight - 33,
                pieContainer.ActualWidth - 33);

            if (boundingBoxSize < 1) boundingBoxSize = 1;

            return new Size(boundingBoxSize, boundingBoxSize);
        }

        /// <summary>
        /// This is shared walk state for DrawChart. mLastArcPoint holds the last normal-radius arc
        /// end, and mRadiansArced holds the angle reached so far.
        /// </summary>
        private bool mFirstArc = true;

        private Point mLastArcPoint;
        private double mRadiansArced = 0;

        /// <summary>
        /// Only the first wedge computes its start point from the angle; later wedges reuse the
        /// previous end point, so neighbouring wedges share an exact boundary. mLastArcPoint keeps
        /// the normal-radius point, so a selected wedge does not displace the next one. The point
        /// at radius + 10 is only returned.
        /// </summary>
        private Point GetPieArcStartPoint(bool highlight)
        {
            double pieArcStartPointX = 0;
            double pieArcStartPointY = 0;
            if (mFirstArc)
            {
                double radius = GetPieRadius();
                Point centerPoint = GetPieCenterPoint();
                pieArcStartPointX = centerPoint.X + radius * Math.Cos(mRadiansArced);
                pieArcStartPointY = centerPoint.Y + radius * Math.Sin(mRadiansArced);
                mFirstArc = false;
            }
            else
            {
                pieArcStartPointX = mLastArcPoint.X;
                pieArcStartPointY = mLastArcPoint.Y;
            }
            Point newStartPoint = new Point(pieArcStartPointX, pieArcStartPointY);
            mLastArcPoint = newStartPoint;

            if (highlight)
            {
                double radius = GetPieRadius() + HIGHLIGHT_OFFSET;
                Point centerPoint = GetPieCenterPoint();
                pieArcStartPointX = centerPoint.X + radius * Math.Cos(mRadiansArced);
                pieArcStartPointY = centerPoint.Y + radius * Math.Sin(mRadiansArced);
                newStartPoint = new Point(pieArcStartPointX, pieArcStartPointY);
            }
            return newStartPoint;
        }

        /// <summary>
        /// The apex lies 2 px from the center along the wedge's bisector. Before the arc,
        /// mRadiansArced is the start angle and half the sweep (fraction·π) is added. After the
        /// arc, it is the end angle and that half is subtracted, so both calls land on the same
        /// point. For example, fraction 0.25 from angle 0 gives π/4 both times.
        /// </summary>
        private Point GetPieSelectedStartPoint(double fraction, bool radiansCorrect)
        {
            Point pieCenterPoint = GetPieCenterPoint();
            double newArcEndPointRadians = mRadiansArced;
            double ticksAlongArc = (fraction * Math.PI);

            if (radiansCorrect)
            {
                newArcEndPointRadians += ticksAlongArc;
            }
            else
            {
                newArcEndPointRadians -= ticksAlongArc;
            }
            double magicOffset = HIGHLIGHT_OFFSET / 5;
            double newArcEndPointX = pieCenterPoint.X + magicOffset * Math.Cos(newArcEndPointRadians);
            double newArcEndPointY = pieCenterPoint.Y + magicOffset * Math.Sin(newArcEndPointRadians);

            pieCenterPoint.X = newArcEndPointX;
            pieCenterPoint.Y = newArcEndPointY;

            return pieCenterPoint;
        }

        /// <summary>
        /// Advances mRadiansArced by fraction·2π (0.25 gives π/2) and returns the point at that
        /// angle: on the normal radius, or radius + 10 when selected. The normal point is recorded
        /// as the next wedge's start.
        /// </summary>
        private Point GetPieArcEndPoint(double fraction, bool highlight)
        {
            Point centerPoint = GetPieCenterPoint();
            double newArcEndPointX = 0;
            double newArcEndPointY = 0;
            double radius = GetPieRadius();
            // The cap keeps the arc's end point distinct from its start, since a wedge of 1 would
            // otherwise close on itself.
            if (fraction > 0.999999)
                fraction = 0.99999; // this is a hack because if the data equals 1 it's something like 0.9999999999999999 and you end up with all the text squished in the middle                
            
            double ticksAlongArc = (fraction * (2 * Math.PI));
            mRadiansArced += ticksAlongArc;
            newArcEndPointX = centerPoint.X + radius * Math.Cos(mRadiansArced);
            newArcEndPointY = centerPoint.Y + radius * Math.Sin(mRadiansArced);
            Point newArcEndPoint = new Point(newArcEndPointX, newArcEndPointY);
            mLastArcPoint = newArcEndPoint;

            if (highlight)
            {
                radius = radius + HIGHLIGHT_OFFSET;
                centerPoint = GetPieCenterPoint();
                newArcEndPointX = centerPoint.X + radius * Math.Cos(mRadiansArced);
                newArcEndPointY = centerPoint.Y + radius * Math.Sin(mRadiansArced);
                newArcEndPoint = new Point(newArcEndPointX, newArcEndPointY);
            }
            return newArcEndPoint;
        }

        #endregion

        #region Event Handling

        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdateChart();
        }

        public PieItem SelectedItem
        {
            get
            {
                if (lbLegenda.SelectedItem is PieItem)
                    return lbLegenda.SelectedItem as PieItem;
                else
                    return null;
            }
        }

        private void pieContainer_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (this.mPieItemUnderMouse == null)
            {
                e.Handled = true;
                return;
            }

            txtToolTip.DataContext = this.mPieItemUnderMouse;
        }

        /// <summary>
        /// The inside test uses the unselected radius, so a selected wedge's outer 10 px band
        /// counts as outside and closes the tooltip. Inside the circle, the tooltip follows the
        /// cursor 10 px right and down.
        /// </summary>
        private void pieContainer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point mouseLoc = e.GetPosition((UIElement)sender);
            Point pieCenter = this.GetPieCenterPoint();
            double pieRadius = this.GetPieRadius();
            double distance = Math.Sqrt(Math.Pow(mouseLoc.X - pieCenter.X, 2) + Math.Pow(mouseLoc.Y - pieCenter.Y, 2));

            if (pieRadius > distance) // inside circle?
            {
                mPieItemUnderMouse = this.GetPieItemUnderMouse(sender, e);
                imToolTip.DataContext = mPieItemUnderMouse;
                txtToolTip.DataContext = mPieItemUnderMouse;
                tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
                tt.HorizontalOffset = e.GetPosition((IInputElement)sender).X + 10;
                tt.VerticalOffset = e.GetPosition((IInputElement)sender).Y + 10;
            }
            else
            {
                tt.IsOpen = false;
                mPieItemUnderMouse = null;
            }
        }

        /// <summary>
        /// Clears IsSelected on every item, then selects the one that was hit. Each change
        /// schedules a redraw, and the new selection raises PieItemSelected. There is no radius
        /// check here, so a click outside the circle selects the wedge lying in that direction.
        /// </summary>
        private void imPie_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;

            if (mItems.Count < 1)
                return;

            // Highlight the pie wedge that was just clicked.
            PieItem pieItemAtLocation = this.GetPieItemUnderMouse(sender, e);

            foreach (PieItem r in mItems)
            {
                r.IsSelected = false;
            }

            // A null hit, when nothing has been drawn yet, leaves every item deselected.
            if (pieItemAtLocation == null)
                return;

            pieItemAtLocation.IsSelected = true;

            this.lbLegenda.ScrollIntoView(pieItemAtLocation);
            this.lbLegenda.Focus();

            tt.PlacementTarget = this.pieContainer;
            tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            tt.HorizontalOffset = e.GetPosition((IInputElement)sender).X + 10;
            tt.VerticalOffset = e.GetPosition((IInputElement)sender).Y + 10;
            tt.IsOpen = true;
        }

        /// <summary>
        /// Turns the mouse angle into a fraction of a turn and walks the cumulative fractions of
        /// the drawn wedges. Atan2 with y pointing down grows clockwise, like the drawing, and
        /// negative angles are shifted into 0 to 2π. Take fractions 0.5, 0.3, 0.2 and a point at
        /// 0.6: the sum reaches 0.5 and then 0.8, i ends at 2 and steps back to 1, the second
        /// wedge. A point at 0 gives the first wedge, and a sum that never reaches the point gives
        /// the last.
        /// </summary>
        private PieItem GetPieItemUnderMouse(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Highlight the pie wedge that was just clicked.
            if (mItems.Count < 1)
                return null;

            if (mItemsToDraw == null || mItemsToDraw.Count < 1)
                return null;

            Point mouseLoc = e.GetPosition((UIElement)sender);
            Point pieCenter = this.GetPieCenterPoint();

            double theta = Math.Atan2(mouseLoc.Y - pieCenter.Y, mouseLoc.X - pieCenter.X);

            double two_pi = 2 * Math.PI;
            while (theta < 0) // correct for negative angles
            {
                theta += two_pi;
            }

            double fraction = theta / two_pi;

            double fractionCounter = 0;
            int i = 0;
            while (fractionCounter < fraction && i < mItemsToDraw.Count)
            {
                fractionCounter += mItemsToDraw[i].Fraction;
                i++;
            }

            if (i > 0)
                i--;
            return this.mItemsToDraw[i];
        }

        private PieItem mPieItemUnderMouse;

        private void pieContainer_ToolTipClosing(object sender, ToolTipEventArgs e)
        {
            if (this.mPieItemUnderMouse == null)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void pieContainer_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            tt.IsOpen = false;
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Nulls the field under the lock before disposing, so the handlers see null instead of
        /// starting a disposed timer.
        /// </summary>
        public void Dispose()
        {
            lock (mTimerLock)
            {
                System.Timers.Timer tempTimer = mTimer;
                mTimer = null;
                tempTimer.Dispose();
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the item whose IsSelected just became true.
    /// </summary>
    public class PieItemSelectedEventArgs : EventArgs
    {
        public PieItem SelectedItem { get; set; }
    }
}
