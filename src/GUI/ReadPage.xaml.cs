/*
 * Runs a comic reading page: it lists each known collection as a checkbox row, builds a pool of
 * pages from the ticked ones and shows the pool one image at a time with navigation, zoom, drag
 * panning and timed auto-scrolling. GoForComics fills ComicsPool and sets the index to -1 so
 * GoToNextComic shows page 0. FillPageWithCurrentComic stores the page's folder in
 * ComicImageField.Tag, which later handlers use to find its collection. Two thread-pool timers
 * drive scrolling and hands-free page turns through the dispatcher. CleanBeforeNavigateAway must
 * run before leaving, since it saves state and disposes the timers.
 */
using Lief.Crawler;
using Lief.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Lief.GUI
{
    /// <summary>
    /// Interaction logic for ReadPage.xaml
    /// </summary>
    public partial class ReadPage : Page
    {
        #region Constructor
        public ReadPage()
        {
            // InitializeComponent must come first, because the calls that follow read and write
            // the named controls it creates.
            InitializeComponent();
            LoadPreferencesFromUserConfig();
            Application.Current.Properties["output_object"] = null;
            // Refreshes the global cache and builds the collection rows, so the list is current
            // each time the page is created.
            InitComics();

            // One shared fade from opacity 0 to 1. It is reused for each new page image and for
            // panels revealed by ShowExtraneous, and its length is the ComicFadeTime setting in
            // seconds.
            FadeAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(Settings.Default.ComicFadeTime))
            };
            // Runs once layout is done. With an empty pool the index is 0 and Count is 0, so
            // First, Previous, Next, Last and Favourite all start disabled and no last-page
            // message shows.
            Loaded += (o, e) => { CheckNavButtons(); SetFocusToSearchBox(null, null); };
            MouseMove += CheckMouseCoordsToShowCollapsedElements;
            // Created stopped: a due time of Timeout.Infinite keeps ScrollStep from firing until
            // Change gives a finite due time. From then on it ticks every ScrollInterval
            // milliseconds (60).
            ScrollTimer = new Timer(ScrollStep, null, Timeout.Infinite, ScrollInterval);

            // Cursors for drag-to-pan: GrabCursor while idle over the image and GrabbingCursor
            // while the mouse is captured. Both are disposed in CleanBeforeNavigateAway.
            CursorConverter cursorConverter = new CursorConverter();
            GrabCursor = cursorConverter.ConvertFrom("Resources/Cursors/Grab.cur") as Cursor;
            GrabbingCursor = cursorConverter.ConvertFrom("Resources/Cursors/Grabbing.cur") as Cursor;
            ComicImageField.Cursor = GrabCursor;

            // Matches the image's unset width. WidthFieldKeyDown later writes back either AUTO or
            // the numeric width it applied.
            WidthField.Text = "AUTO";

            // Both due time and period are infinite here. ScrollStep arms it with a finite due
            // time and an infinite period, so it fires once per arming.
            HandsFreeTimer = new Timer(HandsFreeTimeout, null, Timeout.Infinite, Timeout.Infinite);

            // Shows AUTO because ScrollDelayMode starts as AUTO.
            ScrollDelayField.Text = "AUTO";
        }

        #endregion

        #region Temporary Screen Message

        /// <summary>
        /// Sets the text and plays a four-second opacity animation. The key frames carry no
        /// KeyTime, so they are spaced evenly one second apart: opacity reaches 1 at the first
        /// second, holds to the second, drops to 0.5 by the third and reaches 0 at the fourth. A
        /// new call replaces the running animation, so the latest message gets the full four
        /// seconds.
        /// </summary>
        public void ShowTemporaryMessage(string message)
        {
            TemporaryMessageBox.Text = message;
            DoubleAnimationUsingKeyFrames dukf = new DoubleAnimationUsingKeyFrames();
            dukf.KeyFrames.Add(new LinearDoubleKeyFrame(1));
            dukf.KeyFrames.Add(new LinearDoubleKeyFrame(1));
            dukf.KeyFrames.Add(new LinearDoubleKeyFrame(0.5));
            dukf.KeyFrames.Add(new LinearDoubleKeyFrame(0));
            dukf.Duration = new Duration(TimeSpan.FromSeconds(4));
            TemporaryMessageBox.BeginAnimation(OpacityProperty, dukf);
        }

        #endregion Temporary Screen Message

        #region Scroll Delay

        /// <summary>
        /// AUTO takes the delay from the shown collection's config, while DEFAULT uses the whole
        /// number of seconds typed into ScrollDelayField.
        /// </summary>
        public enum ScrollDelayModes
        {
            DEFAULT,
            AUTO
        }

        /// <summary>
        /// Flips between the two modes. SetScrollDelay shows the message, updates the field text
        /// and recomputes the delay.
        /// </summary>
        public void ToggleScrollDelayMode()
        {
            if (ScrollDelayMode == ScrollDelayModes.AUTO)
            {
                SetScrollDelay(ScrollDelayModes.DEFAULT);
            }
            else
            {
                SetScrollDelay(ScrollDelayModes.AUTO);
            }
        }


        /// <summary>
        /// Sets ScrollDelayMode and recomputes CurrentScrollDelay. That value is the pause, in
        /// seconds, used when auto-scroll stops at a screenful boundary and before a hands-free
        /// page turn.
        /// </summary>
        public void SetScrollDelay(ScrollDelayModes mode)
        {
            ScrollDelayMode = mode;
            if (ScrollDelayMode == ScrollDelayModes.AUTO)
            {
                ShowTemporaryMessage("Scroll Delay: AUTO");
                ScrollDelayField.Text = "AUTO";

                // The collection is found through the folder held in ComicImageField.Tag. If no
                // page has been shown yet, or no collection matches, the lookup throws and the
                // catch falls back to DefaultScrollDelay.
                try
                {
                    ComicBookCache cache = CacheForFolder((DirectoryInfo)ComicImageField.Tag);
                    CurrentScrollDelay = cache.Config.DefaultScrollDelay;
                }
                catch
                {
                    CurrentScrollDelay = DefaultScrollDelay;
                }
                // A config delay of 0 is treated as unset and replaced by DefaultScrollDelay.
                if (CurrentScrollDelay == 0)
                {
                    CurrentScrollDelay = DefaultScrollDelay;
                }
            }
            else if (ScrollDelayMode == ScrollDelayModes.DEFAULT)
            {
                ShowTemporaryMessage("Scroll Delay: " + DefaultScrollDelay + " Seconds");
                CurrentScrollDelay = DefaultScrollDelay;
                ScrollDelayField.Text = DefaultScrollDelay.ToString();
            }
        }

        /// <summary>
        /// On Return, "auto" in any letter case switches to AUTO mode. Any other text is parsed as
        /// whole seconds, and the mode then switches to DEFAULT.
        /// </summary>
        private void ScrollDelayFieldKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (ScrollDelayField.Text.ToLower() == "auto")
                {
                    SetScrollDelay(ScrollDelayModes.AUTO);
                }
                else
                {
                    try
                    {
                        int tentative_delay = int.Parse(ScrollDelayField.Text);
                        // Zero or negative input is clamped to 1, so "0" and "-5" both give a
                        // one-second delay.
                        if (tentative_delay > 0)
                        {
                            DefaultScrollDelay = tentative_delay;
                        }
                        else
                        {
                            DefaultScrollDelay = 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Text that does not parse, such as "2.5" or "abc", shows the exception
                        // message and keeps the previous DefaultScrollDelay. SetScrollDelay still
                        // runs below, so the mode becomes DEFAULT anyway.
                        ShowTemporaryMessage(ex.Message);
                    }
                    SetScrollDelay(ScrollDelayModes.DEFAULT);
                }
                // Moves keyboard focus off the text box and back to the scroller.
                Scroller.Focus();
            }
        }

        #endregion Scroll Delay

        #region Hands Free Mode

        /// <summary>
        /// Hands-free mode forces auto-scroll on. Through ScrollStep it also arms HandsFreeTimer
        /// when the view reaches the bottom, so the next page loads after the delay. Enabling
        /// starts ticks at once (due time 0). Disabling stops them but keeps the period, so a later
        /// Change(0, ...) resumes at the same rate.
        /// </summary>
        public void ToggleHandsFree()
        {
            HandsFreeMode = !HandsFreeMode;
            if (HandsFreeMode)
            {
                ShowTemporaryMessage("Hands Free Enabled");
                HandsFreeCheckBox.IsChecked = true;
                ScrollOn = true;
                ScrollTimer.Change(0, ScrollInterval);
            }
            else
            {
                ShowTemporaryMessage("Hands Free Disabled");
                HandsFreeCheckBox.IsChecked = false;
                ScrollTimer.Change(Timeout.Infinite, ScrollInterval);
                ScrollOn = false;
            }
        }


        public void HandsFreeCheckBoxPressed(object o, RoutedEventArgs e)
        {
            ToggleHandsFree();
        }


        private void HandsFreeTimeout(object state)
        {
            // Also a thread-pool callback. It turns the page only if the view is still at the
            // bottom when the delay expires; if the user scrolled away, or left the page and so
            // disposed the timers, nothing happens.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (MainWindow.Content == this && Scroller.VerticalOffset == Scroller.ScrollableHeight)
                {
                    // Null arguments run the same logic as the space key: at the bottom it moves
                    // to the next page, and on the last page it stops auto-scroll instead.
                    HandleSpacePressed(null, null);
                }
            }));
        }

        #endregion Hands Free Mode

        #region Load Prefs

        /// <summary>
        /// Copies saved settings into the page's checkboxes. The border and scroll bar toggles need
        /// their handlers to apply the visual change, so those handlers are called here with null
        /// arguments.
        /// </summary>
        public void LoadPreferencesFromUserConfig()
        {
            AnyCheck.IsChecked = Settings.Default.ReadDetailsAny;
            AuthorsCheck.IsChecked = Settings.Default.ReadDetailsAuthors;
            NameCheck.IsChecked = Settings.Default.ReadDetailsName;
            URLCheck.IsChecked = Settings.Default.ReadDetailsURL;

            SaveReadCheckBox.IsChecked = Settings.Default.ReadSaveRead;
            CullReadCheckBox.IsChecked = Settings.Default.ReadFilterRead;

            // ToggleImageBorder runs only when the saved value differs from the checkbox's initial
            // state, and it then applies whatever the checkbox now says.
            if (HideImageBorder.IsChecked.Value != Settings.Default.ReadHideBorders)
            {
                HideImageBorder.IsChecked = Settings.Default.ReadHideBorders;
                ToggleImageBorder(null, null);
            }

            if (HideScrollBar.IsChecked.Value != Settings.Default.ReadHideScroll)
            {
                HideScrollBar.IsChecked = Settings.Default.ReadHideScroll;
            }

            // When the scroll bar is to be shown, ToggleScrollBarVisibility sets it to Auto and
            // records Auto in ScrollBarStateStore for zoom to restore. It does nothing if the
            // vertical bar is disabled.
            if (!HideScrollBar.IsChecked.Value)
            {
                ToggleScrollBarVisibility(null, null);
            }
        }


        /// <summary>
        /// Writes the same eight checkbox values that LoadPreferencesFromUserConfig reads back into
        /// Settings.Default.
        /// </summary>
        public void SavePreferencesToUserConfig()
        {
            Settings.Default.ReadDetailsAny = AnyCheck.IsChecked.Value;
            Settings.Default.ReadDetailsAuthors = AuthorsCheck.IsChecked.Value;
            Settings.Default.ReadDetailsName = NameCheck.IsChecked.Value;
            Settings.Default.ReadDetailsURL = URLCheck.IsChecked.Value;

            Settings.Default.ReadSaveRead = SaveReadCheckBox.IsChecked.Value;
            Settings.Default.ReadFilterRead = CullReadCheckBox.IsChecked.Value;

            Settings.Default.ReadHideBorders = HideImageBorder.IsChecked.Value;
            Settings.Default.ReadHideScroll = HideScrollBar.IsChecked.Value;
        }

        #endregion Load Prefs

        #region Scroll

        /// <summary>
        /// Timer callback on a thread-pool thread, so all of its work is queued to the dispatcher.
        /// Each tick moves the view down by ScrollStepSize units and pauses at screenful
        /// boundaries. In hands-free mode it also arms the page-turn timer at the bottom.
        /// </summary>
        public void ScrollStep(object state)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // While a pan drag holds mouse capture, auto-scroll skips the tick so it does not
                // fight the drag. A tick queued before the page was left is skipped too, since
                // the timers are disposed by then.
                if (Scroller.IsMouseCaptureWithin || MainWindow.Content != this)
                {
                    return;
                }
                Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset + ScrollStepSize);
                // The remainder against 85% of the viewport height detects crossing a screenful,
                // which leaves a 15% overlap. Example: a viewport of 800 gives 680; with
                // ScrollStepSize 1.5 the offset goes from 679.5 to 681, the remainder 1 is below
                // 1.5, and the timer waits CurrentScrollDelay seconds before ticking again. A
                // remainder of exactly 0, as at the top, does not pause.
                double ratioToOffset = Scroller.VerticalOffset % (Scroller.ViewportHeight * 0.85);
                if (ratioToOffset != 0 && ratioToOffset < ScrollStepSize)
                {
                    ScrollTimer.Change((int)(1000 * CurrentScrollDelay), ScrollInterval);
                }
                // At the bottom in hands-free mode, the one-shot HandsFreeTimer is armed once. The
                // flag stops each later tick at the bottom from pushing the due time back again.
                if (Scroller.VerticalOffset == Scroller.ScrollableHeight && HandsFreeMode && !IsHandsFreeTimerAlreadySetByAutoScrollingToEnd)
                {
                    HandsFreeTimer.Change((int)(1000 * CurrentScrollDelay), Timeout.Infinite);
                    IsHandsFreeTimerAlreadySetByAutoScrollingToEnd = true;
                }
                // Leaving the bottom, for example when the user scrolls up, clears the flag so
                // that reaching the bottom again re-arms the timer.
                if (IsHandsFreeTimerAlreadySetByAutoScrollingToEnd && Scroller.VerticalOffset != Scroller.ScrollableHeight)
                {
                    IsHandsFreeTimerAlreadySetByAutoScrollingToEnd = false;
                }
            }));
        }

        #endregion Scroll

        #region Mouse/Zoom

        /// <summary>
        /// The button label names the order that a click would switch to. InitComics recreates the
        /// rows in the new order, so existing ticks are lost: new checkboxes start unchecked.
        /// </summary>
        public void ToggleSort(object sender, RoutedEventArgs e)
        {
            if (SortByDate)
            {
                ((Button)sender).Content = "Sort By Date";
                SortByDate = false;
            }
            else
            {
                ((Button)sender).Content = "Sort By Name";
                SortByDate = true;
            }
            InitComics();
        }


        /// <summary>
        /// Read when the page is constructed and replaced by InitComics after the global cache is
        /// refreshed. InitComics also sorts this list in place.
        /// </summary>
        private List<ComicBookCache> AllComics { get; set; } = (List<ComicBookCache>)Application.Current.Properties["comic_cache"];

        /// <summary>
        /// True while not zoomed in. The next zoom-in first saves the scroll bar and stretch state,
        /// and ResetZoom sets this back to true.
        /// </summary>
        public bool FirstZoom { get; set; } = true;

        /// <summary>
        /// Vertical scroll bar visibility that ResetZoom restores. ToggleScrollBarVisibility and
        /// UnbindPage keep it current.
        /// </summary>
        public ScrollBarVisibility ScrollBarStateStore { get; set; }

        /// <summary>
        /// Image stretch that ResetZoom restores.
        /// </summary>
        public Stretch StretchStateStore { get; set; }

        /// <summary>
        /// True while the "default" fit mode has applied fill-to-width for the shown collection.
        /// Zoom and offset code then treat the page as unbound.
        /// </summary>
        private bool DefaultAndUnbound { get; set; }

        /// <summary>
        /// The right button zooms out by one 0.2 step.
        /// </summary>
        public void ImageRMDHandler(object sender, MouseEventArgs e)
        {
            ZoomHandler(-0.2);
        }


        /// <summary>
        /// A left press starts a possible drag. It records where the press happened, shows the
        /// grabbing cursor and captures the mouse, so moves and the release reach the image even
        /// outside it. PanPoint is reset only when there is room to scroll.
        /// </summary>
        public void ImageLMDHandler(object sender, MouseEventArgs e)
        {
            ClickPoint = e.GetPosition(ImageBorder);
            ComicImageField.Cursor = GrabbingCursor;
            ComicImageField.CaptureMouse();
            if (Scroller.ScrollableHeight != 0 || Scroller.ScrollableWidth != 0)
            {
                PanPoint = e.GetPosition(ImageBorder);
            }
        }


        /// <summary>
        /// Last pointer position during a drag, relative to ImageBorder. Each move scrolls by the
        /// difference from it.
        /// </summary>
        private Point PanPoint { get; set; }

        /// <summary>
        /// Where the left button went down. A release at exactly the same point counts as a click.
        /// </summary>
        private Point ClickPoint { get; set; }


        /// <summary>
        /// Ends a drag and restores the open-hand cursor. If the pointer has not moved at all since
        /// the press, the click zooms in by 0.2. Any movement, even one unit, makes it a pan only.
        /// </summary>
        public void ImageLMUHandler(object sender, MouseEventArgs e)
        {
            if (ComicImageField.IsMouseCaptured)
            {
                ComicImageField.Cursor = GrabCursor;
                ComicImageField.ReleaseMouseCapture();
            }
            if ((Mouse.GetPosition(ImageBorder) - ClickPoint).Length == 0)
            {
                ZoomHandler(0.2);
            }
        }


        /// <summary>
        /// While the mouse is captured, scrolls opposite to the pointer's motion so the page
        /// follows the hand. Example: with PanPoint.Y at 300 and the pointer now at 280, the view
        /// scrolls down by 20.
        /// </summary>
        public void ImageMMHandler(object sender, MouseEventArgs e)
        {
            if (ComicImageField.IsMouseCaptured)
            {
                Scroller.ScrollToHorizontalOffset(Scroller.HorizontalOffset - e.GetPosition(ImageBorder).X + PanPoint.X);
                Scroller.ScrollToVerticalOffset(Scroller.VerticalOffset - e.GetPosition(ImageBorder).Y + PanPoint.Y);
                PanPoint = e.GetPosition(ImageBorder);
            }
        }

        /// <summary>
        /// On Return, sets the image's width. "auto", 0, negative values and any width above
        /// ImageBorder.ActualWidth - 30 all give NaN, which lets the image size itself. For
        /// example, with a 1200-wide border, 1170 is kept and 1171 reverts to AUTO.
        /// </summary>
        private void WidthFieldKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (WidthField.Text.ToLower() == "auto")
                {
                    // Turning "auto" into 0 sends it down the same path as a non-positive width.
                    WidthField.Text = "0";
                }
                try
                {
                    double width = double.Parse(WidthField.Text);
                    if (width <= 0 || width > ImageBorder.ActualWidth - 30)
                    {
                        ComicImageField.Width = double.NaN;
                        ShowTemporaryMessage("Width: Auto");
                        WidthField.Text = "AUTO";
                    }
                    else
                    {
                        ComicImageField.Width = width;
                        ShowTemporaryMessage("Width: " + width);
                        WidthField.Text = width.ToString();
                    }
                }
                catch (Exception ex)
                {
                    // Unparsable text shows the exception message and also falls back to automatic
                    // width.
                    ShowTemporaryMessage(ex.Message);
                    ComicImageField.Width = double.NaN;
                }
                Scroller.Focus();
            }
        }



        /// <summary>
        /// Keeps the same point of the page centred when the content size changes. Ordinary
        /// scrolling only records the viewport centre as a fraction of the extent; a change in
        /// extent, from zoom or a width change, scrolls back to that fraction. Example: offset 200,
        /// viewport 400 and extent 1000 record 0.4; if the extent doubles to 2000, the new offset
        /// is 0.4 × 2000 − 200 = 600.
        /// </summary>
        private void ScrollChangedHandler(object sender, ScrollChangedEventArgs e)
        {
            var scroller = sender as ScrollViewer;
            if (e.ExtentWidthChange != 0 || e.ExtentHeightChange != 0)
            {
                // The scroll calls here raise this event again with no extent change, and that
                // pass just records the fractions anew.
                scroller.ScrollToHorizontalOffset(CalculateOffset(e.ExtentWidth, e.ViewportWidth, scroller.ScrollableWidth, ScrollerRelX));
                scroller.ScrollToVerticalOffset(CalculateOffset(e.ExtentHeight, e.ViewportHeight, scroller.ScrollableHeight, ScrollerRelY));
            }
            else
            {
                ScrollerRelX = (e.HorizontalOffset + 0.5 * e.ViewportWidth) / e.ExtentWidth;
                ScrollerRelY = (e.VerticalOffset + 0.5 * e.ViewportHeight) / e.ExtentHeight;
            }
        }

        /// <summary>
        /// Horizontal centre of the viewport as a fraction of the extent, kept by
        /// ScrollChangedHandler.
        /// </summary>
        private double ScrollerRelX { get; set; }

        /// <summary>
        /// Vertical counterpart of ScrollerRelX.
        /// </summary>
        private double ScrollerRelY { get; set; }


        /// <summary>
        /// Turns a remembered centre fraction back into an offset. A negative result, or an
        /// infinite or NaN one caused by an earlier zero extent, is replaced. Unbound modes use 0;
        /// bound mode uses half the scroll range, which centres the content. Example: fraction 0.1,
        /// extent 1000 and viewport 400 give −100, so bound mode with 600 scrollable uses 300.
        /// </summary>
        private double CalculateOffset(double extent, double viewPort, double scrollWidth, double relBefore)
        {
            var offset = relBefore * extent - 0.5 * viewPort;
            if (offset < 0 || double.IsInfinity(offset) || double.IsNaN(offset))
            {
                if (((string)BoundsToggle.Tag) == "unbound" || DefaultAndUnbound)
                {
                    offset = 0;
                }
                else
                {
                    offset = 0.5 * scrollWidth;
                }
            }
            return offset;
        }


        /// <summary>
        /// Changes the zoom held in st's ScaleX and ScaleY by delta, and does nothing when no image
        /// is shown. The first zoom-in stores the current vertical scroll bar visibility and
        /// stretch so ResetZoom can restore them, then switches to Uniform with both scroll bars on
        /// Auto.
        /// </summary>
        public void ZoomHandler(double delta)
        {
            if (ComicImageField.Source == null) { return; }

            if (delta > 0)
            {
                if (FirstZoom)
                {
                    ScrollBarStateStore = Scroller.VerticalScrollBarVisibility;
                    Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    Scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    StretchStateStore = ComicImageField.Stretch;
                    ComicImageField.Stretch = Stretch.Uniform;
                    FirstZoom = false;
                }

                // Steps the scale until the image's laid-out size has not shrunk. UpdateLayout
                // makes the sizes read next reflect the change. In the unbound modes the loop
                // keeps stepping while there is still no horizontal scroll room, so the image
                // grows until it is wider than the viewport.
                while (true)
                {
                    double origWidth = ComicImageField.ActualWidth;
                    double origHeight = ComicImageField.ActualHeight;
                    st.ScaleX += delta;
                    st.ScaleY += delta;
                    ComicImageField.UpdateLayout();
                    double widthDiff = ComicImageField.ActualWidth - origWidth;
                    double heightDiff = ComicImageField.ActualHeight - origHeight;

                    if (Scroller.ScrollableWidth == 0)
                    {
                        if (((string)BoundsToggle.Tag) == "unbound")
                        {
                            continue;
                        }
                        else if (DefaultAndUnbound)
                        {
                            continue;
                        }
                    }

                    if (heightDiff >= 0 && widthDiff >= 0)
                    {
                        break;
                    }
                }
            }
            else
            {
                // In bound mode a zoom-out applies only while the result stays above 1. In the
                // unbound modes it applies while there is still horizontal scroll room.
                if (((string)BoundsToggle.Tag != "unbound" && !DefaultAndUnbound && (st.ScaleX + delta) > 1)
                 || (((string)BoundsToggle.Tag == "unbound" || DefaultAndUnbound) && Scroller.ScrollableWidth != 0)
                )
                {
                    st.ScaleX += delta;
                    st.ScaleY += delta;
                }
            }

            // Once a further step out would reach 1 or less, ResetZoom restores the unzoomed
            // layout. Example in bound mode: at ScaleX 1.2, a −0.2 step would reach about 1, so
            // the scale is left alone above and ResetZoom then sets it to 1.
            if ((st.ScaleX + delta) <= 1 && delta < 0)
            {
                ResetZoom();
            }
        }


        /// <summary>
        /// Undoes zoom only when zoomed in, that is, when the scale is above 1 and a zoom-in was
        /// recorded. It restores the stored stretch and vertical scroll bar, disables the
        /// horizontal bar and sets both scales to 1. FirstZoom returns to true so the next zoom-in
        /// saves state again. Page loads call this, so pages open unzoomed.
        /// </summary>
        public void ResetZoom()
        {
            if (st.ScaleX > 1 && !FirstZoom)
            {
                ComicImageField.Stretch = StretchStateStore;
                Scroller.VerticalScrollBarVisibility = ScrollBarStateStore;
                Scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                st.ScaleX = st.ScaleY = 1;
                FirstZoom = true;
            }
        }

        #endregion Mouse/Zoom

        #region UI

        /// <summary>
        /// If nothing among the visible rows is ticked, Enter reads every visible collection. Each
        /// visible checkbox is ticked and each one hidden by the search filter is unticked, so only
        /// what the filter shows is read. If a visible row is already ticked, the current selection
        /// is used as is.
        /// </summary>
        public void HandleEnterPressed()
        {
            bool none_checked = true;
            foreach (FrameworkElement o in ExistingComicBooks.Children)
            {
                if (o.GetType() == typeof(CheckBox) && o.Visibility == Visibility.Visible)
                {
                    if (((CheckBox)o).IsChecked == true)
                    {
                        none_checked = false;
                        break;
                    }
                }
            }
            if (none_checked)
            {
                foreach (FrameworkElement o in ExistingComicBooks.Children)
                {
                    if (o.GetType() == typeof(CheckBox))
                    {
                        if (o.Visibility == Visibility.Collapsed)
                        {
                            ((CheckBox)o).IsChecked = false;
                        }
                        else
                        {
                            ((CheckBox)o).IsChecked = true;
                        }
                    }
                }
            }
            GoForComics(null, null);
        }


        /// <summary>
        /// While the panels are hidden and no drag is in progress, moving within 20 units of the
        /// page's top or bottom edge reveals them. At the bottom edge the scroller also jumps to
        /// its end.
        /// </summary>
        private void CheckMouseCoordsToShowCollapsedElements(object sender, MouseEventArgs e)
        {
            double mouse_y = e.GetPosition(this).Y;
            if (IsExtraneousHidden && !ComicImageField.IsMouseCaptured)
            {
                if (mouse_y < 20)
                {
                    ShowExtraneous();
                }
                else if (mouse_y > this.ActualHeight - 20)
                {
                    ShowExtraneous();
                    Scroller.ScrollToBottom();
                }
            }
        }


        public void HideExtraneousClick(object toggle, RoutedEventArgs e)
        {
            HideExtraneous();
        }

        public void SetFocusToSearchBox(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(SearchBox);
        }


        /// <summary>
        /// Collapses every child of MainDockPanel except the image and details borders, and
        /// unchecks the options toggle. Edge hovering and Escape bring the panels back through
        /// ShowExtraneous.
        /// </summary>
        public void HideExtraneous()
        {
            foreach (UIElement o in MainDockPanel.Children)
            {
                if (o != ImageBorder && o != DetailsBorder)
                {
                    o.Visibility = Visibility.Collapsed;
                }
            }
            ShowOptionsButton.IsChecked = false;
            IsExtraneousHidden = true;
        }


        /// <summary>
        /// Makes each collapsed panel visible at opacity 0 and fades it in with the shared
        /// FadeAnimation. The image and details borders are left as they are.
        /// </summary>
        public void ShowExtraneous()
        {
            foreach (UIElement o in MainDockPanel.Children)
            {
                if (o != ImageBorder && o != DetailsBorder)
                {
                    o.Opacity = 0;
                    o.Visibility = Visibility.Visible;
                    o.BeginAnimation(OpacityProperty, FadeAnimation);
                }
            }

            IsExtraneousHidden = false;
        }


        /// <summary>
        /// True between HideExtraneous and ShowExtraneous. It gates the edge-hover reveal.
        /// </summary>
        public bool IsExtraneousHidden { get; set; }

        #endregion

        #region Handlers

        /// <summary>
        /// Adds delta to the number of units moved per scroll tick. No bounds are applied here.
        /// </summary>
        public void ChangeScrollSpeed(double delta)
        {
            ScrollStepSize += delta;
        }


        /// <summary>
        /// Applies the hide-scroll-bar preference, but only when the vertical bar is not Disabled.
        /// It is Disabled in bound mode (BindPage). ScrollBarStateStore is updated too, so
        /// ResetZoom restores the preferred visibility rather than an older one.
        /// </summary>
        public void ToggleScrollBarVisibility(object sender, RoutedEventArgs e)
        {
            if (Scroller.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
            {
                if (HideScrollBar.IsChecked.Value)
                {
                    Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    ScrollBarStateStore = ScrollBarVisibility.Hidden;
                }
                else
                {
                    Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ScrollBarStateStore = ScrollBarVisibility.Auto;
                }
            }
        }


        /// <summary>
        /// With borders hidden, the image and details borders get zero thickness and the details
        /// panel gets zero padding. Otherwise both borders copy SettingsBorder's thickness, and the
        /// details panel gets 5 units of padding top and bottom.
        /// </summary>
        public void ToggleImageBorder(object sender, RoutedEventArgs e)
        {
            if (HideImageBorder.IsChecked.Value)
            {
                ImageBorder.BorderThickness = new Thickness(0);
                DetailsBorder.BorderThickness = ImageBorder.BorderThickness;
                DetailsBorder.Padding = ImageBorder.BorderThickness;
            }
            else
            {
                ImageBorder.BorderThickness = SettingsBorder.BorderThickness;
                DetailsBorder.BorderThickness = SettingsBorder.BorderThickness;
                DetailsBorder.Padding = new Thickness(0, 5, 0, 5);
            }
        }


        /// <summary>
        /// Must run before leaving the page. It saves preferences, releases the image source,
        /// writes read state and disposes the cursors and both timers. Each collection's comic list
        /// is rewritten in full only when pages were removed for missing images.
        /// </summary>
        public void CleanBeforeNavigateAway()
        {
            SavePreferencesToUserConfig();
            ComicImageField.Source = null;
            UpdateReadComics();
            GrabbingCursor.Dispose(); GrabCursor.Dispose();
            ScrollTimer.Dispose();
            HandsFreeTimer.Dispose();

            if (ComicsHaveBeenDeletedForMissingImages)
            {
                foreach (ComicBookCache cache in AllComics)
                {
                    IOWrapper.SaveComicJson(cache.Config.PathToFolder, cache.Comics);
                }
            }
        }


        /// <summary>
        /// Unless the search box or the limit field has keyboard focus, where a space must be
        /// typed, space does one of three things. At the bottom of a page that is not the last, it
        /// goes to the next page; otherwise it turns auto-scroll off, or back on. Starting uses due
        /// time 0, so the first tick is immediate.
        /// </summary>
        public void HandleSpacePressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!(SearchBox.IsKeyboardFocused || LimitNumberOfEachField.IsKeyboardFocused))
            {
                if (Scroller.VerticalOffset == Scroller.ScrollableHeight && CurrentComicIndex != ComicsPool.Count - 1)
                {
                    GoToNextComic();
                }
                else if (ScrollOn)
                {
                    ScrollTimer.Change(Timeout.Infinite, ScrollInterval);
                    ScrollOn = false;
                }
                else
                {
                    ScrollTimer.Change(0, ScrollInterval);
                    ScrollOn = true;
                }
                // Hands-free calls pass null, so only a real key event is marked handled, which
                // stops it from reaching further handlers.
                if (e != null) { e.Handled = true; }
            }
        }


        /// <summary>
        /// Stops auto-scroll, returns to the top, undoes zoom and reveals the hidden panels.
        /// </summary>
        public void HandleEscapePressed()
        {
            ScrollTimer.Change(Timeout.Infinite, ScrollInterval);
            Scroller.ScrollToVerticalOffset(0);
            ScrollOn = false;
            ResetZoom();
            ShowExtraneous();
        }


        public void BackButtonClicked(object sender, RoutedEventArgs e)
        {
            // Cleanup runs before the content switch, so settings and read state are written while
            // the controls still hold them.
            CleanBeforeNavigateAway();
            MainWindow.ChangeContent(this, new MainMenuPage());
        }


        /// <summary>
        /// Copies the shown page into the favourites folder and appends a cloned entry with the new
        /// file name to that folder's comic list. The list file and a favourites config are created
        /// if absent. The button is enabled only while CurrentComicIndex is inside the pool
        /// (CheckNavButtons), and the indexing here relies on that.
        /// </summary>
        public void FavouriteButtonClicked(object sender, RoutedEventArgs e)
        {
            Comic comic_to_favourite = ComicsPool[CurrentComicIndex].Comic;
            DirectoryInfo directory_info = new DirectoryInfo(Settings.Default.FavouritesDirectory);
            try
            {
                // A missing folder ends the method here with a message; CheckFolder signals it
                // with an IOException.
                IOWrapper.CheckFolder(directory_info);
            }
            catch (IOException)
            {
                IOWrapper.OutputText(string.Format("Unable to save to {0} - it doesn't exist", directory_info.Name), false, false);
                return;
            }
            string tentative_path_to_comic_details = Path.Combine(Settings.Default.FavouritesDirectory, (string)Application.Current.Properties["comic_details_filename"]);
            if (!File.Exists(tentative_path_to_comic_details))
            {
                // An empty file is created so that Load has something to read. A null result from
                // Load becomes a new empty list.
                File.Create(tentative_path_to_comic_details).Dispose();
            }
            List<Comic> comics = IOWrapper.Load<List<Comic>>(tentative_path_to_comic_details) ?? new List<Comic>();
            foreach (Comic comic in comics)
            {
                // A stored entry whose CompareTo against the shown page returns 0 counts as
                // already favourited, and nothing is copied.
                if (comic.CompareTo(comic_to_favourite) == 0)
                {
                    IOWrapper.OutputText(string.Format("{0} Page {1}is already favourited", comic_to_favourite.Name, comic_to_favourite.CardinalID), false, false);
                    return;
                }
            }
            string full_filename = Path.Combine(ComicsPool[CurrentComicIndex].DirectoryInfo.FullName, comic_to_favourite.ImageFilename);
            // Example: Name "Tales", CardinalID 7 and a .png image give "Tales Page 0007.png",
            // since D4 pads the page number to four digits. File.Copy without the overwrite flag
            // throws if that name already exists in the folder.
            string new_filename = string.Format("{0} Page {1}{2}",
                comic_to_favourite.Name, comic_to_favourite.CardinalID.ToString("D4"), Path.GetExtension(full_filename));
            string new_full_filename = Path.Combine(Settings.Default.FavouritesDirectory, new_filename);
            File.Copy(full_filename, new_full_filename);
            // The clone is given the copied file's name before it is added to the favourites list.
            Comic new_comic = (Comic)comic_to_favourite.Clone();
            new_comic.ImageFilename = new_filename;
            comics.Add(new_comic);
            IOWrapper.SaveComicJson(directory_info, comics);
            string tentative_path_to_config = Path.Combine(Settings.Default.FavouritesDirectory, (string)Application.Current.Properties["config_filename"]);
            // A config is written only when none exists, so a favourites folder that already has
            // one keeps it.
            if (!File.Exists(tentative_path_to_config))
            {
                ComicConfig config = new ComicConfig
                {
                    Authors = "Favourites - Various Authors",
                    Name = "Favourites Collection",
                    RandomiseByDefault = false,
                    FillToWidthByDefault = false,
                    UserSelectors = new List<ConfigLevelSelector>()
                };
                config.SaveConfigToFile(tentative_path_to_config, true);
            }
            IOWrapper.OutputText(string.Format("{0} Page {1} saved to favourites folder.", comic_to_favourite.Name, comic_to_favourite.CardinalID) + "\n(Additions will take effect when you leave the Read Page)", false, false);
        }


        /// <summary>
        /// Writes back each collection read in the last GoForComics. When SaveRead is checked,
        /// pages shown this session are marked read; then LastRead is set to now, the config and
        /// comic list are saved and the read count is refreshed. The list is cleared afterwards, so
        /// each collection is written once per batch.
        /// </summary>
        public void UpdateReadComics()
        {
            foreach (ComicBookCache cache in ListOfCachesToUpdate)
            {
                if (SaveReadCheckBox.IsChecked.Value)
                {
                    foreach (Comic comic in cache.Comics)
                    {
                        if (ReadComics.Contains(comic))
                        {
                            comic.HasBeenRead = true;
                        }
                    }
                }
                cache.Config.LastRead = DateTime.Now;

                string path = Path.Combine(cache.Config.PathToFolder.FullName, (string)Application.Current.Properties["config_filename"]);
                cache.Config.SaveConfigToFile(path, true);
                IOWrapper.SaveComicJson(cache.Config.PathToFolder, cache.Comics);
                cache.UpdateNumberOfReadComics();
            }
            ListOfCachesToUpdate.Clear();
        }


        /// <summary>
        /// Collections picked by GoForComics, waiting for UpdateReadComics to save them.
        /// </summary>
        private List<ComicBookCache> ListOfCachesToUpdate { get; set; } = new List<ComicBookCache>();


        /// <summary>
        /// Rebuilds the collection grid. It refreshes the global cache, re-adds the two header
        /// blocks from Resources, sorts, then adds one row per collection with a checkbox in column
        /// 0 and the relative path in column 1. If the refresh throws an IOException, the grid is
        /// left empty after the message is shown.
        /// </summary>
        public void InitComics()
        {
            ExistingComicBooks.Children.Clear();
            ComicCheckBoxes.Clear();
            try
            {
                IOWrapper.UpdateGlobalCache();
            }
            catch (IOException e)
            {
                IOWrapper.OutputText(e.Message, false, false);
                return;
            }
            AllComics = (List<ComicBookCache>)Application.Current.Properties["comic_cache"];

            ExistingComicBooks.Children.Add((TextBlock)Resources["NameHeader"]);
            ExistingComicBooks.Children.Add((TextBlock)Resources["PathHeader"]);
            if (SortByDate)
            {
                // Most recently read first, because b is compared with a. Never-read collections
                // hold the default date and so sort last.
                AllComics.Sort((ComicBookCache a, ComicBookCache b) => b.Config.LastRead.CompareTo(a.Config.LastRead));
            }
            else
            {
                // Name order from A to Z, ignoring letter case.
                AllComics.Sort((ComicBookCache a, ComicBookCache b) => (a.Config.Name.ToLower()).CompareTo(b.Config.Name.ToLower()));
            }
            // New rows are numbered after the grid's existing row definitions.
            int row_number = ExistingComicBooks.RowDefinitions.Count;

            foreach (ComicBookCache cache in AllComics)
            {
                RowDefinition row = new RowDefinition();
                row.Height = GridLength.Auto;
                ExistingComicBooks.RowDefinitions.Add(row);

                CheckBox check_box = new CheckBox();

                TextBlock path_text_block = new TextBlock();
                path_text_block.Style = (Style)Application.Current.Resources["TextStyle02"];
                path_text_block.Text = cache.Config.RelativePathToFolder;
                path_text_block.TextWrapping = TextWrapping.NoWrap;
                path_text_block.TextTrimming = TextTrimming.CharacterEllipsis;
                path_text_block.VerticalAlignment = VerticalAlignment.Center;
                path_text_block.ToolTip = cache.Config.PathToFolder.FullName;
                path_text_block.Cursor = Cursors.Hand;
                path_text_block.Margin = new Thickness(10, 0, 5, 0);
                // Clicking the path toggles the row's checkbox. Each pass of the loop declares its
                // own check_box, so every handler targets its own row.
                path_text_block.MouseDown += (object o, MouseButtonEventArgs ev) =>
                {
                    check_box.IsChecked = !check_box.IsChecked;
                };
                // Both cells of a row carry the collection in Tag. NarrowComicSelection uses it to
                // filter, and GoForComics uses it to read the selection.
                path_text_block.Tag = cache;
                Grid.SetColumn(path_text_block, 1);
                Grid.SetRow(path_text_block, row_number);
                ExistingComicBooks.Children.Add(path_text_block);

                check_box.Style = (Style)Application.Current.Resources["CheckBoxStyle"];
                check_box.FontSize = path_text_block.FontSize;
                // The label shows read and total counts after the name, such as "(3/40)". A
                // collection with no comic list counts as 0. GoForComics rebuilds the same text
                // after saving read state.
                check_box.Content = string.Format("{0}  ({1}/{2})", cache.Config.Name, cache.NumberOfReadComic, cache.Comics?.Count ?? 0);
                // A LastRead equal to default(DateTime) shows as "Never".
                string last_read = cache.Config.LastRead == new DateTime() ? "Never" : cache.Config.LastRead.ToShortDateString();
                check_box.ToolTip = string.Format("{0}  ({1}/{2})", cache.Config.Name, cache.NumberOfReadComic, cache.Comics?.Count ?? 0) + string.Format("\nLast Read: {0}", last_read);
                check_box.Tag = cache;
                check_box.Margin = new Thickness(0, 5, 10, 0);
                Grid.SetColumn(check_box, 0);
                Grid.SetRow(check_box, row_number);
                ExistingComicBooks.Children.Add(check_box);
                ComicCheckBoxes.Add(check_box);

                row_number++;
            }
        }



        /// <summary>
        /// One generator shared by shuffling and by random insertion in GoForComics.
        /// </summary>
        private Random RandomGenerator { get; set; } = new Random();


        /// <summary>
        /// A Fisher–Yates shuffle working forwards: step i swaps position i with a random position
        /// from 0 to i, which gives each ordering an equal chance. Example on [a,b,c]: at i=0, a
        /// swaps with itself; at i=1 the pick is 0 or 1; at i=2 it is 0, 1 or 2. An empty list is
        /// left unchanged.
        /// </summary>
        public void ShuffleList<T>(List<T> pool)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                int randomIndex = RandomGenerator.Next(i + 1);
                T item = pool[randomIndex];
                pool[randomIndex] = pool[i];
                pool[i] = item;
            }
        }


        /// <summary>
        /// Removes every child of DetailsPanel not tagged "keep". The index advances only past kept
        /// children, because a removal shifts later children down into the same index. Every child
        /// must be a TextBox, or the cast throws.
        /// </summary>
        public void RemoveSelectors()
        {
            int i = 0;
            while (i < DetailsPanel.Children.Count)
            {
                TextBox selector = (TextBox)DetailsPanel.Children[i];
                if ((string)selector?.Tag != "keep")
                {
                    DetailsPanel.Children.Remove(selector);
                }
                else
                {
                    i++;
                }
            }
        }


        /// <summary>
        /// The same removal pass for DetailCheckBoxesPanel, whose children must all be CheckBoxes.
        /// </summary>
        public void RemoveSelectorCheckBoxes()
        {
            int i = 0;
            while (i < DetailCheckBoxesPanel.Children.Count)
            {
                CheckBox selector = (CheckBox)DetailCheckBoxesPanel.Children[i];
                if ((string)selector?.Tag != "keep")
                {
                    DetailCheckBoxesPanel.Children.Remove(selector);
                }
                else
                {
                    i++;
                }
            }
        }


        /// <summary>
        /// Builds the text box for custom selector i. As a side effect it adds the box's show/hide
        /// checkbox, numbered from 1, to DetailCheckBoxesPanel. The caller adds the returned text
        /// box to DetailsPanel.
        /// </summary>
        public TextBox MakeSelector(ComicLevelSelector selector, int i, ComicBookCache cache)
        {
            TextBox selector_box = new TextBox
            {
                Style = (Style)Application.Current.Resources["DetailsStyle"],
                Text = selector.Value
            };
            CheckBox box = new CheckBox();

            box.IsChecked = true;
            box.Margin = new Thickness(4);
            box.Style = (Style)Resources["DetailsCheckBoxStyle"];
            box.Content = string.Format("Custom Selector #{0}", i + 1);
            // When the collection's visibility bitset has an entry for i, the checkbox starts from
            // that entry and writes changes back to it. Otherwise it starts checked and its
            // changes are not stored.
            if (cache.CustomSelectorsVisibilityBitset != null && cache.CustomSelectorsVisibilityBitset.Count > i)
            {
                box.IsChecked = cache.CustomSelectorsVisibilityBitset[i];
                // The handlers capture the parameter i, which is fixed for this call, so each
                // checkbox updates its own bit.
                box.Checked += (object o, RoutedEventArgs e) => { cache.CustomSelectorsVisibilityBitset[i] = true; };
                box.Unchecked += (object o, RoutedEventArgs e) => { cache.CustomSelectorsVisibilityBitset[i] = false; };
            }

            // The checkbox is enabled only while AnyCheck is checked.
            Binding enabled_binding = new Binding
            {
                Source = AnyCheck,
                Path = new PropertyPath("IsChecked")
            };
            BindingOperations.SetBinding(box, IsEnabledProperty, enabled_binding);
            DetailCheckBoxesPanel.Children.Add(box);

            // The text box shows while its checkbox is checked and collapses otherwise, since
            // BooleanToVisibilityConverter maps false to Collapsed.
            Binding visibility_binding = new Binding
            {
                Source = box,
                Path = new PropertyPath("IsChecked"),
                Converter = new BooleanToVisibilityConverter()
            };
            BindingOperations.SetBinding(selector_box, Control.VisibilityProperty, visibility_binding);

            return selector_box;
        }

        /// <summary>
        /// The collection whose folder has the same full path. First() throws if none has.
        /// </summary>
        private ComicBookCache CacheForFolder(DirectoryInfo folder)
        {
            return AllComics.Where(c => c.Config.PathToFolder.FullName == folder.FullName).First();
        }

        /// <summary>
        /// Drops the current page from its collection and from the pool, and sets the flag that
        /// makes CleanBeforeNavigateAway rewrite every collection's comic list. The pool removal
        /// uses CurrentComicIndex, not the comic argument.
        /// </summary>
        private void RemoveComic(Comic comic)
        {
            CacheForFolder((DirectoryInfo)ComicImageField.Tag).Comics.Remove(comic);
            ComicsPool.Remove(ComicsPool[CurrentComicIndex]);
            ComicsHaveBeenDeletedForMissingImages = true;
        }

        /// <summary>
        /// Set by RemoveComic and checked when leaving the page.
        /// </summary>
        private bool ComicsHaveBeenDeletedForMissingImages { get; set; }



        /// <summary>
        /// Shows ComicsPool[CurrentComicIndex], so the index must be in range. It loads the image,
        /// fills the name, author, URL and selector widgets, applies default fit, sets the scroll
        /// delay, resets zoom and scroll, restarts auto-scroll if it is on and records the page as
        /// read. Callers restore the index if it returns false.
        /// </summary>
        public bool FillPageWithCurrentComic()
        {
            Comic comic = ComicsPool[CurrentComicIndex].Comic;
            // The folder is stored in the image Tag so other handlers can find the owning
            // collection by comparing the folders' full paths.
            ComicImageField.Tag = ComicsPool[CurrentComicIndex].DirectoryInfo;
            bool problem = false;

            string full_filename = null;
            try
            {
                full_filename = Path.Combine(ComicsPool[CurrentComicIndex].DirectoryInfo.FullName, comic.ImageFilename);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not held open
                // afterwards and decode errors surface inside this try.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(full_filename);
                image.EndInit();
                ComicImageField.Source = image;
            }
            catch (NotSupportedException)
            {
                // An image format that WPF cannot decode shows the unsupported-file placeholder.
                ComicImageField.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/UnsupportedFiletype.png"));
                problem = true;
            }
            catch (FileNotFoundException)
            {
                // A missing file shows the not-found placeholder. Exception types other than the
                // three caught here are not handled.
                ComicImageField.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/ImageNotFound.png"));
                problem = true;
            }
            catch (ArgumentNullException)
            {
                // A null ImageFilename makes Path.Combine throw ArgumentNullException, and it gets
                // the same not-found placeholder.
                ComicImageField.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/ImageNotFound.png"));
                problem = true;
            }

            // Restarts the fade-in from opacity 0 for the new image.
            ComicImageField.BeginAnimation(OpacityProperty, FadeAnimation);

            ComicBookCache cache = CacheForFolder(ComicsPool[CurrentComicIndex].DirectoryInfo);

            ComicNameField.Text = string.Format("{0} - Page {1}", cache.Config.Name, comic.CardinalID.ToString());
            if (problem)
            {
                // For a placeholder, the path that failed is shown under the title. It stays null
                // if building the path threw.
                ComicNameField.Text += string.Format("\nFile Name: {0}", full_filename);
            }
            ComicAuthorField.Text = cache.Config.Authors;
            ComicURLField.Text = comic.ComicURL;

            // Selector widgets from the previous page are removed before this page's are added.
            RemoveSelectors();
            RemoveSelectorCheckBoxes();
            for (int i = 0; i < comic.ComicSelectors.Count; i++)
            {
                ComicLevelSelector selector = comic.ComicSelectors[i];
                DetailsPanel.Children.Add(MakeSelector(selector, i, cache));
            }

            // In "default" fit mode, the collection's FillToWidthByDefault decides for each page
            // between fit and fill-to-width.
            if (((string)BoundsToggle.Tag) == "default")
            {
                DefaultBindPage();
            }

            // calculate where to scroll to
            double current_pos = 0;
            while (current_pos < Scroller.ScrollableHeight)
            {
                current_pos += Scroller.ViewportHeight;
                VerticalPointsToPauseScroll.Add((long)current_pos);
                Console.WriteLine(current_pos + " : " + (long)current_pos);
            }

            // AUTO re-reads the delay from each page's own collection. A zero or negative delay
            // falls back to DefaultScrollDelay.
            if (ScrollDelayMode == ScrollDelayModes.AUTO)
            {
                CurrentScrollDelay = cache.Config.DefaultScrollDelay;
            }
            if (CurrentScrollDelay <= 0)
            {
                CurrentScrollDelay = DefaultScrollDelay;
            }

            // Zoom is undone and layout updated before scrolling to the top, so the view starts at
            // the top of the new page at its final size.
            ResetZoom();
            Scroller.UpdateLayout();
            Scroller.ScrollToTop();
            Scroller.Focus();

            // A new page has not armed the hands-free timer yet.
            IsHandsFreeTimerAlreadySetByAutoScrollingToEnd = false;
            if (HandsFreeMode)
            {
                ScrollOn = true;
            }
            if (ScrollOn)
            {
                // Scrolling resumes only after the delay, so the top of each page holds still
                // first; a delay of 3 gives a due time of 3000 ms.
                ScrollTimer.Change((int)(1000 * CurrentScrollDelay), ScrollInterval);
            }
            ReadComics.Add(comic);

            return true;
        }


        /// <summary>
        /// Enables First and Previous when not on page 0, and Next and Last when not on the last
        /// page. Example with an empty pool after GoForComics: the index is -1, so all four are
        /// off, no message shows and Favourite is off too.
        /// </summary>
        public void CheckNavButtons()
        {
            if (CurrentComicIndex > 0)
            {
                FirstButton.IsEnabled = true;
                PreviousButton.IsEnabled = true;
            }
            else
            {
                PreviousButton.IsEnabled = false;
                FirstButton.IsEnabled = false;
            }
            if (CurrentComicIndex < ComicsPool.Count - 1)
            {
                LastButton.IsEnabled = true;
                NextButton.IsEnabled = true;
            }
            else
            {
                LastButton.IsEnabled = false;
                NextButton.IsEnabled = false;
                if (ComicsPool.Count != 0)
                {
                    // Shown each time the last page of a non-empty pool is displayed or
                    // re-checked.
                    ShowTemporaryMessage("~ Last Page ~");
                }
            }
            // Favourite is enabled whenever a page of the pool is shown.
            if (CurrentComicIndex >= 0 && CurrentComicIndex < ComicsPool.Count)
            {
                FavouriteButton.IsEnabled = true;
            }
            else
            {
                FavouriteButton.IsEnabled = false;
            }
        }


        /// <summary>
        /// Increments the index first, then loads. Stepping past the end, or a false return from
        /// loading, restores the previous index. Example: a pool of 3 at index 2 steps to 3, which
        /// is out of range, so the index returns to 2 and the image is left unchanged.
        /// </summary>
        public void GoToNextComic()
        {
            if (++CurrentComicIndex >= ComicsPool.Count || !FillPageWithCurrentComic())
            {
                --CurrentComicIndex;
            }
            CheckNavButtons();
        }


        /// <summary>
        /// Mirror of GoToNextComic: at index 0, the decrement to -1 is undone.
        /// </summary>
        public void GoToPreviousComic()
        {
            if (--CurrentComicIndex < 0 || !FillPageWithCurrentComic())
            {
                ++CurrentComicIndex;
            }
            CheckNavButtons();
        }


        /// <summary>
        /// Fits the whole page in view: Uniform stretch with the vertical bar disabled, zoom
        /// undone, view scrolled to the top. Clears DefaultAndUnbound.
        /// </summary>
        public void BindPage()
        {
            ComicImageField.Stretch = Stretch.Uniform;
            Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            ResetZoom();
            DefaultAndUnbound = false;
            Scroller.UpdateLayout();
            Scroller.ScrollToTop();
        }


        /// <summary>
        /// Fill-to-width: Fill stretch with the vertical bar hidden or on Auto, per preference.
        /// Both settings are also stored as the state ResetZoom restores, so undoing zoom returns
        /// to this mode's look.
        /// </summary>
        public void UnbindPage()
        {
            DefaultAndUnbound = false;
            ComicImageField.Stretch = System.Windows.Media.Stretch.Fill;
            if (HideScrollBar.IsChecked.Value)
            {
                Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            StretchStateStore = ComicImageField.Stretch;
            ScrollBarStateStore = Scroller.VerticalScrollBarVisibility;
            Scroller.UpdateLayout();
            Scroller.ScrollToTop();
        }


        /// <summary>
        /// Picks bound or unbound from the shown collection's FillToWidthByDefault; with no page
        /// shown (Tag null) it binds. DefaultAndUnbound is set after UnbindPage because UnbindPage
        /// clears it.
        /// </summary>
        public void DefaultBindPage()
        {
            if (ComicImageField.Tag != null)
            {
                ComicBookCache cache = CacheForFolder((DirectoryInfo)ComicImageField.Tag);

                if (ComicImageField.Tag != null && cache.Config.FillToWidthByDefault)
                {
                    UnbindPage();
                    DefaultAndUnbound = true;
                }
                else
                {
                    BindPage();
                }
            }
            else
            {
                BindPage();
            }
        }


        /// <summary>
        /// Cycles the fit mode bound → default → unbound → bound and stores the mode in
        /// BoundsToggle.Tag, which CalculateOffset, ZoomHandler and FillPageWithCurrentComic read.
        /// The scroll bar preference is re-applied after each change; in bound mode the disabled
        /// bar is left alone.
        /// </summary>
        public void BoundButtonClicked(object sender, RoutedEventArgs e)
        {
            string current_bounded_state = (string)BoundsToggle.Tag;
            if (current_bounded_state == "bound")
            {
                DefaultBindPage(); BoundsToggle.Content = "Default"; BoundsToggle.Tag = "default";
            }
            else if (current_bounded_state == "default")
            {
                UnbindPage(); BoundsToggle.Tag = "unbound"; BoundsToggle.Content = "Unbound";
            }
            else if (current_bounded_state == "unbound")
            {
                BindPage(); BoundsToggle.Tag = "bound"; BoundsToggle.Content = "Bound";
            }
            ToggleScrollBarVisibility(null, null);
        }

        #endregion

        #region Lief Business

        /// <summary>
        /// False sorts the collection list by name; true sorts it by last read date.
        /// </summary>
        private bool SortByDate { get; set; }

        /// <summary>
        /// Index into ComicsPool of the shown page. It is set to -1 before stepping onto the first
        /// page of a pool.
        /// </summary>
        private int CurrentComicIndex { get; set; }


        /// <summary>
        /// Returns a new list holding only the pages not marked HasBeenRead.
        /// </summary>
        private List<Comic> CullReadComics(List<Comic> pool)
        {
            return pool.FindAll(comic =>
            {
                return !comic.HasBeenRead;
            });
        }


        /// <summary>
        /// Keeps the first N pages, with N read from LimitNumberOfEachField. A value of 0, or text
        /// that does not parse, keeps all of them, while a negative N keeps none. Example: N of 5
        /// on a 3-page list keeps all 3.
        /// </summary>
        public List<Comic> LimitNumberOfEachComic(List<Comic> pool)
        {
            int val;
            try
            {
                val = int.Parse(LimitNumberOfEachField.Text);
            }
            catch (Exception)
            {
                IOWrapper.OutputText("Invalid Limit Number", false, false);
                return pool;
            }
            if (val == 0)
            {
                return pool;
            }
            else
            {
                List<Comic> comics_to_read = new List<Comic>();
                for (int i = 0; i < val && i < pool.Count; i++)
                {
                    comics_to_read.Add(pool[i]);
                }
                return comics_to_read;
            }
        }


        /// <summary>
        /// When saving read state is on and a page is shown, asks whether pages read earlier this
        /// session should count; answering no clears the session's read list. The shown page is
        /// then added to the list if it is not already there.
        /// </summary>
        public void ClearReadComics(object sender, RoutedEventArgs e)
        {
            if (SaveReadCheckBox.IsChecked.Value && CurrentComicIndex >= 0 && CurrentComicIndex < ComicsPool.Count)
            {
                if (!IOWrapper.GetBooleanAnswer("Include comics read before checking the box?"))
                {
                    ReadComics.Clear();
                }
                if (!ReadComics.Contains(ComicsPool[CurrentComicIndex].Comic))
                {
                    ReadComics.Add(ComicsPool[CurrentComicIndex].Comic);
                }
            }
        }


        /// <summary>
        /// Builds a new reading pool from the ticked collections, after saving the previous batch's
        /// read state and refreshing each row's count and tooltip. For each collection, read pages
        /// can be culled; the rest are then either shuffled and limited for random placement, or
        /// limited and added in order.
        /// </summary>
        public void GoForComics(object sender, RoutedEventArgs e)
        {
            UpdateReadComics();

            ComicsPool.Clear();
            List<ComicElement> appendables_at_end = new List<ComicElement>();

            foreach (CheckBox check_box in ComicCheckBoxes)
            {
                ComicBookCache cache = (ComicBookCache)check_box.Tag;
                check_box.Content = string.Format("{0}  ({1}/{2})", cache.Config.Name, cache.NumberOfReadComic, cache.Comics?.Count ?? 0);
                string last_read = cache.Config.LastRead == new DateTime() ? "Never" : cache.Config.LastRead.ToShortDateString();
                check_box.ToolTip = string.Format("{0}  ({1}/{2})", cache.Config.Name, cache.NumberOfReadComic, cache.Comics?.Count ?? 0) + string.Format("\nLast Read: {0}", last_read);

                if (check_box.IsChecked.Value && cache.Comics != null)
                {
                    ListOfCachesToUpdate.Add(cache);


                    List<Comic> novel_collection = new List<Comic>();
                    novel_collection.AddRange(cache.Comics);
                    if (CullReadCheckBox.IsChecked.Value)
                    {
                        novel_collection = CullReadComics(novel_collection);
                    }
                    // Since && binds tighter than ||, pages go random when Randomise is chosen, or
                    // when Default is chosen and the collection randomises by default.
                    if (Randomise.IsChecked.Value || Default.IsChecked.Value && cache.Config.RandomiseByDefault)
                    {
                        ShuffleList(novel_collection);
                        // Shuffling before limiting makes the limit a random sample rather than
                        // the first N pages.
                        novel_collection = LimitNumberOfEachComic(novel_collection);

                        foreach (Comic comic in novel_collection)
                        {
                            appendables_at_end.Add(new ComicElement(cache.Config.PathToFolder, comic));
                        }
                    }
                    else
                    {
                        novel_collection = LimitNumberOfEachComic(novel_collection);

                        foreach (Comic comic in novel_collection)
                        {
                            ComicsPool.Add(new ComicElement(cache.Config.PathToFolder, comic));
                        }
                    }
                }
            }
            // Ordered pages from all collections are sorted together by Comic.CompareTo.
            ComicsPool.Sort((ComicElement a, ComicElement b) => a.Comic.CompareTo(b.Comic));
            foreach (ComicElement appendable in appendables_at_end)
            {
                // Random pages go in at random indices. Next(Count) is always below Count, so none
                // is appended after the last element, except into an empty pool, where Next(0)
                // returns 0.
                int random_index_to_place_at = RandomGenerator.Next(ComicsPool.Count);
                ComicsPool.Insert(random_index_to_place_at, appendable);
            }
            ClearFields();
            // Starting at -1 lets GoToNextComic show page 0, or undo the step when the pool is
            // empty.
            CurrentComicIndex = -1;
            GoToNextComic();

            if (ComicsPool.Count == 0)
            {
                // An empty pool shows the no-comics placeholder instead of a blank image.
                ComicImageField.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/NoComicsToDisplay.png"));
            }
        }


        /// <summary>
        /// Filters the collection rows by the box's text, ignoring case and matching either the
        /// relative path or the name. Both cells of a row carry the same collection, so they hide
        /// together. Empty text matches every row, and the header blocks have no collection Tag, so
        /// they stay visible.
        /// </summary>
        public void NarrowComicSelection(object sender, RoutedEventArgs e)
        {
            string narrowing_word = ((TextBox)sender).Text.ToLower();
            foreach (FrameworkElement o in ExistingComicBooks.Children)
            {
                if (o.Tag != null && o.Tag.GetType() == typeof(Crawler.ComicBookCache))
                {
                    ComicBookCache cache = (Crawler.ComicBookCache)o.Tag;
                    if (cache.Config.RelativePathToFolder.ToLower().Contains(narrowing_word) || cache.Config.Name.ToLower().Contains(narrowing_word))
                    {
                        o.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        o.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }


        /// <summary>
        /// Blanks the detail fields and the image, and removes the selector widgets.
        /// </summary>
        public void ClearFields()
        {
            ComicNameField.Text = ""; ComicAuthorField.Text = ""; ComicURLField.Text = ""; ComicImageField.Source = null;
            RemoveSelectors(); RemoveSelectorCheckBoxes();
        }


        /// <summary>
        /// Ticks or unticks only the rows the filter leaves visible, then flips the button between
        /// All and None.
        /// </summary>
        public void SelectClicked(object sender, RoutedEventArgs e)
        {
            Button but = (Button)sender;
            if ((string)but.Tag == "all")
            {
                foreach (CheckBox check_box in ComicCheckBoxes)
                {
                    if (check_box.Visibility == Visibility.Visible)
                    {
                        check_box.IsChecked = true;
                    }
                }
                but.Content = "None"; but.Tag = "none";
            }
            else
            {
                foreach (CheckBox check_box in ComicCheckBoxes)
                {
                    if (check_box.Visibility == Visibility.Visible)
                    {
                        check_box.IsChecked = false;
                    }
                }
                but.Content = "All"; but.Tag = "all";

            }
        }


        public void PreviousButtonClicked(object sender, RoutedEventArgs e)
        {
            GoToPreviousComic();
        }


        public void NextButtonClicked(object sender, RoutedEventArgs e)
        {
            GoToNextComic();
        }


        public void FirstButtonClicked(object sender, RoutedEventArgs e)
        {
            ClearFields();
            // Reset to -1 so that GoToNextComic shows page 0.
            CurrentComicIndex = -1;
            GoToNextComic();
        }


        public void LastButtonClicked(object sender, RoutedEventArgs e)
        {
            ClearFields();
            if (ComicsPool.Count > 0)
            {
                // Setting Count - 2 lets GoToNextComic's increment land on the last page. With 5
                // pages this gives 3, then 4; with 1 page it gives -1, then 0.
                CurrentComicIndex = ComicsPool.Count - 2;
                GoToNextComic();
            }
        }

        DoubleAnimation FadeAnimation { get; set; }

        /// <summary>
        /// Whether auto-scroll is running. Space, hands-free mode and Escape change it.
        /// </summary>
        public bool ScrollOn { get; set; }

        /// <summary>
        /// Units moved per scroll tick.
        /// </summary>
        public double ScrollStepSize { get; set; } = 1d;

        /// <summary>
        /// Period of ScrollTimer in milliseconds.
        /// </summary>
        public int ScrollInterval { get; set; } = 60;

        public Timer ScrollTimer { get; set; }

        private Cursor GrabCursor { get; set; }

        private Cursor GrabbingCursor { get; set; }

        private bool HandsFreeMode { get; set; }

        public Timer HandsFreeTimer { get; set; }

        private bool IsHandsFreeTimerAlreadySetByAutoScrollingToEnd { get; set; }

        /// <summary>
        /// Seconds. When set from ScrollDelayField it is at least 1.
        /// </summary>
        private int DefaultScrollDelay { get; set; } = 1;

        /// <summary>
        /// Seconds of pause at screenful boundaries and before a hands-free page turn. It is
        /// multiplied by 1000 for timer due times.
        /// </summary>
        private int CurrentScrollDelay { get; set; } = 1;


        /// <summary>
        /// Starts as AUTO, matching the "AUTO" text the constructor puts in ScrollDelayField.
        /// </summary>
        private ScrollDelayModes ScrollDelayMode = ScrollDelayModes.AUTO;


        private List<long> VerticalPointsToPauseScroll = new List<long>();

        /// <summary>
        /// Timer callbacks use it to check that this page is still the window's content, and
        /// navigation uses it to leave the page.
        /// </summary>
        private MainWindow MainWindow { get; set; } = (MainWindow)Application.Current.MainWindow;

        List<CheckBox> ComicCheckBoxes { get; set; } = new List<CheckBox>();

        private List<ComicElement> ComicsPool { get; set; } = new List<ComicElement>();

        /// <summary>
        /// Pages shown while reading; UpdateReadComics marks them read.
        /// </summary>
        private List<Comic> ReadComics { get; set; } = new List<Comic>();

        private bool OptionsButtonState { get; set; } = true;

        #endregion
    }
}
