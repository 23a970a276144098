// Stand-in for the add-in core (ICSharpCode.Core): commands, the add-in tree and its log.
using System;
using System.Collections.Generic;
using JALLATIX.EIVS.CoreService;

namespace ICSharpCode.Core
{
    public interface ICommand
    {
        void Run();
    }

    public abstract class AbstractCommand : ICommand
    {
        public abstract void Run();
    }

    /// <summary>
    /// The items that the client registers under add-in tree paths.
    /// </summary>
    public static class AddInTree
    {
        private static readonly Dictionary<string, Type> items = new Dictionary<string, Type>();

        public static void Register(string path, Type itemType)
        {
            items[path] = itemType;
        }

        /// <summary>
        /// Ignores the caller and just constructs the registered type; the add-in core builds the
        /// tree node's item with the caller.
        /// </summary>
        public static object BuildItem(string path, object caller)
        {
            Type itemType;
            if (!items.TryGetValue(path, out itemType))
            {
                throw new TreePathNotFoundException(path);
            }
            return Activator.CreateInstance(itemType);
        }
    }

    public class TreePathNotFoundException : Exception
    {
        public TreePathNotFoundException(string path)
            : base("Add-in tree path not found: " + path)
        {
        }
    }

    public static class LoggingService
    {
        public static void Error(object error)
        {
            LogService.Error(error);
        }
    }
}
