/*
 * Shared helpers: culture-independent settings for parsing numbers, linear-to-log2 conversion,
 * Base64 text for byte arrays, and file operations through the shell.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TACLibrary
{
    public static class Utils
    {
        #region Numbers

        // How numbers in text files are parsed: sign, decimal point, exponent.
        public static NumberStyles NumberStyles
        {
            // Allows surrounding white space, a leading sign, a decimal point and an exponent, but
            // no thousands separators, so "1,000" fails.
            get { return NumberStyles.Float; }
        }

        // English number format ('.' decimal point) whatever the machine's culture; needs no culture data.
        public static CultureInfo EnglishCulture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        public static float LinearToLog(float value)
        {
            // Example: 8 gives 3. Zero gives negative infinity and a negative value gives NaN.
            return (float)Math.Log2(value);
        }

        #endregion

        #region Encoding

        public static string EncodeBytes(byte[] bytes)
        {
            return Convert.ToBase64String(bytes);
        }

        public static byte[] DecodeBytes(string text)
        {
            return Convert.FromBase64String(text);
        }

        #endregion

        #region Files

        public static void OpenFilesOrFoldersInExplorer(string path)
        {
            // UseShellExecute lets the shell open a folder or a file with its associated program.
            // The returned process handle is disposed at once, without waiting.
            using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
            {
            }
        }

        public static void TryDelete(string path)
        {
            try
            {
                // A file that does not exist is not an error for File.Delete, and any other
                // failure is ignored here.
                File.Delete(path);
            }
            catch
            {
            }
        }

        #endregion
    }
}
