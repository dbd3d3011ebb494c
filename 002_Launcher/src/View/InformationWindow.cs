/*
 * A message box window in the style of System.Windows.MessageBox. The chained constructors default
 * to an empty caption, an OK button and no icon. The main constructor then shows only the buttons
 * the MessageBoxButton value asks for, labels them from resources and adds an icon for the known
 * images. Each button handler stores its MessageBoxResult in Result and closes the window, so a
 * caller shows the window and reads Result afterwards. Closing it any other way leaves Result at
 * None.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using Launcher.Internal;

namespace Launcher.View
{
    /// <summary>
    /// Launcher message box
    /// </summary>
    public partial class InformationWindow : Window
    {
        public InformationWindow(string text) : this(text, string.Empty)
        {
        }

        public InformationWindow(string text, string caption) : this(text, caption, MessageBoxButton.OK)
        {
        }

        public InformationWindow(string text, string caption, MessageBoxButton button)
            : this(text, caption, button, MessageBoxImage.None)
        {
        }

        public InformationWindow(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // The named elements used below are created by this call, so every later line has to
            // come after it.
            this.InitializeComponent();
            this.Title = caption;
            this.LabelCaption.Content = caption;
            this.TextBlockMessage.Text = text;

            // FindResource throws if a key is not among the reachable resources. The labels are
            // set through the text properties so that each one also goes through
            // TryAddKeyboardAccelerator.
            this.OkButtonText = this.FindResource("Ok").ToString();
            this.CancelButtonText = this.FindResource("Cancel").ToString();
            this.YesButtonText = this.FindResource("Yes").ToString();
            this.NoButtonText = this.FindResource("No").ToString();
            // OK shows Ok alone, OKCancel shows Ok and Cancel, YesNo shows Yes and No, and
            // YesNoCancel shows Yes, No and Cancel.
            this.ButtonOk.Visibility = button is MessageBoxButton.OK or MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            this.ButtonYes.Visibility = button is MessageBoxButton.YesNo or MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            this.ButtonNo.Visibility = this.ButtonYes.Visibility;
            this.ButtonCancel.Visibility = button is MessageBoxButton.OKCancel or MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;

            // Hand, Stop, Exclamation and Asterisk share their values with Error, Warning and
            // Information, so they match those arms; None and any other value give null.
            Icon icon = image switch
            {
                MessageBoxImage.Error => SystemIcons.Error,
                MessageBoxImage.Question => SystemIcons.Question,
                MessageBoxImage.Warning => SystemIcons.Warning,
                MessageBoxImage.Information => SystemIcons.Information,
                _ => null
            };
            // Without an icon, the image keeps whatever visibility the markup gives it.
            if (icon == null) return;
            this.ImageIcon.Source = icon.ToImageSource();
            this.ImageIcon.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Button pressed, None when the window was closed otherwise
        /// </summary>
        public MessageBoxResult Result { get; private set; } = MessageBoxResult.None;

        public string OkButtonText
        {
            // Reads back the button content, which is what TryAddKeyboardAccelerator returned and
            // not necessarily the string that was set.
            get => this.ButtonOk.Content.ToString();
            set => this.ButtonOk.Content = value.TryAddKeyboardAccelerator();
        }

        public string CancelButtonText
        {
            get => this.ButtonCancel.Content.ToString();
            set => this.ButtonCancel.Content = value.TryAddKeyboardAccelerator();
        }

        public string YesButtonText
        {
            get => this.ButtonYes.Content.ToString();
            set => this.ButtonYes.Content = value.TryAddKeyboardAccelerator();
        }

        public string NoButtonText
        {
            get => this.ButtonNo.Content.ToString();
            set => this.ButtonNo.Content = value.TryAddKeyboardAccelerator();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, which is why the button is
            // checked first.
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        private void ImageLauncherExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closing from here leaves Result at None.
            this.Close();
        }

        private void ImageLauncherMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before Close so that it is already in place when ShowDialog returns.
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void ButtonNo_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }
    }
}
