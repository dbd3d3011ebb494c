using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Launcher.Internal.Model.Types;
using Microsoft.Win32;

namespace Launcher.Internal;

/// <summary>
///     Helpers for passwords, hardware identifiers, random numbers and connection checks.
/// </summary>
public static class Utility
{
    private static readonly Random Random = new();

    /// <summary>
    ///     Rotate each latin letter by 13 places (the method is its own inverse).
    /// </summary>
    /// <param name="value">Input text.</param>
    /// <returns>Rotated text.</returns>
    public static string Rot13(string value)
    {
        return new string(value.Select(c =>
            c is >= 'a' and <= 'z' ? (char)('a' + (c - 'a' + 13) % 26) :
            c is >= 'A' and <= 'Z' ? (char)('A' + (c - 'A' + 13) % 26) : c).ToArray());
    }

    /// <summary>
    ///     SHA-1 hash of the UTF-8 bytes of the text.
    /// </summary>
    /// <param name="value">Input text.</param>
    /// <returns>Lower-case hex hash.</returns>
    public static string SHA1HashStringForUTF8String(string value)
    {
        using (SHA1 sha1 = SHA1.Create())
        {
            return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>
    ///     MAC address of the first operational network interface that is not a loopback.
    /// </summary>
    /// <returns>MAC address or <see cref="string.Empty" />.</returns>
    public static string GetMac()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up &&
                                                networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            ?.GetPhysicalAddress().ToString() ?? string.Empty;
    }

    /// <summary>
    ///     Machine GUID from the registry.
    /// </summary>
    /// <returns>Machine GUID or <see cref="string.Empty" /> where there is none.</returns>
    public static string GetSystemGuid()
    {
        using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                   .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
        {
            return key?.GetValue("MachineGuid") as string ?? string.Empty;
        }
    }

    /// <summary>
    ///     Random number.
    /// </summary>
    /// <returns>Double in [0, 1).</returns>
    public static double RandomNumber()
    {
        return Random.NextDouble();
    }

    /// <summary>
    ///     Random number.
    /// </summary>
    /// <param name="min">Inclusive lower bound.</param>
    /// <param name="max">Exclusive upper bound.</param>
    /// <returns>Int in [min, max).</returns>
    public static int RandomNumber(int min, int max)
    {
        return Random.Next(min, max);
    }

    /// <summary>
    ///     Check that the address answers an HTTP request within the web client timeout.
    /// </summary>
    /// <param name="uri">Address to check.</param>
    /// <returns><see langword="true" /> if the address answers; otherwise, <see langword="false" />.</returns>
    public static bool CheckForInternetConnection(Uri uri)
    {
        try
        {
            using (var webClient = new XWebClient())
            using (webClient.OpenRead(uri))
            {
                return true;
            }
        }
        catch (System.Exception)
        {
            return false;
        }
    }
}
