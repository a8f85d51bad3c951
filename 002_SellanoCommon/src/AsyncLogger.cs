/*
 * Queues log messages from any thread and writes them to System.Diagnostics.Trace on a single
 * background thread, which the singleton's constructor starts. Log adds messages to a
 * BlockingCollection that Process drains. After Dispose completes adding, Log writes on the
 * caller's thread instead. Dispose waits for the queue to drain, unless it is called on the logger
 * thread itself.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Sellano.Common
{
    /// <summary>
    /// Queues log messages and writes them to trace on a background thread
    /// </summary>
    public class AsyncLogger : IDisposable
    {
        private static readonly AsyncLogger instance = new AsyncLogger();

        private readonly BlockingCollection<LogMessage> _queue = new BlockingCollection<LogMessage>();
        private readonly Thread _thread;

        public static AsyncLogger Instance { get { return instance; } }

        private AsyncLogger()
        {
            _thread = new Thread(Process) { IsBackground = true, Name = "AsyncLogger" };
            _thread.Start();
        }

        public void Log(string type, string message, object context)
        {
            var logMessage = new LogMessage { Type = type, Message = message, Context = context };
            // The catch covers CompleteAdding that happens between this check and Add, which then
            // throws InvalidOperationException.
            if (!_queue.IsAddingCompleted)
            {
                try
                {
                    _queue.Add(logMessage);
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            Write(logMessage);
        }

        private void Process()
        {
            // Blocks while the queue is empty, and ends once adding is complete and every queued
            // message has been written.
            foreach (LogMessage logMessage in _queue.GetConsumingEnumerable())
            {
                Write(logMessage);
            }
        }

        private static void Write(LogMessage logMessage)
        {
            Trace.WriteLine(string.Format("{0:u} {1} [{2}] {3}", logMessage.Time, logMessage.Type, logMessage.Context, logMessage.Message));
        }

        /// <summary>
        /// Processes the queued logs before it returns
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
            // Joining from the logger thread would wait on itself forever.
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }
    }
}
