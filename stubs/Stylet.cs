// Stand-in for Stylet (MVVM framework) and its StyletIoC container: the event aggregator, the
// static IoC lookup and the Inject attribute that this component uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stylet
{
    public interface IEventAggregator
    {
        void Publish(object message);
    }

    /// <summary>
    /// Delivers each published message to the handlers subscribed for its type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<KeyValuePair<Type, Action<object>>> handlers = new List<KeyValuePair<Type, Action<object>>>();

        public void Subscribe<T>(Action<T> handler)
        {
            handlers.Add(new KeyValuePair<Type, Action<object>>(typeof(T), message => handler((T)message)));
        }

        public void Publish(object message)
        {
            foreach (var handler in handlers.Where(h => h.Key.IsInstanceOfType(message)).ToList())
            {
                handler.Value(message);
            }
        }
    }

    /// <summary>
    /// Answers from GetInstance, which the host sets; default(T) when unset or not registered.
    /// </summary>
    public static class IoC
    {
        public static Func<Type, object> GetInstance { get; set; }

        public static T Get<T>()
        {
            return GetInstance?.Invoke(typeof(T)) is T instance ? instance : default(T);
        }
    }
}

namespace StyletIoC
{
    /// <summary>
    /// Marks a property that the container fills after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }
}
