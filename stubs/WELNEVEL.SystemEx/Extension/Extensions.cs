// Stand-in for WELNEVEL.SystemEx.Extension (not served): string and stream extensions.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WELNEVEL.SystemEx.Extension.StringExtensions
{
    public static class StringExtensions
    {
        /// <summary>Replaces each $(NAME) by the environment variable NAME; $(APPLICATION_USERLOCAL_DIRECTORY) defaults to the user's local application data.</summary>
        public static string EvaluateEnvironmentVariables(this string text)
        {
            return Regex.Replace(text, @"\$\((\w+)\)", m =>
            {
                var value = Environment.GetEnvironmentVariable(m.Groups[1].Value);
                if (value == null && m.Groups[1].Value == "APPLICATION_USERLOCAL_DIRECTORY")
                    value = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                return value ?? m.Value;
            });
        }
    }
}

namespace WELNEVEL.SystemEx.Extension.StreamExtensions
{
    public static class StreamExtensions
    {
        public static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Reads up to and past the next line end; returns the line without it, or null at the end of the stream.</summary>
        public static string ReadLine(this Stream stream)
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1 && b != '\n')
                bytes.WriteByte((byte)b);
            if (b == -1 && bytes.Length == 0)
                return null;
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }
    }
}
