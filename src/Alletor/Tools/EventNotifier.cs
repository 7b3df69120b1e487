using System;
using System.ComponentModel;

namespace Alletor.Tools
{
    /// <summary>
    /// Raises an event to each of its subscribers, on the subscriber's own thread when it is a
    /// control that needs invoking.
    /// </summary>
    public static class EventNotifier
    {
        public static void UpdateSubscribers(Delegate handler, EventArgs args, object sender)
        {
            if (handler == null)
            {
                return;
            }
            foreach (Delegate subscriber in handler.GetInvocationList())
            {
                ISynchronizeInvoke target = subscriber.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                {
                    target.BeginInvoke(subscriber, new object[] { sender, args });
                }
                else
                {
                    subscriber.DynamicInvoke(sender, args);
                }
            }
        }
    }
}
