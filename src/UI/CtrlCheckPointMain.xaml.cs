/*
 * Main checkpoint control, with two navigation tabs built in SetControls. The vehicle-info tab
 * gives its right pane only as a type. The backup-setting tab creates both panes at once and links
 * them, so the left pane can show loading on the right. The vehicle right pane is captured through
 * RightTypeCreated so that Dispose can release its view model. If that pane was never created,
 * Dispose does nothing.
 */
using System.Windows.Controls;
using JALLATIX.CU.CheckPoint.UI.BackupSetting;
using JALLATIX.CU.CheckPoint.ViewModel;
using System.Windows;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.ViewModel;

namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// CheckPointMain界面UI逻辑
    /// </summary>
    public partial class CtrlCheckPointMain : LeftRightMasterControl
    {
        private CheckPointViewModel mainViewModel = new CheckPointViewModel();
        private CtrlPassVehicleRight passVehicleRight;

        public CheckPointViewModel MainViewModel
        {
            get { return mainViewModel; }
        }



        public CtrlCheckPointMain()
        {
            InitializeComponent();
        }

        protected override void SetControls()
        {
            var vehicleInfoNavigation = new LeftRightNavigationInfo()
            {
                TabName = "VehicleInfoTab",
                RightControlType = typeof(CtrlPassVehicleRight),
            };
            // passVehicleRight stays null until the base control raises RightTypeCreated for this
            // tab.
            vehicleInfoNavigation.RightTypeCreated += k => passVehicleRight = k.RightControl as CtrlPassVehicleRight;
            base.AddNavigation(vehicleInfoNavigation);
            var backupSettingLeft = new CtrlBackupSettingLeft();
            var backupSettingRight = new CtrlBackupSettingRight();
            // Without this link, the left pane loads backup info with no loading indicator.
            backupSettingLeft.CtrlBackupSettingRight = backupSettingRight;
            base.AddNavigation(new LeftRightNavigationInfo()
            {
                TabName = "BackupSettingTab",
                LeftControl = backupSettingLeft,
                RightControl = backupSettingRight,
            });
        }

        public void Dispose()
        {
            if (passVehicleRight != null)
            {
                passVehicleRight.ViewModel.Dispose();
            }
        }

    }
}
