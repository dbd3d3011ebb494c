/*
 * Shows an image's title, author, publish date, description and link in a small window. Clicking
 * the link starts a process for its address.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Image = Launcher.Internal.Model.Types.Image;

namespace Launcher.View
{
    /// <summary>
    /// Information about the background image
    /// </summary>
    public partial class BackgroundImageInformationWindow : Window
    {
        public BackgroundImageInformationWindow(Image image)
        {
            this.InitializeComponent();
            this.Title = image.Title;
            this.LabelTitle.Content = image.Title;
            this.RunAuthor.Text = image.Author;
            this.RunPublishDate.Text = image.PublishDate;
            this.TextBlockDescription.Text = image.Description;
            this.RunLink.Text = image.Link;
            // The link text is always shown, but the hyperlink only gets a target when the text
            // parses as an absolute URI. A relative or empty link therefore has no NavigateUri.
            if (Uri.TryCreate(image.Link, UriKind.Absolute, out Uri link)) this.HyperLinkImage.NavigateUri = link;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The left-button check keeps DragMove from being called for other buttons, which it
            // does not accept.
            if (e.ChangedButton == MouseButton.Left) {
                DragMove();
            }
        }

        private void ImageLauncherExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ImageLauncherMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void HyperLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The absolute address is passed to a new process, and the event is marked handled so
            // the hyperlink does not also navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
