// Stand-in for the client's core service assembly (JALLATIX.EIVS.CoreService): log, messengers, language resources, exceptions, extensions and helpers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.EIVS.CoreService
{
    /// <summary>
    /// Writes the client's log lines to the trace listeners.
    /// </summary>
    public static class LogService
    {
        public static void Info(string message) { Write("INFO", message); }

        public static void Debug(string message) { Write("DEBUG", message); }

        public static void DebugWatch(string message) { Write("WATCH", message); }

        public static void Warn(string message) { Write("WARN", message); }

        public static void Error(object error) { Write("ERROR", error); }

        public static void InfoFormatted(string format, params object[] args) { Info(string.Format(format, args)); }

        public static void DebugFormatted(string format, params object[] args) { Debug(string.Format(format, args)); }

        public static void WarnFormatted(string format, params object[] args) { Warn(string.Format(format, args)); }

        private static void Write(string level, object message)
        {
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message));
        }
    }

    /// <summary>
    /// One shared instance of each messenger type.
    /// </summary>
    public static class IVSMessageSingletonManager
    {
        private static readonly ConcurrentDictionary<Type, object> instances = new ConcurrentDictionary<Type, object>();

        public static T GetInstance<T>()
        {
            return (T)instances.GetOrAdd(typeof(T), type => Activator.CreateInstance(type, true));
        }
    }

    /// <summary>
    /// Delivers a message key with its arguments to every delegate subscribed to that key.
    /// </summary>
    public class IVSMessenger<TMessage>
    {
        private readonly Dictionary<TMessage, List<Delegate>> handlers = new Dictionary<TMessage, List<Delegate>>();

        public void Subscribe(TMessage key, Delegate handler)
        {
            lock (handlers)
            {
                List<Delegate> list;
                if (!handlers.TryGetValue(key, out list))
                {
                    handlers[key] = list = new List<Delegate>();
                }
                list.Add(handler);
            }
        }

        public void NotifyAll(TMessage key, params object[] args)
        {
            List<Delegate> list;
            lock (handlers)
            {
                if (!handlers.TryGetValue(key, out list))
                {
                    return;
                }
                list = list.ToList();
            }
            foreach (var handler in list)
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    LogService.Error(ex.InnerException ?? ex);
                }
            }
        }
    }

    /// <summary>
    /// Delivers a message to every subscriber of its type.
    /// </summary>
    public class TypeMessenger
    {
        private readonly IVSMessenger<Type> messenger = new IVSMessenger<Type>();

        public void Subscribe<T>(Action<T> handler)
        {
            messenger.Subscribe(typeof(T), handler);
        }

        public void NotifyAll<T>(T message)
        {
            messenger.NotifyAll(typeof(T), message);
        }

        public void NotifyAllAsyn<T>(T message)
        {
            Task.Factory.StartNew(() => NotifyAll(message));
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Services
{
    /// <summary>
    /// Language strings of the add-ins, read from Language/{add-in name}.xaml beside the program.
    /// </summary>
    public static class ResourcesService
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        internal static KeyValuePair<string, string>[] Strings
        {
            get { lock (strings) { return strings.ToArray(); } }
        }

        public static void MergeLanguageByAddInNames(string addInName, bool replaceExisting)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", addInName + ".xaml");
            if (!File.Exists(file))
            {
                LogService.Warn("Language file not found: " + file);
                return;
            }
            lock (strings)
            {
                foreach (var element in XDocument.Load(file).Root.Elements())
                {
                    var key = (string)element.Attribute(Xaml + "Key");
                    if (key != null && (replaceExisting || !strings.ContainsKey(key)))
                    {
                        strings[key] = element.Value;
                    }
                }
            }
        }

        public static string FindLanguageResource(string key)
        {
            string value;
            lock (strings)
            {
                return key != null && strings.TryGetValue(key, out value) ? value : key;
            }
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Exceptions
{
    /// <summary>
    /// An error answered by the platform server.
    /// </summary>
    public class IVSException : Exception
    {
        public IVSException(string message)
            : base(message)
        {
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The language string of a key, or the key itself.
        /// </summary>
        public static string FindResource(this string key)
        {
            return ResourcesService.FindLanguageResource(key);
        }
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }
    }

    public static class DateTimeExtensions
    {
        /// <summary>
        /// Local time to UTC; in the hour repeated at the end of daylight saving time a start takes
        /// the earlier instant and an end the later one.
        /// </summary>
        public static DateTime ToDstUtcTime(this DateTime time, bool isStart)
        {
            var zone = TimeZoneInfo.Local;
            if (time.Kind != DateTimeKind.Utc && zone.IsAmbiguousTime(time))
            {
                var offsets = zone.GetAmbiguousTimeOffsets(time);
                return DateTime.SpecifyKind(time - (isStart ? offsets.Max() : offsets.Min()), DateTimeKind.Utc);
            }
            return time.ToUniversalTime();
        }
    }

    public static class DispatcherExtensions
    {
        public static void CheckAndInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }
    }
}

namespace JALLATIX.EIVS.CoreService.Utils
{
    public static class ConvertHelper
    {
        /// <summary>
        /// The number in a text, or 0 when it holds none.
        /// </summary>
        public static int ToInt(string text)
        {
            int value;
            return int.TryParse(text, out value) ? value : 0;
        }
    }

    /// <summary>
    /// Runs the added tasks one after another in the background.
    /// </summary>
    public class TaskDispatcher
    {
        private Task last = Task.FromResult(true);

        public void AddTask(Action task)
        {
            lock (this)
            {
                last = last.ContinueWith(previous => task());
            }
        }
    }
}

namespace JALLATIX.EIVS.CoreService.DbBasic
{
    public static class NamespaceMarker_DbBasic
    {
    }
}

namespace JALLATIX.EIVS.CoreService.WcfExtension
{
    public static class NamespaceMarker_WcfExtension
    {
    }
}
