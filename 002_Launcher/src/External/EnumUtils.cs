/*
 * Computes MD5 digests of files to check downloads against an expected hash, and provides enum
 * helpers that turn values into names, DescriptionAttribute text, counts and typed sequences. The
 * helpers are static extension or generic methods with no shared state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Launcher.External
{
    internal class Md5Utils
    {
        /// <summary>
        /// Returns true only when the file exists and its hex MD5 equals fileMd5, ignoring case. An
        /// existing file that does not match is deleted before false is returned, so the caller
        /// finds no file afterwards.
        /// </summary>
        public static bool FileMatched(string file, string fileMd5)
        {
            if (System.IO.File.Exists(file))
            {
                if (GetMd5HashFromFile(file).Equals(fileMd5, StringComparison.OrdinalIgnoreCase)) return true;
                System.IO.File.Delete(file);
            }
            return false;
        }

        public static string GetMd5HashFromFile(string fileName)
        {
            using (var fileStream = System.IO.File.OpenRead(fileName))
            {
                var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                var sBuilder = new System.Text.StringBuilder();

                var data = md5.ComputeHash(fileStream);
                foreach (var t in data)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte digest yields the
                    // 32-character string that FileMatched compares.
                    sBuilder.Append(t.ToString("x2"));
                }
                return sBuilder.ToString();
            }
        }
    }
    /// <summary>
    ///     Helpers for enum type
    /// </summary>
    public static class ReflectionHelpers
    {
        /// <summary>
        ///     Generates enum value description
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Description(this Enum value)
        {
            return GetCustomDescription(value);
        }

        public static string GetCustomDescription(object objectEnum)
        {
            // The field is looked up by the value's name. For example, Language.Polish finds the
            // field Polish and returns its description pl-PL, while a member without the attribute
            // returns its name.
            var fi = objectEnum.GetType().GetField(objectEnum.ToString());

            var attributes =fi.GetCustomAttributes(
                typeof(DescriptionAttribute),false) as DescriptionAttribute[];

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
            return objectEnum.ToString();
        }
    }
    /// <summary>
    ///     Enum utilities
    /// </summary>
    public static class EnumUtil
    {
        public static string EnumName<T>(this T value)
        {
            return Enum.GetName(value.GetType(), value);
        }

        /// <summary>
        ///     Gets enums count from object
        /// </summary>
        public static int GetCount<T>()
        {
            return Enum.GetNames(typeof(T)).Length;
        }

        /// <summary>
        ///     Gets enum values as IEnumerable
        /// </summary>
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }
    }
}
