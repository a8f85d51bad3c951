/*
 * Base for D3 feedback interfaces. It keeps a map from feedback path to a single listener and
 * leaves channel I/O, pinging, pausing and forced feedback to subclasses. A registration replaces
 * any earlier listener for the same path, and registering null removes it, so each path has at
 * most one listener.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sellano.Codec;
using Sellano.Common;

namespace Sellano.Codec.D3
{
    public abstract class D3FeedbackInterfaceBase : ICodecFeedbackInterface
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keyed by path id with the default, case-sensitive string comparer.
        /// </summary>
        protected readonly Dictionary<string, FeedbackListener> ListenerMap = new Dictionary<string, FeedbackListener>();

        public abstract D3CodecNotificationInterface Notification { get; set; }

        public bool bNotifiedOfConnection = false;

        public abstract string PingCommand { get; set; }

        public abstract string ForceFeedbackCommand { get; set; }

        protected D3FeedbackInterfaceBase()
        {
        }

        public abstract void Init();

        public abstract void Dispose();

        public ICodecDriver Parent { get; set; }

        public void Register(string pathId, FeedbackListener listener)
        {
            if (listener != null)
            {
                logger.Debug("registered: {0}. " + LogHelper.LogLine(), pathId);
                // Indexer assignment adds or overwrites, so registering a path twice never throws.
                ListenerMap[pathId] = listener;
            }
            else
            {
                if (ListenerMap.ContainsKey(pathId))
                {
                    logger.Debug("unregistered: {0}. " + LogHelper.LogLine(), pathId);
                    ListenerMap.Remove(pathId);
                }
            }
        }

        public void Register<T>(string pathId, GenericCallback<T> listener)
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            if (listener != null)
            {
                // The typed callback is wrapped so that feedback values can arrive as object. A
                // value of the wrong type is logged and dropped instead of thrown, but other
                // exceptions from the callback propagate.
                FeedbackListener fbListener = (obj) =>
                {
                    try
                    {
                        listener((T)obj);
                    }
                    catch (InvalidCastException ex)
                    {
                        logger.Error(ex, "Try to cast {0} to {1}.", obj.GetType(), typeof(T));
                    }
                };
                Register(pathId, fbListener);
                return;
            }
            // A null typed callback unregisters the path, matching the untyped overload.
            if (ListenerMap.ContainsKey(pathId))
            {
                Register(pathId, (FeedbackListener)null);
            }
        }

        public void UnregisterAll()
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            ListenerMap.Clear();
        }

        /// <summary>
        /// Lists all registered feedback.
        /// </summary>
        public string[] List()
        {
            logger.Trace(LogHelper.LogMethod() + " started.");
            // Returns a copy of the current path ids, so later registrations don't change the
            // array.
            string[] list = new string[ListenerMap.Count];

            ListenerMap.Keys.CopyTo(list, 0);

            return list;
        }

        public abstract void RegisterIoInterface(D3IOChannel io);

        public abstract void UnregisterIoInterface();

        public abstract void Ping();

        public abstract void ForceFeedback();

        public void ForceFeedback(string path)
        {
            logger.Trace(LogHelper.LogMethod() + " started. Not implemented");
        }

        protected abstract void ForceFeedbackByPath(string path);

        public abstract void Pause();

        public abstract void Resume();
    }

}
