using System;

namespace Sellano.Codec
{
    /// <summary>
    /// A notification of a driver, such as a connection established or lost
    /// </summary>
    public class NotificationEventArgs : EventArgs
    {
        /// <summary>
        /// A notification without a type gets NotificationType.Unspecified.
        /// </summary>
        public NotificationEventArgs(string message, bool isError)
            : this(message, NotificationType.Unspecified, isError)
        {
        }

        public NotificationEventArgs(string message, NotificationType type, bool isError)
        {
            Message = message;
            Type = type;
            IsError = isError;
        }

        /// <summary>
        /// Set only by the constructors, so the event data cannot change once created.
        /// </summary>
        public string Message { get; private set; }

        public NotificationType Type { get; private set; }

        public bool IsError { get; private set; }
    }
}
