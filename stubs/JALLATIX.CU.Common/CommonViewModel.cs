// Stand-in for the client's UI library, view-model part (JALLATIX.CU.Common.ViewModel): view-model bases, commands, validation and the camera tree.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Server;

namespace JALLATIX.CU.Common.ViewModel
{
    /// <summary>
    /// Properties kept by name, with change notification.
    /// </summary>
    public abstract class NotifyObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>(Expression<Func<T>> property)
        {
            object value;
            lock (values)
            {
                return values.TryGetValue(NameOf(property), out value) ? (T)value : default(T);
            }
        }

        protected void Set<T>(Expression<Func<T>> property, T value)
        {
            var name = NameOf(property);
            lock (values)
            {
                object old;
                if (values.TryGetValue(name, out old) && Equals(old, value))
                {
                    return;
                }
                values[name] = value;
            }
            RaisePropertyChanged(name);
        }

        protected void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private static string NameOf<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }

    /// <summary>
    /// Base of the views' models; validates the properties that carry a RangeValidation, and is
    /// its own IValidateView until a view takes that part.
    /// </summary>
    public class IVSViewModelBase : NotifyObject, IValidateView, IDataErrorInfo
    {
        private IValidateView view;

        public bool IsViewModelModified
        {
            get { return Get(() => IsViewModelModified); }
            set { Set(() => IsViewModelModified, value); }
        }

        public IValidateView IValidateView
        {
            get { return view ?? this; }
            internal set { view = value; }
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                var property = GetType().GetProperty(columnName);
                var rule = property == null ? null : property.GetCustomAttribute<RangeValidationAttribute>();
                return rule == null ? null : rule.Validate(property.GetValue(this));
            }
        }

        /// <summary>
        /// True when a property breaks its rule; the first message is shown when asked.
        /// </summary>
        public bool GetValidationErrors(bool showMessage)
        {
            var error = GetType().GetProperties().Select(p => this[p.Name]).FirstOrDefault(e => e != null);
            if (error != null && showMessage)
            {
                MessageBoxDialog.ShowWarning(error);
            }
            return error != null;
        }

        protected T CreateChild<T>() where T : new()
        {
            return new T();
        }
    }

    public interface IValidateView
    {
        bool GetValidationErrors(bool showMessage);
    }

    /// <summary>
    /// A number from min to max; the message is the language string messageKey with the
    /// described field, min and max.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RangeValidationAttribute : Attribute
    {
        private readonly long min;
        private readonly long max;
        private readonly bool allowEmpty;
        private readonly string messageKey;

        public RangeValidationAttribute(long min, long max, bool allowEmpty, string messageKey)
        {
            this.min = min;
            this.max = max;
            this.allowEmpty = allowEmpty;
            this.messageKey = messageKey;
        }

        public string AttachDesc { get; set; }

        internal string Validate(object value)
        {
            long number;
            var text = Convert.ToString(value);
            if (string.IsNullOrEmpty(text) ? allowEmpty : long.TryParse(text, out number) && number >= min && number <= max)
            {
                return null;
            }
            return string.Format(ResourcesService.FindLanguageResource(messageKey), ResourcesService.FindLanguageResource(AttachDesc), min, max);
        }
    }

    public class TreeItemViewModelBase : NotifyObject
    {
        public bool? IsChecked
        {
            get { return Get(() => IsChecked); }
            set { Set(() => IsChecked, value); }
        }

        public virtual string DisplayText
        {
            get { return Get(() => DisplayText); }
            set { Set(() => DisplayText, value); }
        }
    }

    public class ItemViewModelBase : NotifyObject
    {
        public bool IsChecked
        {
            get { return Get(() => IsChecked); }
            set { Set(() => IsChecked, value); }
        }
    }

    /// <summary>
    /// An item of the camera tree, checked with a check box; a read-only one can't be unchecked.
    /// </summary>
    public class TreeItemBase : NotifyObject
    {
        public bool IsChecked
        {
            get { return Get(() => IsChecked); }
            set { Set(() => IsChecked, value); }
        }

        public bool IsCheckReadOnly
        {
            get { return Get(() => IsCheckReadOnly); }
            set { Set(() => IsCheckReadOnly, value); }
        }
    }

    public class CameraTreeItemViewModel : TreeItemBase
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public DeviceEntity DeviceEntity { get; set; }
        public bool IsExDomain { get; set; }
        public string IsShadowDev { get; set; }
    }

    public class DeviceEntity
    {
        public string DeviceCode { get; set; }
    }

    public class SelectionChangeEventArgs<T> : EventArgs
    {
        public SelectionChangeEventArgs(T newItem)
        {
            NewItem = newItem;
        }

        public T NewItem { get; private set; }
    }

    /// <summary>
    /// The camera tree: the server's cameras that pass the filters, and the selected one.
    /// </summary>
    public class CameraTree : NotifyObject
    {
        private Func<CameraTreeItemViewModel, bool> preFilter = item => true;
        private bool isExceptExdomain;

        public CameraTree()
        {
            Refresh();
        }

        public event EventHandler<SelectionChangeEventArgs<TreeItemBase>> SelectedSingleItemChanged;

        public Func<CameraTreeItemViewModel, bool> PreFilter
        {
            set
            {
                preFilter = value;
                Refresh();
            }
        }

        public bool IsExceptExdomain
        {
            set
            {
                isExceptExdomain = value;
                Refresh();
            }
        }

        public IVSDeviceType ShowDeviceType { get; set; }

        public List<CameraTreeItemViewModel> Items
        {
            get { return Get(() => Items); }
            private set { Set(() => Items, value); }
        }

        public TreeItemBase SelectedItem
        {
            get { return Get(() => SelectedItem); }
            set
            {
                if (value == SelectedItem)
                {
                    return;
                }
                Set(() => SelectedItem, value);
                var handler = SelectedSingleItemChanged;
                if (handler != null)
                {
                    handler(this, new SelectionChangeEventArgs<TreeItemBase>(value));
                }
            }
        }

        private void Refresh()
        {
            lock (PlatformServer.Store)
            {
                Items = PlatformServer.Store.Cameras
                    .Select(c => new CameraTreeItemViewModel { CameraCode = c.CameraCode, CameraName = c.CameraName, DeviceEntity = new DeviceEntity { DeviceCode = c.DeviceCode }, IsExDomain = c.IsExDomain, IsShadowDev = c.IsShadowDev })
                    .Where(c => preFilter(c) && !(isExceptExdomain && c.IsExDomain)).ToList();
            }
        }
    }

    public class CameraTreeSuiteViewModel : NotifyObject
    {
        public CameraTreeSuiteViewModel()
        {
            Tree = new CameraTree();
        }

        public CameraTree Tree { get; private set; }

        public bool ShowCheckBox
        {
            get { return Get(() => ShowCheckBox); }
            set { Set(() => ShowCheckBox, value); }
        }

        public TreeItemBase SelectedSingleItem
        {
            get { return Tree.SelectedItem; }
        }

        public IEnumerable<CameraTreeItemViewModel> SelectedCameras
        {
            get { return Tree.Items.Where(c => c.IsChecked).ToList(); }
        }

        public int SelectedCameraCount
        {
            get { return SelectedCameras.Count(); }
        }

        /// <summary>
        /// The checked groups; the tree lists cameras only.
        /// </summary>
        public IEnumerable<string> SelectedGroupIDList
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Unchecks every camera.
        /// </summary>
        public void ClearSelected()
        {
            Tree.Items.ForEach(c => c.IsChecked = false);
        }

        public void AddCheckReadOnlyCamera(string cameraCode)
        {
            foreach (var camera in Tree.Items.Where(c => c.CameraCode == cameraCode))
            {
                camera.IsChecked = true;
                camera.IsCheckReadOnly = true;
            }
        }

        public void ClearCheckReadOnly()
        {
            Tree.Items.ForEach(c => c.IsCheckReadOnly = false);
        }

        /// <summary>
        /// Tells the view that the check boxes and their states changed.
        /// </summary>
        public void RefreshTreeShowStatus()
        {
            RaisePropertyChanged(string.Empty);
        }
    }

    public class BatchResultDetailViewModel : NotifyObject
    {
        public BatchResultDetailViewModel()
        {
            ResultList = new ObservableCollection<ResultDetailEntity>();
        }

        public ObservableCollection<ResultDetailEntity> ResultList { get; private set; }

        public int TotalNum
        {
            get { return Get(() => TotalNum); }
            private set { Set(() => TotalNum, value); }
        }

        public int FinishedNum
        {
            get { return Get(() => FinishedNum); }
            private set { Set(() => FinishedNum, value); }
        }

        public int SuccessCount
        {
            get { return Get(() => SuccessCount); }
            private set { Set(() => SuccessCount, value); }
        }

        public int FailedCount
        {
            get { return Get(() => FailedCount); }
            private set { Set(() => FailedCount, value); }
        }

        public void SetBatchResultTotalNum(int total)
        {
            TotalNum = total;
        }

        public void SetFinishedNum(int finished)
        {
            FinishedNum = finished;
        }

        public void SetBatchResultStatistics(int successCount, int failedCount)
        {
            SuccessCount = successCount;
            FailedCount = failedCount;
        }
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute, Func<object, bool> canExecute = null)
            : base(parameter => execute(), canExecute)
        {
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter is T ? (T)parameter : default(T));
        }

        public void Execute(object parameter)
        {
            execute(parameter is T ? (T)parameter : default(T));
        }
    }

    /// <summary>
    /// The values of an enum, for a combo box.
    /// </summary>
    public class EnumDataSource<T> : List<T>
    {
        public EnumDataSource()
        {
            AddRange(Enum.GetValues(typeof(T)).Cast<T>());
        }
    }

    public class EnumDataCollection<T> : ObservableCollection<T>
    {
        public EnumDataCollection()
            : base(Enum.GetValues(typeof(T)).Cast<T>())
        {
        }
    }

    public static class ViewModelSupport
    {
        public static class DataModelBuilder
        {
            /// <summary>
            /// The model to bind to; the stand-in binds the model itself.
            /// </summary>
            public static T CreateModelProxy<T>(T model)
            {
                return model;
            }
        }
    }
}
