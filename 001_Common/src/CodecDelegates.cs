/*
 * Callback shapes used across the codec layer: raw stream replies, feedback values, typed single
 * items, notifications, and an internal diff of an old object against a new one.
 */
using System.IO;

namespace Sellano.Codec
{
    public delegate void CallbackDelegate(StreamReader data);

    internal delegate object DiffDelegate(object old, object newObj);

    public delegate void FeedbackListener(object data);

    public delegate void GenericCallback<T>(T item);

    public delegate void NotifcationEventHandler(object sender, NotificationEventArgs e);
}
