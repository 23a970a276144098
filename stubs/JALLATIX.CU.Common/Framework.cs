// Stand-in for the client framework (JALLATIX.EIVS.Framework): the desktop that shows the views as tabs of the main window.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.Core;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework.Gui.Interface;

namespace JALLATIX.EIVS.Framework.Gui.Interface
{
    /// <summary>
    /// A view that the desktop shows.
    /// </summary>
    public abstract class ViewContentBase
    {
        public abstract object Control { get; }

        public string ViewName { get; set; }

        public string TitleText { get; set; }

        public virtual void Dispose()
        {
        }
    }
}

namespace JALLATIX.EIVS.Framework
{
    public static class DesktopHelper
    {
        public static Desktop Desktop { get; set; }

        public static object MainWindow { get; set; }
    }

    /// <summary>
    /// Shows each view once, as a tab of the main window; closing the tab disposes the view.
    /// </summary>
    public class Desktop
    {
        private readonly List<ViewContentBase> views = new List<ViewContentBase>();
        private readonly TabControl tabs = new TabControl();

        public Desktop(Window mainWindow)
        {
            mainWindow.Content = tabs;
            AddInTree.Register("/Workspace/ViewContents/ReplayVideoViewContent", typeof(ReplayVideoCommand));
        }

        public IEnumerable<ViewContentBase> ViewContentCollection
        {
            get { return views; }
        }

        public void ShowView(ViewContentBase view)
        {
            foreach (TabItem tab in tabs.Items)
            {
                if (tab.Tag == view)
                {
                    tab.IsSelected = true;
                    return;
                }
            }
            var close = new Button { Content = "x", Margin = new Thickness(6, 0, 0, 0) };
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new TextBlock { Text = ResourcesService.FindLanguageResource(view.TitleText) });
            header.Children.Add(close);
            var item = new TabItem { Header = header, Content = view.Control, Tag = view };
            close.Click += (sender, e) =>
            {
                tabs.Items.Remove(item);
                views.Remove(view);
                view.Dispose();
            };
            views.Add(view);
            tabs.Items.Add(item);
            item.IsSelected = true;
        }
    }
}
