/*
 * Left pane of the backup-setting tab, built around a camera tree whose selection loads backup
 * information into the view model. The constructor links the view model and the tree both ways:
 * the view model gets a callback that refreshes the tree's display and a reference to the tree's
 * own view model. It also limits the tree to cameras that are outside any ex-domain and not marked
 * as shadow devices. When a right pane has been assigned, each lookup runs under that pane's
 * loading adorner.
 */
using System.Windows;
using System.Windows.Controls;
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.EIVS.CoreService;
using System.Windows.Threading;
using JALLATIX.CU.Entity;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Entity.DTO;



namespace JALLATIX.CU.CheckPoint.UI.BackupSetting
{
    /// <summary>
    /// CtrlBackupSettingLeft.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlBackupSettingLeft : BaseUserControl
    {

        public CtrlBackupSettingLeftViewModel ViewModel
        {
            get
            {
                // Returns null if DataContext holds anything other than this view model type.
                return DataContext as CtrlBackupSettingLeftViewModel;
            }
        }
        

        public CtrlBackupSettingRight CtrlBackupSettingRight { get; set; }

        public CtrlBackupSettingLeft()
        {
            InitializeComponent();
            DataContext = new CtrlBackupSettingLeftViewModel();
            // These assignments read ViewModel through the DataContext set just above; before that
            // line it would be null.
            ViewModel.RaiseTreeChecked = RaiseTreeChecked;
            ViewModel.ViewModel = CameraTree.ViewModel;
            //树视频源的预过滤为过滤Exdomain下设备
            CameraTree.ViewModel.Tree.PreFilter = (a) => a.IsExDomain == false && a.IsShadowDev != "1";
            CameraTree.ViewModel.Tree.SelectedSingleItemChanged += DeviceTreeViewSelectedChanged;
            CameraTree.TreeTool.FilterLabel.IsVisible = false;
            //设置为不显示ExDomain下的设备
            CameraTree.ViewModel.Tree.IsExceptExdomain = true;
            CameraTree.ViewModel.Tree.ShowDeviceType = Entity.Enums.IVSDeviceType.Camera;
        }

        private void RaiseTreeChecked()
        {
            CameraTree.ViewModel.RefreshTreeShowStatus();
        }

        private void DeviceTreeViewSelectedChanged(object sender, SelectionChangeEventArgs<TreeItemBase> selectionChangeEventArgs)
        {
            var selectedItem = selectionChangeEventArgs.NewItem as CameraTreeItemViewModel;
            // With no right pane linked, the lookup runs directly and shows no loading indicator.
            if (null != CtrlBackupSettingRight)
                LoadingUtils.ShowLoadingAdornerAuto(CtrlBackupSettingRight, () => ViewModel.GetBackupInfo(selectedItem));
            else
                ViewModel.GetBackupInfo(selectedItem);
            // Stores the raw tree item, which may not be a camera item; in that case selectedItem
            // above was null.
            ViewModel.BackSelectedSingleItem = selectionChangeEventArgs.NewItem;
        }
    }
}
