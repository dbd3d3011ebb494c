/*
 * Wraps Launcher.View.InformationWindow in static calls shaped like the WPF MessageBox API. Every
 * overload creates a new window, applies an optional owner and custom button captions through an
 * object initializer, shows it with ShowDialog and then returns the window's Result. The caller
 * therefore gets the choice only after the dialog has been dismissed. The overloads differ only in
 * which constructor arguments and properties they pass, and none of them share state or reuse
 * windows.
 */
using System.Windows;
using MessageBox = Launcher.View.InformationWindow;
using Window = System.Windows.Window;

namespace Launcher.Internal;

public static class CustomMessageBox
{
    /// <summary>
    /// This is the shortest form: text only, with no owner, caption, button set or icon, so those
    /// are left to InformationWindow's single-argument constructor.
    /// </summary>
    public static MessageBoxResult Show(string messageBoxText)
    {
        MessageBox messageBox = new(messageBoxText);

        messageBox.ShowDialog();

        // Result is read only after ShowDialog has returned, so it reflects how the dialog was
        // closed rather than its initial value.
        return messageBox.Result;
    }

    public static MessageBoxResult Show(string messageBoxText, string caption)
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption
            );

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// Owner is assigned in the initializer, so it is already in place when ShowDialog opens the
    /// window.
    /// </summary>
    public static MessageBoxResult Show(Window owner, string messageBoxText)
    {
        MessageBox messageBox =
            new(messageBoxText)
            {
                Owner = owner
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption
            )
            {
                Owner = owner
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// The button set is passed straight to the constructor, with no custom captions, so the labels
    /// are whatever InformationWindow uses for that set.
    /// </summary>
    public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                button
            );

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                button,
                icon
            );

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// ShowOk and the variants below fix the button set by their name and override only the
    /// captions for that set. The object initializer runs after the constructor, so the caller's
    /// texts are applied before the window is shown.
    /// </summary>
    public static MessageBoxResult ShowOk(string messageBoxText, string caption, string okButtonText)
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.OK
            )
            {
                OkButtonText = okButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult ShowOk
    (
        string messageBoxText,
        string caption,
        string okButtonText,
        MessageBoxImage icon
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.OK,
                icon
            )
            {
                OkButtonText = okButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// Both the OK and Cancel captions come from the caller. For example, ShowOkCancel(text, title,
    /// "Install", "Later") shows those two labels.
    /// </summary>
    public static MessageBoxResult ShowOkCancel
    (
        string messageBoxText,
        string caption,
        string okButtonText,
        string cancelButtonText
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.OKCancel
            )
            {
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult ShowOkCancel
    (
        string messageBoxText,
        string caption,
        string okButtonText,
        string cancelButtonText,
        MessageBoxImage icon
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.OKCancel,
                icon
            )
            {
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// This is the same pattern as ShowOkCancel, but with MessageBoxButton.YesNo and the Yes and No
    /// captions.
    /// </summary>
    public static MessageBoxResult ShowYesNo
    (
        string messageBoxText,
        string caption,
        string yesButtonText,
        string noButtonText
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.YesNo
            )
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult ShowYesNo
    (
        string messageBoxText,
        string caption,
        string yesButtonText,
        string noButtonText,
        MessageBoxImage icon
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.YesNo,
                icon
            )
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    /// <summary>
    /// The three-button form sets the Yes, No and Cancel captions together. The overload after it
    /// differs only by also passing the icon to the constructor.
    /// </summary>
    public static MessageBoxResult ShowYesNoCancel
    (
        string messageBoxText,
        string caption,
        string yesButtonText,
        string noButtonText,
        string cancelButtonText
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.YesNoCancel
            )
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }

    public static MessageBoxResult ShowYesNoCancel
    (
        string messageBoxText,
        string caption,
        string yesButtonText,
        string noButtonText,
        string cancelButtonText,
        MessageBoxImage icon
    )
    {
        MessageBox messageBox =
            new
            (
                messageBoxText,
                caption,
                MessageBoxButton.YesNoCancel,
                icon
            )
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };

        messageBox.ShowDialog();

        return messageBox.Result;
    }
}
