/*
 * Signs the user in and out of the launcher. The state lives in the shared ProgramController.User
 * rather than in the window. One action, reached through the login button or the Return key,
 * toggles the state. When signed out it validates the form, stores the credentials on the user,
 * calls Authentication and maps the resulting Status to a localized message or closes the window.
 * When signed in it signs out and clears the form. LoadUserData refills the form from the user,
 * and every attempt ends by reloading the form and saving the user settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Launcher.External;
using Launcher.Internal;
using Launcher.Internal.Enum;
using Launcher.Internal.Exception;
using Launcher.Internal.Model.Program;

namespace Launcher.View
{
    public partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            this.InitializeComponent();
            // The title text comes from the "LoginPanel" resource, so it follows whichever
            // resource dictionary is loaded.
            this.Title = $"{FindResource("LoginPanel")}";
            this.LoadUserData();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press on the grid drags the window; other buttons are ignored.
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

        private void ButtonLogin_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The button press and the Return key in Window_KeyDown both call LogIn, so either one
            // toggles sign-in and sign-out.
            this.LogIn();
        }

        private void CheckBoxRememberData_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable; an indeterminate state counts as unchecked and turns saving
            // off.
            if (this.CheckBoxRememberData.IsChecked.GetValueOrDefault()) {
                ProgramController.User.SetSaveUserData(true);
            }
            else {
                ProgramController.User.SetSaveUserData(false);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the login box on load so the user can type straight away.
            Keyboard.Focus(this.TextBoxLogin);
        }

        void HyperLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to the shell to open; marking the event handled stops
            // further navigation handling.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            { this.LogIn(); }
        }

        private void LoadUserData()
        {
            // Credentials are copied into the form only when the user chose to save them; the
            // checkbox and button caption are refreshed in every case.
            if (ProgramController.User.SaveUserData)
            {
                this.TextBoxLogin.Text = ProgramController.User.Login;
                this.PasswordBoxPassword.Password = ProgramController.User.Password;
            }

            this.CheckBoxRememberData.IsChecked = ProgramController.User.SaveUserData;
            // The caption uses the "Logout" resource while signed in, otherwise "Login".
            this.ButtonLogin.Content = ProgramController.User.Logged
                ? this.FindResource("Logout")
                : this.FindResource("Login");
        }

        private void LogIn()
        {
            try
            {
                // When not signed in, the code validates, authenticates and reacts to the status;
                // when signed in, it falls through to the sign-out steps below.
                if (!ProgramController.User.Logged)
                {
                    // Whitespace-only input counts as empty.
                    if (string.IsNullOrWhiteSpace(this.TextBoxLogin.Text) ||
                        string.IsNullOrWhiteSpace(this.PasswordBoxPassword.Password))
                    {
                        CustomMessageBox.Show(this.FindResource("TwoFields").ToString());
                        return;
                    }

                    // Text that IsMailString accepts is refused with the BadUsername message
                    // before any server call.
                    if (this.TextBoxLogin.Text.IsMailString())
                    {
                        CustomMessageBox.Show(this.FindResource("BadUsername").ToString());
                        return;
                    }

                    // Login and password are stored on the shared user before Authentication,
                    // which sets the Status examined below.
                    ProgramController.User.SetLogin(this.TextBoxLogin.Text);
                    ProgramController.User.SetPassword(this.PasswordBoxPassword.Password);
                    ProgramController.User.Authentication();

                    // Each failure status shows its own localized message and leaves the window
                    // open. ApiFlood shows its message and also closes. Any unlisted status
                    // returns without a message.
                    switch (ProgramController.User.Status)
                    {
                        case UserStatus.ServerError:
                            CustomMessageBox.Show(this.FindResource("ServerErrorConnected").ToString());
                            return;
                        case UserStatus.NoInternetConnection:
                            CustomMessageBox.Show(this.FindResource("InternetErrorConnected").ToString());
                            return;
                        case UserStatus.BadUsername:
                            CustomMessageBox.Show(this.FindResource("BadUsername").ToString());
                            return;
                        case UserStatus.BadPasswordOrInactive:
                            CustomMessageBox.Show(this.FindResource("BadPasswordOrInactive").ToString());
                            return;
                        case UserStatus.Banned:
                            CustomMessageBox.Show(this.FindResource("Banned").ToString());
                            return;
                        case UserStatus.Logged:
                            // Only this case marks the user as signed in.
                            ProgramController.User.Logged = true;
                            this.Close();
                            break;
                        case UserStatus.ApiFlood:
                            CustomMessageBox.Show(this.FindResource("TooManyAttempts").ToString());
                            this.Close();
                            break;
                        default:
                            return;
                    }

                    return;
                }

                // Logged is true on this path, so the toggle signs the user out; the remember box
                // and both fields are then cleared.
                ProgramController.User.Logged = !ProgramController.User.Logged;
                this.CheckBoxRememberData.IsChecked = false;
                this.TextBoxLogin.Text = string.Empty;
                this.PasswordBoxPassword.Password = string.Empty;
                this.ButtonLogin.Content = ProgramController.User.Logged
                    ? this.FindResource("Logout")
                    : this.FindResource("Login");
                LoadUserData();
            }
            catch (Internal.Exception.LauncherException ex)
            {
                // Only LauncherException is caught and shown; other exceptions propagate after the
                // finally block runs.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after every path, including early returns on validation or status failures,
                // so each attempt refreshes the form and saves the settings.
                LoadUserData();
                ProgramController.User.SaveUserSettings();
            }
        }

        private void PasswordBoxPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // A box holding exactly the literal "*****" is emptied on focus so a new password can
            // be typed; any other content is kept.
            if (this.PasswordBoxPassword.Password.Equals("*****"))
            {
                this.PasswordBoxPassword.Password = string.Empty;
            }
        }
    }
}
