/*
 * Window showing one vehicle's details. The constructor loads the given vehicle and domain into a
 * new VehicleDetailViewModel and subscribes to its close request. The close button and the view
 * model's request both call CleanUp before Close, and the Closed handler then calls CleanUp again.
 */
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Entity.DTO;
using System.Windows;

namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// WinVehicleDetailInfo.xaml 的交互逻辑
    /// </summary>
    public partial class WinVehicleDetailInfo : BaseWindow
    {
        public VehicleDetailViewModel ViewModel
        {
            get
            {
                return DataContext as VehicleDetailViewModel;
            }
        }

        public WinVehicleDetailInfo(VehicleListEntity vehicleInfo,DomainEntity domain)
            : base()
        {
            InitializeComponent();
            DataContext = new VehicleDetailViewModel();
            // SetVehicleDetailInfo runs before CloseVehicleInfoWin is subscribed, so a close
            // request raised during loading is not handled.
            ViewModel.SetVehicleDetailInfo(vehicleInfo, domain);
            ViewModel.CloseVehicleInfoWin += CloseVehicleInfoWin;
            Closed += WinVehicleDetailInfo_Closed;
        }

        /// <summary>
        /// 窗口被关闭时调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WinVehicleDetailInfo_Closed(object sender, System.EventArgs e)
        {
            ViewModel.CleanUp();
        }

        private void CloseVehicleInfoWin()
        {
            ViewModel.CleanUp();
            Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CleanUp();
            Close();
        }

    }
}
