// Stand-in for Kajabity.Tools.Java (not served by any package registry): a small replacement,
// written from DBUtility's calls, that reads and writes the Java properties file format
// (ISO-8859-1 text; '#' and '!' comments; '=', ':' or white space between key and value;
// backslash escapes and line continuations).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace Kajabity.Tools.Java
{
    /// <summary>
    /// Thrown when a properties file holds an escape that cannot be read.
    /// </summary>
    public class ParseException : Exception
    {
        public ParseException(string pMessage)
            : base(pMessage)
        {
        }
    }

    /// <summary>
    /// A table of string keys and values that loads from and stores to a Java properties stream.
    /// </summary>
    public class JavaProperties : Hashtable
    {
        private static readonly Encoding Latin1 = Encoding.Latin1;

        public void SetProperty(string pKey, string pValue)
        {
            this[pKey] = pValue;
        }

        public void Load(Stream pStream)
        {
            string[] lines = new StreamReader(pStream, Latin1).ReadToEnd().Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].TrimStart(' ', '\t', '\f');
                if (line.Length == 0 || line[0] == '#' || line[0] == '!')
                {
                    continue;
                }

                // An odd number of trailing backslashes joins the next line, less its leading white space.
                while (EndsWithContinuation(line) && i + 1 < lines.Length)
                {
                    line = line.Substring(0, line.Length - 1) + lines[++i].TrimStart(' ', '\t', '\f');
                }
                if (EndsWithContinuation(line))
                {
                    line = line.Substring(0, line.Length - 1);
                }

                int end = 0;
                while (end < line.Length && "=: \t\f".IndexOf(line[end]) < 0)
                {
                    end += line[end] == '\\' ? 2 : 1;
                }
                end = Math.Min(end, line.Length);
                int start = end;
                while (start < line.Length && " \t\f".IndexOf(line[start]) >= 0)
                {
                    start++;
                }
                if (start < line.Length && (line[start] == '=' || line[start] == ':'))
                {
                    start++;
                }
                while (start < line.Length && " \t\f".IndexOf(line[start]) >= 0)
                {
                    start++;
                }

                this[Unescape(line.Substring(0, end))] = Unescape(line.Substring(start));
            }
        }

        public void Store(Stream pStream, string pComments)
        {
            StreamWriter writer = new StreamWriter(pStream, Latin1);
            if (pComments != null)
            {
                writer.Write("#" + pComments + "\n");
            }
            foreach (DictionaryEntry entry in this)
            {
                writer.Write(Escape((string)entry.Key, true) + "=" + Escape((string)entry.Value, false) + "\n");
            }
            writer.Flush();
        }

        private static bool EndsWithContinuation(string pLine)
        {
            int count = 0;
            for (int i = pLine.Length - 1; i >= 0 && pLine[i] == '\\'; i--)
            {
                count++;
            }
            return count % 2 == 1;
        }

        private static string Unescape(string pText)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < pText.Length; i++)
            {
                char c = pText[i];
                if (c != '\\' || i + 1 == pText.Length)
                {
                    result.Append(c);
                    continue;
                }
                c = pText[++i];
                switch (c)
                {
                    case 't': result.Append('\t'); break;
                    case 'n': result.Append('\n'); break;
                    case 'r': result.Append('\r'); break;
                    case 'f': result.Append('\f'); break;
                    case 'u':
                        int code;
                        if (pText.Length - i - 1 < 4 ||
                            !int.TryParse(pText.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                        {
                            throw new ParseException("Malformed \\uXXXX escape in \"" + pText + "\"");
                        }
                        result.Append((char)code);
                        i += 4;
                        break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        private static string Escape(string pText, bool pIsKey)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < pText.Length; i++)
            {
                char c = pText[i];
                switch (c)
                {
                    case '\t': result.Append("\\t"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\f': result.Append("\\f"); break;
                    case '\\': result.Append("\\\\"); break;
                    case ' ':
                        result.Append(pIsKey || i == 0 ? "\\ " : " ");
                        break;
                    case '=':
                    case ':':
                    case '#':
                    case '!':
                        result.Append('\\').Append(c);
                        break;
                    default:
                        if (c < 0x20 || c > 0x7e)
                        {
                            result.Append("\\u").Append(((int)c).ToString("X4"));
                        }
                        else
                        {
                            result.Append(c);
                        }
                        break;
                }
            }
            return result.ToString();
        }
    }
}
