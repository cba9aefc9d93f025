// SMTP sink for the tests: listens on 127.0.0.1, accepts every message and records its sender,
// recipients, subject and decoded body. Nothing is relayed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CaldaVel.Tests
{
    /// <summary>
    /// The constructor starts the listener and a background thread that serves one client at a
    /// time. Tests read the captured messages through Take, and Dispose ends the thread.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        public class Message
        {
            public string From;
            public List<string> Recipients = new List<string>();
            public string Subject;
            public string Body;
        }

        /// <summary>
        /// Port 0 lets the operating system pick a free port, and the constructor reads the real
        /// port back once Start has run.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// The serving thread and the test thread share this list, and every access to it locks on
        /// the list itself.
        /// </summary>
        private readonly List<Message> _messages = new List<Message>();

        public int Port { get; private set; }

        public SmtpSink()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // The thread is a background thread, so a loop still blocked in AcceptTcpClient does
            // not keep the test process alive.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Returns the messages received so far and forgets them.</summary>
        public List<Message> Take()
        {
            lock (_messages)
            {
                // The copy is made under the lock, so the caller gets a snapshot that messages
                // arriving later cannot change.
                List<Message> taken = new List<Message>(_messages);
                _messages.Clear();
                return taken;
            }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                // After Dispose stops the listener, AcceptTcpClient throws, and the catch returns,
                // which ends the thread.
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                // Connections are served one after another on this thread, so a second client
                // waits until the first one closes.
                using (client) Serve(client.GetStream());
            }
        }

        private void Serve(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            // CRLF line endings are what SMTP requires. AutoFlush sends each reply before the next
            // ReadLine blocks, so the client is never left waiting for a reply stuck in the
            // buffer.
            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
            Message message = new Message();
            writer.WriteLine("220 sink");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Only the first four characters are compared, in upper case, so "mail from:<a@b>"
                // matches MAIL. A line shorter than four characters is compared whole. EHLO, HELO,
                // RSET and unknown commands fall through and only get "250 OK".
                string command = line.Length < 4 ? line.ToUpperInvariant() : line.Substring(0, 4).ToUpperInvariant();
                // MAIL starts a fresh Message, so any recipients gathered before it in the same
                // session are dropped.
                if (command == "MAIL")
                    message = new Message { From = Address(line) };
                else if (command == "RCPT")
                    message.Recipients.Add(Address(line));
                else if (command == "QUIT")
                {
                    writer.WriteLine("221 bye");
                    return;
                }
                else if (command == "DATA")
                {
                    writer.WriteLine("354 end with .");
                    StringBuilder data = new StringBuilder();
                    // Reading stops at a line that is a lone ".". A leading dot is removed from
                    // other lines, so a client's "..x" becomes ".x", and each line gets its CRLF
                    // back.
                    while ((line = reader.ReadLine()) != null && line != ".")
                        data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                    Parse(message, data.ToString());
                    lock (_messages) _messages.Add(message);
                }
                // Every command except QUIT is answered 250, including the end of DATA and
                // commands the sink does not know.
                writer.WriteLine("250 OK");
            }
        }

        private static string Address(string line)
        {
            int start = line.IndexOf('<');
            return line.Substring(start + 1, line.IndexOf('>') - start - 1);
        }

        private static void Parse(Message message, string data)
        {
            // The headers end at the first blank line, which shows up as CRLF CRLF because every
            // DATA line was stored with CRLF.
            int split = data.IndexOf("\r\n\r\n");
            string encoding = "";
            foreach (string header in data.Substring(0, split).Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                // The "Subject: " prefix is matched case-sensitively, and the value is kept as it
                // stands, without decoding encoded words.
                if (header.StartsWith("Subject: ")) message.Subject = header.Substring(9);
                if (header.StartsWith("Content-Transfer-Encoding: ")) encoding = header.Substring(27).Trim().ToLowerInvariant();
            }
            string body = data.Substring(split + 4);
            if (encoding == "base64")
                message.Body = Encoding.UTF8.GetString(Convert.FromBase64String(body));
            else if (encoding == "quoted-printable")
                message.Body = DecodeQuotedPrintable(body.Replace("=\r\n", ""));
            else
                message.Body = body;
        }

        private static string DecodeQuotedPrintable(string text)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                // An "=" followed by two hex digits becomes one byte. For example, "=C3=A9" gives
                // the bytes 0xC3 and 0xA9, which decode as UTF-8 "é". Any other character is
                // stored as a single byte.
                if (text[i] == '=' && i + 2 < text.Length)
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.Add((byte)text[i]);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending AcceptTcpClient throw, which ends the
            // serving thread.
            _listener.Stop();
        }
    }
}
