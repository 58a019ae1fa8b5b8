using System;
using System.Collections.Generic;

namespace Manager.Operations
{
    /// <summary>
    /// Passes messages between the view models by string token. <br/>
    /// Publish calls every subscriber of the token at once, on the caller's thread.
    /// </summary>
    public static class Mediator
    {
        private static readonly Dictionary<string, List<Action<object>>> _subscribers = new Dictionary<string, List<Action<object>>>();

        /// <summary>
        /// Calls <paramref name="a_callback"/> whenever <paramref name="a_token"/> is published.
        /// </summary>
        public static void Subscribe(string a_token, Action<object> a_callback)
        {
            lock (_subscribers)
            {
                if (!_subscribers.ContainsKey(a_token))
                {
                    _subscribers.Add(a_token, new List<Action<object>>());
                }
                _subscribers[a_token].Add(a_callback);
            }
        }

        /// <summary>
        /// Calls each subscriber of <paramref name="a_token"/> with <paramref name="a_args"/> and returns when all have run.
        /// </summary>
        public static void Publish(string a_token, object a_args)
        {
            Action<object>[] callbacks;
            lock (_subscribers)
            {
                if (!_subscribers.ContainsKey(a_token))
                {
                    return;
                }
                callbacks = _subscribers[a_token].ToArray();
            }
            foreach (Action<object> callback in callbacks)
            {
                callback(a_args);
            }
        }
    }
}
