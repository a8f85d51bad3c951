using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Sellano.Codec;
using Sellano.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sellano.Tests
{
    /// <summary>
    /// Starts a codec stand-in on 127.0.0.1 for each test and loads drivers from the sample package
    /// </summary>
    public abstract class CodecTestBase : IDisposable
    {
        public const int Port = 50023;

        /// <summary>
        /// Read once per process from the directory the tests run from.
        /// </summary>
        public static readonly string SamplePackage = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleCodecPackage.xml"));

        protected readonly CodecStandIn StandIn;
        protected readonly CodecDriverManager Manager;
        private ICodecDriver _driver;

        protected CodecTestBase(string model = "Sellano Room 55")
        {
            StandIn = new CodecStandIn("127.0.0.1", Port, model);
            StandIn.Start();
            Manager = new CodecDriverManager(SamplePackage);
            Manager.SetDriverFactoryDefinition(SamplePackage);
        }

        /// <summary>
        /// The driver is loaded and initialized on first access, so a test that never touches
        /// Driver or Interface creates none; this is why Dispose checks the field for null.
        /// </summary>
        protected ICodecDriver Driver
        {
            get { return _driver ?? (_driver = Manager.LoadAndInitDriver(Info())); }
        }

        /// <summary>
        /// Virtual so derived fixtures can supply other connection details.
        /// </summary>
        protected virtual CodecInfo Info()
        {
            return new CodecInfo { Name = "test", Host = "127.0.0.1", EndpointId = 1 };
        }

        protected T Interface<T>() where T : ICodecInterface
        {
            return Driver.GetInterface<T>();
        }

        /// <summary>
        /// Waits until a condition holds, for at most 10 seconds
        /// </summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            // After up to 200 sleeps of 50 ms, the condition is evaluated once more, so a
            // condition that became true during the last sleep still counts; a timeout returns
            // false instead of throwing.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        public virtual void Dispose()
        {
            if (_driver != null)
            {
                _driver.Dispose();
            }
            StandIn.Dispose();
        }
    }

    public static class LogCapture
    {
        /// <summary>
        /// Runs an action and returns the error lines (message and exception message) that a logger wrote meanwhile
        /// </summary>
        public static IList<string> Errors(string logger, Action action)
        {
            // Each captured line is the message followed by the exception's message, separated by
            // a space.
            var memory = new MemoryTarget("capture") { Layout = "${message} ${exception:format=message}" };
            // Adds to the existing configuration if there is one; the rule only takes Error and
            // Fatal entries from the named logger.
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddRule(LogLevel.Error, LogLevel.Fatal, memory, logger);
            LogManager.Configuration = config;
            try
            {
                action();
                return memory.Logs;
            }
            finally
            {
                // In finally, so the target is removed and the configuration reapplied even when
                // the action throws.
                config.RemoveTarget(memory.Name);
                LogManager.Configuration = config;
            }
        }
    }
}
