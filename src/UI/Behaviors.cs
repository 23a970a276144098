/*
 * Attached properties that let XAML bind an ICommand to a CheckBox's Checked, Unchecked and Click
 * events and to a DevExpress TableView's RowDoubleClick event. Each property registers a change
 * callback. When a command is set on an element of the matching type, the callback subscribes a
 * shared static handler, and when the property is cleared, it unsubscribes that handler. The
 * handler reads the command back from the sender through the same attached property, checks
 * CanExecute with a null parameter and then executes with null, so the event arguments never reach
 * the command. On elements of any other type the value is stored but wires nothing.
 */
using System.Windows;
using DevExpress.Xpf.Grid;
using System.Windows.Input;
using System.Windows.Controls;
namespace JALLATIX.CU.CheckPoint.UI
{
    #region CheckBox命令绑定
    /// <summary>
    /// 关于CheckBox的Checked事件及UnChecked事件绑定相关的Behavior（XAML控制行为的类）
    /// </summary>
    public static class CheckBoxBehavior 
    {
        #region 新建绑定属性
        /// <summary>
        /// 用于绑定CheckBox的Checked事件对应的命令
        /// </summary>
        public static readonly DependencyProperty CheckedProperty = DependencyProperty.RegisterAttached("Checked", typeof(ICommand), typeof(CheckBoxBehavior), new UIPropertyMetadata(Checked));
        public static ICommand GetChecked(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(CheckedProperty);
        }
        public static void SetChecked(DependencyObject obj, ICommand command)
        {
            obj.SetValue(CheckedProperty, command);
        }

        /// <summary>
        /// 用于绑定CheckBox的UnChecked事件对应的命令
        /// </summary>
        public static readonly DependencyProperty UnCheckedProperty = DependencyProperty.RegisterAttached("UnChecked", typeof(ICommand), typeof(CheckBoxBehavior), new UIPropertyMetadata(UnChecked));
        public static ICommand GetUnChecked(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(UnCheckedProperty);
        }
        public static void SetUnChecked(DependencyObject obj, ICommand command)
        {
            obj.SetValue(UnCheckedProperty, command);
        }

        /// <summary>
        /// 用于绑定CheckBox的Click事件对应的命令
        /// </summary>
        public static readonly DependencyProperty ClickProperty = DependencyProperty.RegisterAttached("Click", typeof(ICommand), typeof(CheckBoxBehavior), new UIPropertyMetadata(Click));
        public static ICommand GetClick(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClickProperty);
        }
        public static void SetClick(DependencyObject obj, ICommand command)
        {
            obj.SetValue(ClickProperty, command);
        }
        #endregion

        #region 定义事件委托
        /// <summary>
        /// 处理CheckBox的Checked事件委托
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public static void Checked(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a CheckBox, the command is stored but never runs because no
            // handler is attached.
            CheckBox element = obj as CheckBox;
            if (element != null)
            {

                // Moving from one command to another calls this again with a non-null value, so
                // the handler is removed first and never added a second time.
                if (e.NewValue != null)
                {
                    element.Checked -= CheckedEvent;
                    element.Checked += CheckedEvent;
                }
                else
                {
                    // Removing a handler that was never added does nothing, so clearing an unbound
                    // property does no harm.
                    element.Checked -= CheckedEvent;
                }
            }
        }

        /// <summary>
        /// 处理CheckBox的UnChecked事件委托
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public static void UnChecked(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CheckBox element = obj as CheckBox;
            if (element != null)
            {

                // Same remove-then-add rule as Checked, so each CheckBox holds at most one
                // Unchecked subscription.
                if (e.NewValue != null)
                {
                    element.Unchecked -= UnCheckedEvent;
                    element.Unchecked += UnCheckedEvent;
                }
                else
                {
                    element.Unchecked -= UnCheckedEvent;
                }
            }
        }

        /// <summary>
        /// 处理CheckBox的Click事件委托
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public static void Click(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Click fires only when the user clicks. Checked and Unchecked also fire when
            // IsChecked changes in code or through a binding.
            CheckBox element = obj as CheckBox;
            if (element != null)
            {

                // Remove-then-add keeps a single Click subscription however often the command is
                // rebound.
                if (e.NewValue != null)
                {
                    element.Click -= ClickEvent;
                    element.Click += ClickEvent;
                }
                else
                {
                    element.Click -= ClickEvent;
                }
            }
        }
        #endregion

        #region 处理事件
        /// <summary>
        /// CheckBox Check事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void CheckedEvent(object sender, RoutedEventArgs e)
        {
            // The command is read at event time, so rebinding to a new command takes effect
            // without resubscribing.
            ICommand command = GetChecked(sender as CheckBox);
            if (command != null)
            {
                // When CanExecute is false the command is skipped silently, but the CheckBox state
                // has already changed.
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        /// <summary>
        /// CheckBox UnCheck事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void UnCheckedEvent(object sender, RoutedEventArgs e)
        {
            // Reads the current UnChecked command from the sender, the same way CheckedEvent does.
            ICommand command = GetUnChecked(sender as CheckBox);
            if (command != null)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }


        /// <summary>
        /// CheckBox Click事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ClickEvent(object sender, RoutedEventArgs e)
        {
            // The Click command is read from the sender, so one static handler serves every
            // CheckBox.
            ICommand command = GetClick(sender as CheckBox);
            if (command != null)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }
        #endregion
    }
    #endregion


    #region
    /// <summary>
    /// 关于TableView的RowDoubleClick事件绑定相关的Behavior（XAML控制行为的类）
    /// </summary>
    public static class DevTableViewBehavior
    {
        #region 新建绑定属性
        /// <summary>
        /// 用于绑定TableView的RowDoubleClick事件对应的命令,一定要初始化
        /// </summary>
        public static readonly DependencyProperty RowDoubleClickProperty = DependencyProperty.RegisterAttached("RowDoubleClick", typeof(ICommand), typeof(DevTableViewBehavior), new UIPropertyMetadata(RowDoubleClick));
        public static ICommand GetRowDoubleClick(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(RowDoubleClickProperty);
        }
        public static void SetRowDoubleClick(DependencyObject obj, ICommand command)
        {
            obj.SetValue(RowDoubleClickProperty, command);
        }
        #endregion

        #region 定义事件委托
        /// <summary>
        /// 处理TableView的RowDoubleClick事件委托
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        public static void RowDoubleClick(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Only a TableView gets the handler; on any other element the stored command has no
            // effect.
            TableView element = obj as TableView;
            if (element != null)
            {
                // Non-null subscribes and null unsubscribes; rebinding to another command removes
                // the handler first, so it is never added twice.
                element.RowDoubleClick -= RowDoubleClickEvent;
                if (e.NewValue != null) element.RowDoubleClick += RowDoubleClickEvent;
            }
        }
        #endregion

        #region 处理事件
        /// <summary>
        /// TableView RowDoubleClick事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void RowDoubleClickEvent(object sender, RoutedEventArgs e)
        {
            // Null is passed to CanExecute and Execute, so the command receives no row from this
            // event.
            ICommand command = GetRowDoubleClick(sender as TableView);
            if (command != null)
            {
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }

        #endregion
    }
    #endregion
}
