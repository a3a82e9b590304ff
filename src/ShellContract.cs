using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Xml.Serialization;

namespace DesktopAssistant.ShellContract
{
    // The layout the main program hands over: a title for each fence.
    public class LayoutSnapshot
    {
        public List<string> Fences { get; set; } = new List<string>();
    }

    // A request is one line, the answer all that the server writes before it closes the pipe.
    public static class ShellExtIpcClient
    {
        public const string PipeName = "DesktopAssistant.ShellExt";

        public static string LastError { get; private set; } = "";

        public static bool IsHostOnline() => Request("ping", 300, answer => answer == "pong");

        // waitForHost: the main program may just have been started.
        public static LayoutSnapshot GetLayout(bool waitForHost) => Request("layout", waitForHost ? 3000 : 300,
            xml => (LayoutSnapshot)new XmlSerializer(typeof(LayoutSnapshot)).Deserialize(new StringReader(xml)));

        internal static T Request<T>(string request, int timeoutMs, Func<string, T> read)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(PipeName))
                {
                    pipe.Connect(timeoutMs);
                    new StreamWriter(pipe) { AutoFlush = true }.WriteLine(request);
                    LastError = "";
                    return read(new StreamReader(pipe).ReadToEnd().Trim());
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return default(T);
            }
        }
    }
}
