using System;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Launcher.Internal;

public static class Extension
{
    /// <summary>
    ///     Truncate text in string if starts with the specified string.
    /// </summary>
    /// <param name="value">String value to modified.</param>
    /// <param name="toCut">Specified string to test.</param>
    /// <returns>Truncated string is starts with.</returns>
    public static string CutPrefix(this string value, string toCut)
    {
        // The value is returned unchanged when the prefix is absent. For example, "v1.2" with "v"
        // gives "1.2".
        if (!value.StartsWith(toCut))
        {
            return value;
        }

        return value.Substring(toCut.Length);
    }

    /// <summary>
    ///     Truncate text in string if end with the specified string.
    /// </summary>
    /// <param name="value">String value to modified.</param>
    /// <param name="toCut">Specified string to test.</param>
    /// <returns>Truncated string if ends with.</returns>
    public static string CutSuffix(this string value, string toCut)
    {
        if (!value.EndsWith(toCut))
        {
            return value;
        }

        // Example: "setup.exe" with ".exe" gives "setup".
        return value.Substring(0, value.Length - toCut.Length);
    }

    /// <summary>
    ///     Indicates whether the string instance is <see langword="null" />, empty.
    /// </summary>
    /// <param name="value">Input string value.</param>
    /// <returns><see langword="true" /> if the string is empty; otherwise, <see langword="false" />.</returns>
    public static bool Empty(this string value)
    {
        // Whitespace-only strings count as empty, and a null value returns true rather than
        // throwing.
        return string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    ///     Get Custom attributes of decoration enum.
    /// </summary>
    /// <typeparam name="T">Type of attribute.</typeparam>
    /// <param name="enumValue">Custom enum to selected attribute.</param>
    /// <returns>Selected attribute form enum.</returns>
    /// <exception cref="ArgumentException">Description</exception>
    public static T GetAttribute<T>(this System.Enum enumValue) where T : Attribute
    {
        // enumValue must be a single named member. A combined flags value or an undefined number
        // has no declared field, so this throws NullReferenceException. A member without the
        // attribute gives null.
        return enumValue
               .GetType()
               .GetTypeInfo()
               .GetDeclaredField(enumValue.ToString())!.
               GetCustomAttribute<T>()!;
    }

    /// <summary>
    ///     Truncate text to specified value or if hot exist return <see cref="string.Empty" />...
    /// </summary>
    /// <param name="text">Input text to processing.</param>
    /// <param name="stopAt">
    ///     Indicates what truncate. Default "-".
    ///     <example>
    ///         If text is 1.2.3 and <paramref name="stopAt" /> is "." the result truncate is "1".
    ///     </example>
    /// </param>
    /// <returns>
    ///     <seealso cref="string" /> truncate text if exist <paramref name="stopAt" />
    ///     or otherwise <see cref="string.Empty" />.
    /// </returns>
    public static string GetUntilOrEmpty(this string text, string stopAt = "-")
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // Ordinal search, so the result does not depend on the current culture.
        int charLocation = text.IndexOf(stopAt, StringComparison.Ordinal);

        // Requiring an index above 0 means a separator at the very start also yields empty. For
        // example, "-abc" gives "", and "1.2-rc" gives "1.2".
        return charLocation > 0 ? text.Substring(0, charLocation) : string.Empty;
    }

    /// <summary>
    ///     Use WPF case that is safe to call from any thread.
    /// </summary>
    /// <param name="control">Instance.</param>
    /// <param name="action">Action to run.</param>
    public static void InvokeIfRequired(this Control control, Action action)
    {
        // ReSharper disable once PossibleNullReferenceException
        if (Thread.CurrentThread != control.Dispatcher.Thread)
        {
            // Dispatcher.Invoke is synchronous. The caller waits until the UI thread has run the
            // action, and exceptions from the action surface here.
            control.Dispatcher.Invoke(action);
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Same as the parameterless overload, with the argument passed through to the action.
    /// </summary>
    public static void InvokeIfRequired<T>(this Control control, Action<T> action, T parameter)
    {
        // ReSharper disable once PossibleNullReferenceException
        if (Thread.CurrentThread != control.Dispatcher.Thread)
        {
            control.Dispatcher.Invoke(action, parameter);
        }
        else
        {
            action(parameter);
        }
    }

    /// <summary>
    ///     Indicates whether the specified string is not <see langword="null" />, empty.
    /// </summary>
    /// <param name="value">Input string value.</param>
    /// <returns><see langword="true" /> if the string is not empty; otherwise, <see langword="false" />.</returns>
    public static bool NotEmpty(this string value)
    {
        return !value.Empty();
    }

    /// <summary>
    ///     Determines whether the two specified object instances are not the same instance.
    /// </summary>
    /// <param name="valueOne">The first object to compare.</param>
    /// <param name="valueTwo">The second object to compare.</param>
    /// <returns><see langword="true" /> if the objects are not the same instance; otherwise, <see langword="false" />.</returns>
    public static bool NotSameAs(this object valueOne, object valueTwo)
    {
        return !valueOne.SameAs(valueTwo);
    }

    /// <summary>
    ///     Determines whether the two specified objects instances are the same instance.
    /// </summary>
    /// <param name="valueOne">The first object to compare.</param>
    /// <param name="valueTwo">The second object to compare.</param>
    /// <returns><see langword="true" /> if the objects are the same instance; otherwise, <see langword="false" />.</returns>
    public static bool SameAs(this object valueOne, object valueTwo)
    {
        // == on object compares references, not values.
        return valueOne == valueTwo;
    }

    /// <summary>
    ///     Convert <see cref="Icon" /> to <see cref="ImageSource" />
    /// </summary>
    /// <param name="icon">Original icon.</param>
    /// <returns>New converted image.</returns>
    /// <seealso href="https://stackoverflow.com/a/22168186" />
    public static ImageSource ToImageSource(this Icon icon)
    {
        // Int32Rect.Empty converts the whole icon. The icon's handle must still be valid during
        // this call.
        return Imaging.CreateBitmapSourceFromHIcon
        (
            icon.Handle,
            System.Windows.Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions()
        );
    }

    /// <summary>
    ///     Try to add keyboard accelerator for defined button.
    /// </summary>
    /// <param name="input">Input string to changed.</param>
    /// <returns>New string with presented keyboard accelerator.</returns>
    public static string TryAddKeyboardAccelerator(this string input)
    {
        // WPF treats the character after "_" as the access key. Any existing underscore leaves the
        // text unchanged; otherwise, "Play" becomes "_Play".
        return input.Contains("_")
            ? input
            : $"_{input}";
    }

    /// <summary>
    ///     Checks whether the specified string is an email match pattern.
    /// </summary>
    /// <param name="input">Input string to check.</param>
    /// <returns><see langword="true" /> if the string is valid email match pattern; otherwise, <see langword="false" />.</returns>
    /// <seealso href="https://ihateregex.io/expr/email/" />
    /// <remarks>
    ///     This method's sole responsibility is to verify a string is in a valid email format. It does
    ///     not determine whether an email address can be delivered or is real. The only way to truly verify whether an
    ///     email is deliverable is to send an email to it and see if it is delivered.
    /// </remarks>
    public static bool IsMailString(this string input)
    {
        // acceptably compliant with RFC and conformance to the HTML5 standard.
        Regex regex = new
        (
            """
            \b(?<email>[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,})\b
            """,
            RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace
        );

        // The pattern is not anchored, so a longer text that only contains an address also
        // matches. A null input throws ArgumentNullException.
        return regex.Match(input).Success;
    }
}
