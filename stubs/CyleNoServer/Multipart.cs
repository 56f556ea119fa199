// Part of the stand-in for the CyleNo cloud server: reads the client's multipart uploads.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CyleNoServer
{
    /// <summary>
    /// Reads a multipart/form-data body into its parts by name.
    /// </summary>
    internal static class Multipart
    {
        internal class Part
        {
            public string FileName;
            public byte[] Data;

            public string Text
            {
                get { return Encoding.UTF8.GetString(Data); }
            }
        }

        internal static Dictionary<string, Part> Parse(byte[] body, string boundary)
        {
            var parts = new Dictionary<string, Part>();
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            var at = IndexOf(body, delimiter, 0);
            while (at >= 0)
            {
                var headersStart = at + delimiter.Length + 2;
                var next = IndexOf(body, delimiter, headersStart);
                var headersStop = IndexOf(body, headerEnd, headersStart);
                if (next < 0 || headersStop < 0 || headersStop > next)
                    break;

                var headers = Encoding.UTF8.GetString(body, headersStart, headersStop - headersStart);
                var name = Regex.Match(headers, "[; ]name=\"?([^\";\r\n]*)\"?");
                var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]*)\"?");
                var dataStart = headersStop + headerEnd.Length;
                // The part ends with CRLF before the next delimiter.
                var data = new byte[Math.Max(0, next - 2 - dataStart)];
                Buffer.BlockCopy(body, dataStart, data, 0, data.Length);
                if (name.Success)
                    parts[name.Groups[1].Value] = new Part { FileName = fileName.Success ? fileName.Groups[1].Value : null, Data = data };
                at = next;
            }
            return parts;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
