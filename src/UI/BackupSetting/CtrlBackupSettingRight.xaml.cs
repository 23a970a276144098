/*
 * Right pane of the backup-setting tab. It creates its own view model as DataContext and forwards
 * every text change in the metadata TTL box to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.CheckPoint.ViewModel;


namespace JALLATIX.CU.CheckPoint.UI.BackupSetting
{
    /// <summary>
    /// CtrlBackupSettingRight.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlBackupSettingRight : BaseUserControl
    {

        public CtrlBackupSettingRightViewModel ViewModel
        {
            get
            {
                return DataContext as CtrlBackupSettingRightViewModel;
            }
        }
        public CtrlBackupSettingRight()
        {
            InitializeComponent();
            DataContext = new CtrlBackupSettingRightViewModel();
        }

        private void MetadataTTLTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every TextChanged, so it fires for each edit rather than once when focus
            // leaves the box.
            ViewModel.MetadataTTLChanged();
        }
    }
}
