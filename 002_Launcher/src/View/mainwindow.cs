/*
 * Runs the launcher's main window: the Loaded handler starts three endless thread-pool loops (a
 * 250 ms clock and greeting refresh, and a server-status refresh and an access-token check every
 * 60 s), each pushing its work onto the UI thread with Dispatcher.Invoke. It also picks a random
 * background image and loads the news feed. The click handlers open owned dialogs and external
 * pages, and start the simulator. Starting the simulator and opening the release manager are both
 * gated on shared state in the static ProgramController members: installed versions, login state,
 * OS architecture and process elevation. When the process isn't elevated, the release manager path
 * relaunches the launcher elevated and exits.
 */
using Launcher.Internal;
using Launcher.Internal.Enum;
using Launcher.Internal.Model.Api;
using Launcher.Internal.Model.Program;
using Launcher.Properties;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace Launcher.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // FindResource looks up the "Launcher" resource, and interpolation turns the resource
            // object into the window title string.
            Title = $"{FindResource("Launcher")}";
        }


        /// <summary>
        /// The three *Async methods only schedule their loops and return at once, and GetNews is
        /// async void, so the Loaded handler finishes without waiting for any of them.
        /// </summary>
        private void MainWindows_Loaded(object sender, RoutedEventArgs e)
        {
            ClockTaskAsync();
            UpdateServerInfoAsync();
            TokenCheckAsync();
            // The random index is passed straight on; ChangeBackgroundImage returns before
            // indexing when ImageList is empty.
            ChangeBackgroundImage(Utility.RandomNumber(0, ProgramController.ImageList.Count));
            GetNews();
        }
        
        private async void GetNews()
        {
            // A downloaded feed that is null or empty falls back to the copy cached in LastNews.
            var content = await Api.GetContent(Settings.Default.NewsAddress);
            if (string.IsNullOrEmpty(content))
            {
                content = Settings.Default.LastNews;
            }

            // With neither a fresh nor a cached feed, the list keeps its default visibility and
            // nothing is bound.
            if (string.IsNullOrEmpty(content)) 
                return;
            // Storing the content here means the next run can reuse this copy if the download then
            // yields nothing.
            Settings.Default.LastNews = content;
            try
            {
                var doc = System.Xml.Linq.XDocument.Parse(content);


                // Each <item> becomes an anonymous object holding its title, link and parsed
                // pubDate, and only the first 15 in document order are kept. If an element is
                // missing or a date won't parse, the exception goes to the catch below and the
                // list is not shown.
                ListBoxNews.ItemsSource = doc.Descendants("item")
                    .Select(p => new
                    {
                        Title = p.Element("title").Value,
                        Url = p.Element("link").Value,
                        PubDate = DateTime.Parse(p.Element("pubDate").Value)
                    })
                    .Take(15)
                    .ToList();
                // The list is shown only after parsing and binding have both succeeded.
                ListBoxNews.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ProgramController.Log($"{ex}", LogType.Exception);
            }

        }

        /// <summary>
        /// The loop never ends. The time is captured before Invoke, and Invoke blocks until the UI
        /// update has run. The greeting is rebuilt on every tick, so a login or logout shows up
        /// within about 250 ms.
        /// </summary>
        private void ClockTaskAsync() => Task.Run(async () =>
        {
            while (true)
            {
                var dateTime = DateTime.Now;
                Dispatcher.Invoke(() =>
                {
                    StatusBarTextBlockClock.Text =
                        $"{dateTime.ToLongDateString()} - {dateTime.ToLongTimeString()}";
                    TextBlockUserWelcome.Text = ProgramController.User.Logged ? $"{FindResource("Hello")}, {ProgramController.User.Login}!" : $"{FindResource("Hello")}!";
                });
                await Task.Delay(250);
            }
        });

        /// <summary>
        /// The first refresh runs right away, then again every 60 seconds. Exceptions are caught
        /// inside the dispatcher callback so that one failure doesn't stop the loop.
        /// </summary>
        private void UpdateServerInfoAsync() =>
            Task.Run(async () =>
            {
                while (true)
                {

                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            UpdateServerInfo();
                        }
                        catch (Exception ex)
                        {
                            ProgramController.Log($"{ex}", LogType.Exception);
                        }
                    });
                    await Task.Delay(60000);
                }
            });

        private void UpdateServerInfo()
        {
            // The selected region index is passed along with the call, and the trains and stations
            // counts come back through out parameters.
            App.ProgramController.GetServerInformation(out var trainsCount, out var stationsCount,
                ComboBoxRegion.SelectedIndex);
            // The capacity shown is 200 for region indexes 0 and 1 and 20 for any other index. For
            // example, 12 trains and 30 stations at index 0 give "42/200 (30 Stations / 12
            // Drivers)", with the two words taken from resources.
            StatusBarTextBlockServerStatus.Text =
                $@"{trainsCount + stationsCount}/{(ComboBoxRegion.SelectedIndex == 0 || ComboBoxRegion.SelectedIndex == 1 ? "200" : "20")} ({stationsCount} {Application.Current.FindResource("Stations")} / {trainsCount} {Application.Current.FindResource("Drivers")})";
        }

        /// <summary>
        /// The first check runs at load, then once a minute. Re-authentication happens only when
        /// the token status is Inactive; every other status is left alone.
        /// </summary>
        private void TokenCheckAsync() => Task.Run(async () =>
        {
            while (true)
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        if (App.ProgramController.IsValidAccessToken() == ProgramController.TokenStatus.Inactive)
                        {
                            ProgramController.User.Authentication();
                        }
                    }
                    catch (Exception ex)
                    {
                        ProgramController.Log($"{ex}", LogType.Exception);
                    }
                });
                await Task.Delay(60000);
            }
        });

        /// <summary>
        /// MouseDown - panel
        /// </summary>
        private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The window is dragged only with the left button, since DragMove requires the left
            // mouse button to be pressed.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// ButtonResume click
        /// </summary>
        private void ButtonResume_PreviewMouseDownExtend(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// Window maximize
        /// </summary>
        private void ImageLauncherMaximize_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggles between maximized and normal, so a second click restores the earlier size.
            this.WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Window minimize
        /// </summary>
        private void ImageLauncherMinimize_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Open web page
        /// </summary>
        private void HyperLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link in the system's default handler, and marking it handled stops the
            // Hyperlink from navigating by itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Close application
        /// </summary>
        private void ImageLauncherExit_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The application shuts down only when the user answers Yes; any other answer leaves
            // it running.
            if (CustomMessageBox.ShowYesNo(FindResource("ExitQuestion").ToString(), FindResource("Information").ToString(), FindResource("Yes").ToString(), FindResource("No").ToString(), MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Show settings
        /// </summary>
        private void ImageLauncherSetting_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The dialog is owned by this window and shown modally, so the main window is blocked
            // until it closes.
            var settingWindow = new SettingWindow
            {
                Owner = this
            };
            settingWindow.ShowDialog();
           
        }

        private void ImageProgramManager_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShowReleaseManagerWindow();
        }


        /// <summary>
        /// Show launcher change log
        /// </summary>
        private void ImageLauncherInformation_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Shows the change logs of the launcher's own release.
            var aboutLauncherWindow = new AboutLauncherWindow(ProgramController.LauncherRelease.ChangeLogs)
            {
                Owner = this
            };
            aboutLauncherWindow.ShowDialog();
           
        }

        /// <summary>
        /// UserAccount click event
        /// </summary>
        private void ImageUserAccount_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var loginWindow = new LoginWindow
            {
                Owner = this
            };
            loginWindow.ShowDialog();
            
        }

        /// <summary>
        /// ButtonPlay start simulator
        /// </summary>
        private void ButtonPlay_PreviewMouseDownExtend(object sender, RoutedEventArgs e)
        {
            // Both play handlers lead to the same RunSimulator path.
            RunSimulator();
        }

        /// <summary>
        /// ButtonPlay start simulator
        /// </summary>
        private void ButtonPlay_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            RunSimulator();

        }

        private void ButtonDonate_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A language string that won't parse into the Language enum makes the handler return
            // without opening any page.
            var isLang = Enum.TryParse(ProgramController.User.Language, out Language expectedLang);
            if (!isLang) 
                return;
            var url = string.Empty;
            // Polish opens the Polish page, and any other parsed language opens the English one.
            if (expectedLang == Launcher.Internal.Enum.Language.Polish)
            {
                url = "https://integrator.charity.example/pl/ngo/";
            }
            else
            {
                url = "https://integrator.charity.example/en/ngo/";
            }
            Process.Start(new ProcessStartInfo(url));
            e.Handled = true;
        }

        private void StatusBarTextBlockServerStatus_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://rj.simulator.example/live"));
            e.Handled = true;
        }

        private void ImageBackground_OnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no images, nothing was ever selected, so there is nothing to describe.
            if (ProgramController.ImageList.Count == 0)
                return;
            var ibiw = new BackgroundImageInformationWindow(ProgramController.SelectedImage)
            {
                Owner = this
            };
            ibiw.ShowDialog();
        }

        /// <summary>
        /// Start simulator
        /// </summary>
        public void RunSimulator()
        {
            // Launching needs at least one simulator marked IsDefault. With none, the user is told
            // and sent to the release manager instead.
            if (ProgramController.Simulators == null || ProgramController.Simulators.Count == 0 || !ProgramController.Simulators.Any(x => x.IsDefault.Equals(true)))
            {
                CustomMessageBox.Show(FindResource("NoDownloadVersions").ToString());
                ShowReleaseManagerWindow();
                return;
            }

            // When the user is not logged in, answering No opens the login dialog and abandons
            // this launch, and the user must press play again afterwards. Answering Yes goes on in
            // offline mode.
            if (!ProgramController.User.Logged && ProgramController.ShowDialog("OfflineModeQuestion", "Information",
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                var loginWindow = new LoginWindow
                {
                    Owner = this
                };
                loginWindow.ShowDialog();
                return;
            }

            App.ProgramController.LaunchSimulator();
        }

        private void ShowReleaseManagerWindow()
        {
            // The checks run in this order: a 64-bit OS, then a logged-in user, then an elevated
            // process. Each failing check stops here.
            if (!Environment.Is64BitOperatingSystem)
            {
                CustomMessageBox.Show(FindResource("InvalidSystemArchitecture")?.ToString(),FindResource("Information")?.ToString(), MessageBoxButton.OK);
                return;
            }
            if (!ProgramController.User.Logged)
            {
                CustomMessageBox.Show(FindResource("MustBeLogged").ToString());
                var loginWindow = new LoginWindow
                {
                    Owner = this
                };
                loginWindow.ShowDialog();
                return;
            }
            if (!ProgramController.IsElevated)
            {
                // Relaunches the launcher's own assembly through the "runas" verb with the
                // arguments "restart installMode", which asks for elevation.
                var startInfo = new ProcessStartInfo
                {
                    FileName = ProgramController.LauncherEntryAssembly.Location,
                    Arguments = "restart installMode",
                    UseShellExecute = true,
                    Verb = "runas"
                };

                try
                {
                    // If the elevation request is refused, Process.Start throws, the handler
                    // returns, and the current process keeps running.
                    Process.Start(startInfo);
                }
                catch (Exception)
                {
                    return;
                }

                // After a successful relaunch this process exits with code 0, leaving only the
                // elevated instance.
                Environment.Exit(0);
            }
            // The shared ReleaseInstance is reused: its owner is set again each time, it is shown
            // non-modally, and Focus brings it to the front.
            ReleaseManagerWindow.ReleaseInstance.Owner = this;
            ReleaseManagerWindow.ReleaseInstance.Show();
            ReleaseManagerWindow.ReleaseInstance.Focus();
        }


        /// <summary>
        /// Change background image
        /// </summary>
        /// <param name="imageNumber"></param>
        private void ChangeBackgroundImage(int imageNumber)
        {
            if (ProgramController.ImageList.Count == 0)
                return;
            // SelectedImage is set even when the file is missing, so the background information
            // window still has an entry to show.
            ProgramController.SelectedImage = ProgramController.ImageList[imageNumber];
            // The file name follows the index; for example, index 3 loads background3.jpg from
            // ImagesDirectory().
            if (!System.IO.File.Exists(System.IO.Path.Combine(ProgramController.ImagesDirectory(),
                    $"background{imageNumber}.jpg"))) return;
            try
            {
                // If the bitmap can't be created, the error is logged and the previous background
                // stays in place.
                var ib = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this),
                        System.IO.Path.Combine(ProgramController.ImagesDirectory(),
                            $"background{imageNumber}.jpg")))
                };
                MainImageGrid.Background = ib;
            }
            catch (Exception ex)
            {
                ProgramController.Log($"{ex}", LogType.Exception);
            }
        }
    }
}
