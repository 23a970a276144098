// Stand-in for the client's UI library, control part (JALLATIX.CU.Common.UI): base controls and windows, the tab host, camera tree, pager, timeline and batch result window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.EIVS.CoreService.Services;

namespace JALLATIX.CU.Common.UI
{
    /// <summary>
    /// A control that offers the language strings to its markup as resources, and validates for
    /// the view model that it shows.
    /// </summary>
    public class BaseUserControl : UserControl, IValidateView
    {
        public BaseUserControl()
        {
            AddLanguage(Resources);
            DataContextChanged += (sender, e) =>
            {
                var viewModel = e.NewValue as IVSViewModelBase;
                if (viewModel != null)
                {
                    viewModel.IValidateView = this;
                }
            };
        }

        /// <summary>
        /// True when a bound element of the control has an error (a failed conversion too) or the
        /// view model breaks a rule; the first message is shown when asked.
        /// </summary>
        public bool GetValidationErrors(bool showMessage)
        {
            var error = Descendants(this).Where(Validation.GetHasError).Select(e => Convert.ToString(Validation.GetErrors(e)[0].ErrorContent)).FirstOrDefault();
            if (error == null)
            {
                var viewModel = DataContext as IVSViewModelBase;
                return viewModel != null && viewModel.GetValidationErrors(showMessage);
            }
            if (showMessage)
            {
                MessageBoxDialog.ShowWarning(error);
            }
            return true;
        }

        internal static void AddLanguage(ResourceDictionary resources)
        {
            foreach (var pair in ResourcesService.Strings)
            {
                resources[pair.Key] = pair.Value;
            }
        }

        private static IEnumerable<DependencyObject> Descendants(DependencyObject parent)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The element that a piece of markup describes.
        /// </summary>
        internal static T Parse<T>(string xaml)
        {
            var holder = (ContentControl)XamlReader.Parse("<ContentControl xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" + xaml + "</ContentControl>");
            var content = holder.Content;
            holder.Content = null;
            return (T)content;
        }
    }

    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            BaseUserControl.AddLanguage(Resources);
            Width = 800;
            Height = 600;
        }
    }

    /// <summary>
    /// One tab per navigation, its left and right controls side by side; a right control given
    /// by type is created when its tab is first shown.
    /// </summary>
    public abstract class LeftRightMasterControl : BaseUserControl
    {
        private readonly TabControl tabs = new TabControl();

        protected LeftRightMasterControl()
        {
            Content = tabs;
            tabs.SelectionChanged += (sender, e) => ShowTab(tabs.SelectedItem as TabItem);
            Loaded += (sender, e) =>
            {
                if (tabs.Items.Count == 0)
                {
                    SetControls();
                }
            };
        }

        protected abstract void SetControls();

        protected void AddNavigation(LeftRightNavigationInfo navigation)
        {
            var tab = new TabItem { Tag = navigation };
            tab.SetResourceReference(HeaderedContentControl.HeaderProperty, navigation.TabName);
            tabs.Items.Add(tab);
        }

        private void ShowTab(TabItem tab)
        {
            var navigation = tab == null ? null : tab.Tag as LeftRightNavigationInfo;
            if (navigation == null || tab.Content != null)
            {
                return;
            }
            navigation.CreateRightControl();
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            if (navigation.LeftControl != null)
            {
                grid.Children.Add(navigation.LeftControl);
            }
            Grid.SetColumn(navigation.RightControl, 1);
            grid.Children.Add(navigation.RightControl);
            tab.Content = grid;
        }
    }

    public class LeftRightNavigationInfo
    {
        public string TabName { get; set; }

        public Type RightControlType { get; set; }

        public FrameworkElement LeftControl { get; set; }

        public FrameworkElement RightControl { get; set; }

        public event Action<LeftRightNavigationInfo> RightTypeCreated;

        internal void CreateRightControl()
        {
            if (RightControl != null || RightControlType == null)
            {
                return;
            }
            RightControl = (FrameworkElement)Activator.CreateInstance(RightControlType);
            if (RightTypeCreated != null)
            {
                RightTypeCreated(this);
            }
        }
    }

    /// <summary>
    /// The camera list with its check boxes; selecting a camera selects it in the tree.
    /// </summary>
    public class CameraTreeSuite : UserControl
    {
        private const string ItemTemplate =
            "<DataTemplate><StackPanel Orientation='Horizontal'><StackPanel.Resources><BooleanToVisibilityConverter x:Key='visible'/></StackPanel.Resources>"
            + "<CheckBox IsChecked='{Binding IsChecked}' Visibility='{Binding DataContext.ShowCheckBox, RelativeSource={RelativeSource AncestorType=UserControl}, Converter={StaticResource visible}}' Margin='0,0,4,0'>"
            + "<CheckBox.Style><Style TargetType='CheckBox'><Style.Triggers><DataTrigger Binding='{Binding IsCheckReadOnly}' Value='True'><Setter Property='IsEnabled' Value='False'/></DataTrigger></Style.Triggers></Style></CheckBox.Style></CheckBox>"
            + "<TextBlock Text='{Binding CameraName}'/></StackPanel></DataTemplate>";

        public CameraTreeSuite()
        {
            ViewModel = new CameraTreeSuiteViewModel();
            TreeTool = new TreeTool();
            DataContext = ViewModel;
            var list = new ListBox { ItemTemplate = BaseUserControl.Parse<DataTemplate>(ItemTemplate) };
            list.SetBinding(ItemsControl.ItemsSourceProperty, "Tree.Items");
            list.SetBinding(Selector.SelectedItemProperty, "Tree.SelectedItem");
            Content = list;
        }

        public CameraTreeSuiteViewModel ViewModel { get; private set; }

        public TreeTool TreeTool { get; private set; }
    }

    public class TreeTool
    {
        public TreeTool()
        {
            FilterLabel = new FilterLabel();
        }

        public FilterLabel FilterLabel { get; private set; }
    }

    /// <summary>
    /// The tree's filter label; the stand-in tree has no filter to show.
    /// </summary>
    public class FilterLabel
    {
        public bool IsVisible { get; set; }
    }

    /// <summary>
    /// The timeline of the record window: each panel with its camera and records.
    /// </summary>
    public class VehicleTimeLineControl : UserControl
    {
        public VehicleTimeLineControl()
        {
            ViewModel = new RecordTimeLine();
            DataContext = ViewModel;
            var panels = new ItemsControl { ItemsSource = ViewModel.RecordPanels, DisplayMemberPath = "Summary" };
            Content = panels;
            MouseRightButtonDown += (sender, e) => ViewModel.RaiseMouseRightButtonDown();
        }

        public RecordTimeLine ViewModel { get; private set; }
    }

    /// <summary>
    /// First, previous, next and last page buttons; a click raises PageChanged with the page asked for.
    /// </summary>
    public class CtrlPagerSimplify : UserControl
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(uint), typeof(CtrlPagerSimplify), new PropertyMetadata(0u, Refresh));
        public static readonly DependencyProperty TotalPageProperty = DependencyProperty.Register("TotalPage", typeof(uint), typeof(CtrlPagerSimplify), new PropertyMetadata(0u, Refresh));
        public static readonly DependencyProperty TotalItemProperty = DependencyProperty.Register("TotalItem", typeof(uint), typeof(CtrlPagerSimplify), new PropertyMetadata(0u, Refresh));

        private readonly TextBlock pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };

        public CtrlPagerSimplify()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(PageButton("|<", () => 1));
            panel.Children.Add(PageButton("<", () => CurrentPage - 1));
            panel.Children.Add(pageText);
            panel.Children.Add(PageButton(">", () => CurrentPage + 1));
            panel.Children.Add(PageButton(">|", () => TotalPage));
            Content = panel;
            Refresh(this, default(DependencyPropertyChangedEventArgs));
        }

        public event RoutedPropertyChangedEventHandler<uint> PageChanged;

        public uint CurrentPage
        {
            get { return (uint)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public uint TotalPage
        {
            get { return (uint)GetValue(TotalPageProperty); }
            set { SetValue(TotalPageProperty, value); }
        }

        public uint TotalItem
        {
            get { return (uint)GetValue(TotalItemProperty); }
            set { SetValue(TotalItemProperty, value); }
        }

        private Button PageButton(string text, Func<uint> page)
        {
            var button = new Button { Content = text, MinWidth = 28 };
            button.Click += (sender, e) =>
            {
                var target = page();
                if (target >= 1 && target <= TotalPage && target != CurrentPage && PageChanged != null)
                {
                    PageChanged(this, new RoutedPropertyChangedEventArgs<uint>(CurrentPage, target));
                }
            };
            return button;
        }

        private static void Refresh(DependencyObject pager, DependencyPropertyChangedEventArgs e)
        {
            var control = (CtrlPagerSimplify)pager;
            control.pageText.Text = string.Format("{0} / {1} ({2})", control.CurrentPage, control.TotalPage, control.TotalItem);
        }
    }

    /// <summary>
    /// The counts of a batch and the items that failed.
    /// </summary>
    public class WinBatchResultDetail : BaseWindow
    {
        private const string Body =
            "<DockPanel Margin='8'><TextBlock DockPanel.Dock='Top' Margin='0,0,0,8'><Run Text='{Binding FinishedNum, Mode=OneWay}'/> / <Run Text='{Binding TotalNum, Mode=OneWay}'/>: "
            + "<Run Text='{Binding SuccessCount, Mode=OneWay}'/> OK, <Run Text='{Binding FailedCount, Mode=OneWay}'/> failed</TextBlock>"
            + "<ListBox ItemsSource='{Binding ResultList}'><ListBox.ItemTemplate><DataTemplate><TextBlock><Run Text='{Binding ItemName, Mode=OneWay}'/>: <Run Text='{Binding ResultCode, Mode=OneWay}'/></TextBlock></DataTemplate></ListBox.ItemTemplate></ListBox></DockPanel>";

        public WinBatchResultDetail(string title, ref BatchResultDetailViewModel viewModel)
        {
            Title = title;
            Width = 400;
            Height = 300;
            DataContext = viewModel;
            Content = BaseUserControl.Parse<UIElement>(Body);
        }
    }
}
