/**************************************************************
 * File: MainWindow.xaml.cs
 * Date last modified: 29/11/18.
 * Description: Defines the main window (outside of which only menus appear).
 **************************************************************/

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lief.GUI;

namespace Lief
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Routes keyboard and mouse input to whichever page is currently the window's Content, and
        /// switches the application's main window in and out of full screen. Each event tests the
        /// exact runtime type of Content and calls public handlers on ReadPage, ManagePage,
        /// CrawlPage, UpdatePage or MainMenuPage, usually passing null sender and event arguments
        /// as if a control had raised them. IsFullScreen and StoredWindowState are shared by
        /// KeyPressed and ToggleFullScreen. The window state is captured when full screen is
        /// entered and put back when it is left.
        /// </summary>
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// Window state to restore when full screen ends. It is set once in the constructor and
        /// again each time ToggleFullScreen enters full screen, so leaving full screen returns to
        /// whatever state the window had just before.
        /// </summary>
        public WindowState StoredWindowState { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            // Seeds the restore target from the application's main window, so a toggle out of full
            // screen always has a valid state to return to.
            StoredWindowState = Application.Current.MainWindow.WindowState;
            // Preview events tunnel down from the window, so these handlers see keys and clicks
            // before focused child controls such as text boxes do. That is why KeyPressed must
            // check field focus before treating letters as shortcuts.
            PreviewKeyDown += KeyPressed;
            PreviewMouseDown += CheckMouseDownForReadPageNavigation;
            SkinHandler.UpdateStyles();
            // The main menu is the starting page; every later navigation replaces Content.
            Content = new MainMenuPage();
        }

        /// <summary>
        /// Clicks on a ReadPage that land level with ImageBorder but to its left or right turn the
        /// page. For example, with a border 800 wide and 600 high, a click at (-30, 100) goes back,
        /// one at (850, 100) goes forward, and one at (400, 100) or (850, 700) does nothing here.
        /// The event is never marked handled, so the click still reaches the controls beneath.
        /// </summary>
        public void CheckMouseDownForReadPageNavigation(object sender, MouseEventArgs e)
        {
            // An exact type comparison, so a subclass of ReadPage would not match.
            if (Content.GetType() == typeof(ReadPage))
            {
                ReadPage read = (ReadPage) Content;
                // Position is relative to ImageBorder, so negative X means left of the image and X
                // beyond ActualWidth means right of it.
                var relativePoint = e.GetPosition(read.ImageBorder);
                var y = relativePoint.Y;
                if (y > 0 && y < read.ImageBorder.ActualHeight)
                {
                    if (relativePoint.X < 0)
                    {
                        read.GoToPreviousComic();
                    }
                    else if (relativePoint.X > read.ImageBorder.ActualWidth)
                    {
                        read.GoToNextComic();
                    }
                }
            }
        }

        /// <summary>
        /// Swaps pages by assigning the new page to Content. Callers pass the page being replaced
        /// as oldContent.
        /// </summary>
        public void ChangeContent(object oldContent, object newContent)
        {
            Content = newContent;
            oldContent = null;
        }

        /// <summary>
        /// Works in two stages. First come window-wide keys: F11, Escape and Ctrl+Backspace. Then,
        /// in a separate if chain that always runs, come page-specific shortcuts for the page now
        /// in Content. Escape in full screen therefore also reaches a page's own Escape handling.
        /// After Ctrl+Backspace has swapped in a MainMenuPage, the second stage tests that new
        /// page.
        /// </summary>
        public void KeyPressed(object sender, KeyEventArgs e)
        {
            // F11 switches full screen both on and off, unlike Escape below.
            if (e.Key == Key.F11)
            {
                ToggleFullScreen();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape only leaves full screen; it never enters it.
                if (IsFullScreen)
                {
                    ToggleFullScreen();
                }
            }
            else if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // Ctrl+Backspace acts as a back key. What it does depends on the current page.
                if (e.Key == Key.Back)
                {
                    if (Content.GetType() == typeof (ReadPage))
                    {
                        (Content as ReadPage)?.BackButtonClicked(null, null);
                    }
                    else if (Content.GetType() == typeof (MainMenuPage))
                    {
                        (Content as MainMenuPage)?.ExitButtonClicked(null, null);
                    }
                    else if (Content.GetType() == typeof (CrawlPage))
                    {
                        // A crawl page is left by its stop button. While it reads "STOP" the key
                        // stops the crawl. Once it reads "BACK" the crawler task is disposed and
                        // the main menu is shown. With the button disabled the key does nothing
                        // but is still marked handled.
                        CrawlPage crawl = (CrawlPage) Content;
                        if (crawl.StopButton.IsEnabled)
                        {
                            if ((string) crawl.StopButton.Content == "STOP")
                            {
                                crawl.StopClicked(null, null);
                            }
                            else if ((string) crawl.StopButton.Content == "BACK")
                            {
                                crawl.CrawlerTask.Dispose();
                                ChangeContent(crawl, new MainMenuPage());
                            }
                        }
                        e.Handled = true;
                    }
                    else
                    {
                        // Any other page, such as ManagePage or UpdatePage, goes straight back to
                        // a new main menu.
                        ChangeContent(Content, new MainMenuPage());
                    }
                }
            }
            // The page-specific stage is chosen by the Content as it stands now, which may already
            // differ from the page that received the key.
            if (Content.GetType() == typeof (ReadPage))
            {
                ReadPage read = (ReadPage) Content;
                // Ctrl shortcuts here do not return. After setting e.Handled the method still runs
                // the unmodified checks further down. For example, Ctrl+S with no input field
                // focused also scrolls down by 20.
                if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (e.Key == Key.Q)
                    {
                        // Ctrl+Q moves keyboard focus to the scroller, so arrow and page keys act
                        // on the image instead of a text field.
                        read.Scroller.Focus();
                    }
                    else if (e.Key == Key.M)
                    {
                        // Ctrl+M reveals the hidden panels, flips the options toggle, and then
                        // puts focus in the search box.
                        read.ShowExtraneous();
                        read.ShowOptionsButton.IsChecked = !read.ShowOptionsButton.IsChecked;
                        read.SetFocusToSearchBox(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D1 || e.Key == Key.R)
                    {
                        // Ctrl+1 and Ctrl+R both flip AnyCheck. Ctrl+2 to Ctrl+4 flip the name,
                        // authors and URL checks in turn.
                        read.AnyCheck.IsChecked = !read.AnyCheck.IsChecked;
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D2)
                    {
                        read.NameCheck.IsChecked = !read.NameCheck.IsChecked;
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D3)
                    {
                        read.AuthorsCheck.IsChecked = !read.AuthorsCheck.IsChecked;
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D4)
                    {
                        read.URLCheck.IsChecked = !read.URLCheck.IsChecked;
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D5)
                    {
                        // Ctrl+5 to Ctrl+9 map to DetailCheckBoxesPanel children at index 4 to 8,
                        // the boxes after the first four. The count test skips keys with no
                        // matching child. With 6 children, Ctrl+5 and Ctrl+6 toggle children 4 and
                        // 5, while Ctrl+7 toggles nothing but is still marked handled.
                        if (read.DetailCheckBoxesPanel.Children.Count > 4)
                        {
                            CheckBox customSelectorOne = (CheckBox) read.DetailCheckBoxesPanel.Children[4];
                            customSelectorOne.IsChecked = !customSelectorOne.IsChecked;
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D6)
                    {
                        if (read.DetailCheckBoxesPanel.Children.Count > 5)
                        {
                            CheckBox customSelectorTwo = (CheckBox) read.DetailCheckBoxesPanel.Children[5];
                            customSelectorTwo.IsChecked = !customSelectorTwo.IsChecked;
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D7)
                    {
                        if (read.DetailCheckBoxesPanel.Children.Count > 6)
                        {
                            CheckBox customSelectorThree = (CheckBox) read.DetailCheckBoxesPanel.Children[6];
                            customSelectorThree.IsChecked = !customSelectorThree.IsChecked;
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D8)
                    {
                        if (read.DetailCheckBoxesPanel.Children.Count > 7)
                        {
                            CheckBox customSelectorFour = (CheckBox) read.DetailCheckBoxesPanel.Children[7];
                            customSelectorFour.IsChecked = !customSelectorFour.IsChecked;
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D9)
                    {
                        if (read.DetailCheckBoxesPanel.Children.Count > 8)
                        {
                            CheckBox customSelectorFive = (CheckBox) read.DetailCheckBoxesPanel.Children[8];
                            customSelectorFive.IsChecked = !customSelectorFive.IsChecked;
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.T)
                    {
                        // The checkbox is flipped first and its toggle method is then called
                        // explicitly, so the scrollbar follows the new IsChecked value. Ctrl+Y
                        // below does the same for the image border.
                        read.HideScrollBar.IsChecked = !read.HideScrollBar.IsChecked;
                        read.ToggleScrollBarVisibility(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Y)
                    {
                        read.HideImageBorder.IsChecked = !read.HideImageBorder.IsChecked;
                        read.ToggleImageBorder(null, null);
                        e.Handled = true;
                    }
                    else if (read.OptionsGrid.Visibility == Visibility.Visible)
                    {
                        // The options shortcuts below apply only while OptionsGrid is visible, so
                        // they do nothing when the options panel is closed.
                        if (e.Key == Key.Enter)
                        {
                            read.HandleEnterPressed();
                        }
                        else if (e.Key == Key.U)
                        {
                            // Ctrl+U flips SaveReadCheckBox and then runs ClearReadComics, which
                            // sees the new value.
                            read.SaveReadCheckBox.IsChecked = !read.SaveReadCheckBox.IsChecked;
                            read.ClearReadComics(null, null);
                            read.SetFocusToSearchBox(null, null);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.I)
                        {
                            read.CullReadCheckBox.IsChecked = !read.CullReadCheckBox.IsChecked;
                            read.SetFocusToSearchBox(null, null);
                            e.Handled = true;
                        }
                        else if (e.Key == Key.O)
                        {
                            // Ctrl+O cycles the ordering choice Default to Sort to Randomise and
                            // back to Default. Only the first box found checked decides the next
                            // step, and if none is checked nothing changes.
                            if (read.Default.IsChecked.Value)
                            {
                                read.Sort.IsChecked = true;
                            }
                            else if (read.Sort.IsChecked.Value)
                            {
                                read.Randomise.IsChecked = true;
                            }
                            else if (read.Randomise.IsChecked.Value)
                            {
                                read.Default.IsChecked = true;
                            }
                            read.SetFocusToSearchBox(null, null);
                            e.Handled = true;
                        }
                    }
                }
                // Plain-key shortcuts apply only when none of the four text input fields has
                // keyboard focus, so typing letters, digits or spaces into them is not taken as a
                // command. Each branch returns once it has acted.
                if ((!read.SearchBox.IsKeyboardFocused && !read.LimitNumberOfEachField.IsKeyboardFocused) &&
                    (!read.WidthField.IsKeyboardFocused && !read.ScrollDelayField.IsKeyboardFocused))
                {
                    if (e.Key == Key.Escape)
                    {
                        // An Escape that left full screen above still reaches here, because the
                        // two stages are separate.
                        read.HandleEscapePressed();
                        return;
                    }
                    else if (e.Key == Key.OemPlus)
                    {
                        // Plus and minus zoom in steps of 0.2, and 0 resets the zoom.
                        read.ZoomHandler(0.2);
                        return;
                    }
                    else if (e.Key == Key.OemMinus)
                    {
                        read.ZoomHandler(-0.2);
                        return;
                    }
                    else if (e.Key == Key.D0)
                    {
                        read.ResetZoom();
                        return;
                    }
                    else if (e.Key == Key.Space)
                    {
                        read.HandleSpacePressed(sender, e);
                        return;
                    }
                    else if (e.Key == Key.OemComma)
                    {
                        // Comma and period lower and raise the scroll speed in steps of 0.2.
                        read.ChangeScrollSpeed(-0.2);
                        return;
                    }
                    else if (e.Key == Key.OemPeriod)
                    {
                        read.ChangeScrollSpeed(0.2);
                        return;
                    }
                    else if (e.Key == Key.L)
                    {
                        // L sets ScrollStepSize to 0.0 directly rather than stepping it.
                        read.ScrollStepSize = 0.0;
                        return;
                    }
                    else if (e.Key == Key.B)
                    {
                        read.BoundButtonClicked(null, null);
                        return;
                    }
                    else if (e.Key == Key.Right || e.Key == Key.D)
                    {
                        // Right or D turns the page only when there is nothing to scroll sideways.
                        // When ScrollableWidth is above zero, say 300 on a zoomed image, the key
                        // is left unhandled and the scroller moves horizontally instead.
                        if (read.Scroller.ScrollableWidth == 0d)
                        {
                            read.GoToNextComic();
                            return;
                        }
                    }
                    else if (e.Key == Key.Left || e.Key == Key.A)
                    {
                        if (read.Scroller.ScrollableWidth == 0d)
                        {
                            read.GoToPreviousComic();
                            return;
                        }
                    }
                    else if (e.Key == Key.W)
                    {
                        // W and S move the view 20 units up or down from the current vertical
                        // offset.
                        read.Scroller.ScrollToVerticalOffset(read.Scroller.VerticalOffset - 20);
                        return;
                    }
                    else if (e.Key == Key.S)
                    {
                        read.Scroller.ScrollToVerticalOffset(read.Scroller.VerticalOffset + 20);
                        return;
                    }
                    else if (e.Key == Key.H)
                    {
                        // H shows or hides the extra panels depending on IsExtraneousHidden.
                        if (read.IsExtraneousHidden)
                        {
                            read.ShowExtraneous();
                            return;
                        }
                        read.HideExtraneous();
                        return;
                    }
                    else if (e.Key == Key.P)
                    {
                        read.ToggleHandsFree();
                        return;
                    }
                    else if (e.Key == Key.O)
                    {
                        // A plain O toggles scroll delay mode. Ctrl+O with the options panel open
                        // cycles the ordering above, and when no field is focused it also falls
                        // through to this toggle.
                        read.ToggleScrollDelayMode();
                        return;
                    }
                }
            }
            else if (Content.GetType() == typeof(ManagePage))
            {
                // For ManagePage, shortcuts that act on the last loaded entry build a throwaway
                // Button. Its Tag is copied from the first child of LastLoaded, so each handler
                // finds its target through sender.Tag just as it would from a real button click.
                // These run only while LastLoadedBorder is visible.
                ManagePage manage = (ManagePage)Content;
                if (Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    if (e.Key == Key.M)
                    {
                        manage.MenuClicked(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.S)
                    {
                        // Ctrl+S saves the last loaded entry. If Shift is held, or no entry is
                        // shown, the whole set is saved to file instead.
                        if (manage.LastLoadedBorder.Visibility == Visibility.Visible 
                            && !Keyboard.IsKeyDown(Key.LeftShift) 
                            && !Keyboard.IsKeyDown(Key.RightShift))
                        {
                            Button b = new Button();
                            b.Tag = ((FrameworkElement) manage.LastLoaded.Children[0]).Tag;
                            manage.SaveButtonClicked(b, null);
                        }
                        else
                        {
                            manage.SaveToFile(null, null);
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Oem2)
                    {
                        if (manage.LastLoadedBorder.Visibility == Visibility.Visible)
                        {
                            Button b = new Button();
                            b.Tag = ((FrameworkElement) manage.LastLoaded.Children[0]).Tag;
                            manage.ClearReadButtonClicked(b, null);
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Oem7)
                    {
                        if (manage.LastLoadedBorder.Visibility == Visibility.Visible)
                        {
                            Button b = new Button();
                            b.Tag = ((FrameworkElement) manage.LastLoaded.Children[0]).Tag;
                            manage.AddPagesClicked(b, null);
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Oem6)
                    {
                        if (manage.LastLoadedBorder.Visibility == Visibility.Visible)
                        {
                            Button b = new Button();
                            b.Tag = ((FrameworkElement) manage.LastLoaded.Children[0]).Tag;
                            manage.FixMissingPagesClicked(b, null);
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Oem102)
                    {
                        if (manage.LastLoadedBorder.Visibility == Visibility.Visible)
                        {
                            Button b = new Button();
                            b.Tag = ((FrameworkElement) manage.LastLoaded.Children[0]).Tag;
                            manage.DeleteButtonClicked(b, null);
                        }
                        e.Handled = true;
                    }
                    else if (e.Key == Key.O)
                    {
                        // The remaining Ctrl shortcuts act on the page as a whole and need no
                        // target entry.
                        manage.LoadFromFile(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.N)
                    {
                        manage.ClearFieldsClicked(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.U)
                    {
                        manage.ResetAllReadPages(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.I)
                    {
                        manage.ImportMultipleConfigsFromDisk(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.E)
                    {
                        manage.ExportConfigs(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.K)
                    {
                        manage.ImportArchivesClicked(null, null);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.D)
                    {
                        manage.ImportFolderClicked(null, null);
                        e.Handled = true;
                    }
                }

                // Escape collapses the menu whether or not Ctrl is held.
                if (e.Key == Key.Escape)
                {
                    manage.CollapseMenu(null, null);
                    return;
                }
            }
            else if (Content.GetType() == typeof(CrawlPage))
            {
                CrawlPage crawl = (CrawlPage) Content;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.Oem2)
                    {
                        // Ctrl+Oem2 switches the console scrollbar between Hidden and Visible. Any
                        // other visibility value, such as Auto, becomes Hidden.
                        if (crawl.ConsoleScroller.VerticalScrollBarVisibility == ScrollBarVisibility.Hidden)
                        {
                            crawl.ConsoleScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                        }
                        else
                        {
                            crawl.ConsoleScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                        }
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (Content.GetType() == typeof(UpdatePage))
            {
                UpdatePage update = (UpdatePage) Content;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.Enter)
                    {
                        // Ctrl+Enter on the update page runs its Enter handling and stops further
                        // processing.
                        update.HandleEnterPressed();
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (Content.GetType() == typeof(MainMenuPage))
            {
                MainMenuPage main = (MainMenuPage) Content;
                // Main menu shortcuts need no modifier, and they also fire with Ctrl held.
                if (e.Key == Key.R)
                {
                    main.ReadButtonClicked(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.U)
                {
                    main.UpdateButtonClicked(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.M)
                {
                    main.ManageButtonClicked(null, null);
                    e.Handled = true;
                    return;
                }
                else if (e.Key == Key.S)
                {
                    main.SettingsButtonClicked(null, null);
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Acts on Application.Current.MainWindow and flips IsFullScreen. Entering saves the
        /// current state, hides the window, and then applies a borderless style, maximized state
        /// and fixed size. The window is made visible again only after all three are set.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (!IsFullScreen)
            {
                StoredWindowState = Application.Current.MainWindow.WindowState;
                Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                Application.Current.MainWindow.WindowStyle = WindowStyle.None;
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
                Application.Current.MainWindow.ResizeMode = ResizeMode.NoResize;
                Application.Current.MainWindow.Visibility = Visibility.Visible;

                IsFullScreen = true;
            }
            else
            {
                // Leaving always sets SingleBorderWindow and CanResize, whatever the style was
                // before, and restores StoredWindowState. For example, a Normal window goes
                // borderless and maximized on F11, then returns to Normal with a border on the
                // next F11 or Escape.
                Application.Current.MainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                Application.Current.MainWindow.WindowState = StoredWindowState;
                Application.Current.MainWindow.ResizeMode = ResizeMode.CanResize;

                IsFullScreen = false;
            }
        }
    }
}
