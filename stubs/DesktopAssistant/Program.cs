// Stand-in for the main program, the WPF app that draws the fences: it serves the pipe, a fence an argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Xml.Serialization;
using DesktopAssistant.ShellContract;

namespace DesktopAssistant
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            while (true)
                ServeOne(args);
        }

        public static void ServeOne(string[] fences)
        {
            using (var pipe = new NamedPipeServerStream(ShellExtIpcClient.PipeName, PipeDirection.InOut, -1))
            {
                pipe.WaitForConnection();
                string request = new StreamReader(pipe).ReadLine();
                Console.WriteLine(request);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                if (request == "layout")
                    new XmlSerializer(typeof(LayoutSnapshot)).Serialize(writer, new LayoutSnapshot { Fences = new List<string>(fences) });
                else
                    writer.Write(request == "ping" ? "pong" : "ok");
            }
        }
    }
}
