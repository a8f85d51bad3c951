/*
 * Loads a codec driver from a package file, prints its model and firmware, dials a number and
 * waits up to ten seconds for a connected call. The main thread and the call-change handler share
 * a ManualResetEvent. The handler is attached before Dial so that a status arriving early is still
 * seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Sellano.Codec;

namespace Sellano.Examples
{
    /// <summary>
    /// Loads the driver of a codec, prints its model and firmware, dials a number and prints the call status
    /// that arrives as feedback, then disconnects.
    /// Usage: DialExample number [host] [driver package]
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: DialExample number [host] [driver package]");
                return 1;
            }
            string number = args[0];
            // Host falls back to the loopback address when only the number is given.
            string host = args.Length > 1 ? args[1] : "127.0.0.1";
            string package = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCodecPackage.xml");

            var manager = new CodecDriverManager(File.ReadAllText(package));
            // The using block disposes the driver on every return path inside it, including a
            // timeout.
            using (ICodecDriver driver = manager.LoadAndInitDriver(new CodecInfo { Name = "example", Host = host }))
            {
                Console.WriteLine("Model: {0}", driver.CodecInfo.Model);
                Console.WriteLine("Firmware: {0}", driver.CodecInfo.FirmwareVersion);

                var connected = new ManualResetEvent(false);
                driver.GetInterface<ICodecNotificationInterface>().OnCallChange += delegate(List<CallStatsEntry> calls)
                {
                    foreach (var call in calls)
                    {
                        Console.WriteLine("Call {0} to {1}: {2}", call.CallID, call.RemoteNumberStr, call.Status);
                        // Any connected entry in a batch sets the event; other statuses are only
                        // printed.
                        if (call.Status == eCallStatus.eCallConnected)
                        {
                            connected.Set();
                        }
                    }
                };
                driver.GetInterface<ICodecCallInterface>().Dial(number, null, null);
                // Blocks for at most 10000 ms; ok is false if no connected status arrived in that
                // time.
                bool ok = connected.WaitOne(10000);
                // Runs on both outcomes, before the exit code (0 connected, 2 timeout) is chosen.
                driver.GetInterface<ICodecCallInterface>().DisconnectAll();
                Console.WriteLine(ok ? "Disconnected" : "No connected call within 10 s");
                return ok ? 0 : 2;
            }
        }
    }
}
