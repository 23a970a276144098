/*
 * Right pane of the vehicle-info tab. It creates its PassVehicleViewModel, keeps it in a field and
 * sets it as DataContext. Each pager page change is passed on to the view model together with the
 * vehicle grid.
 */
using System.Windows;
using System.Windows.Controls;
using JALLATIX.CU.CheckPoint.ViewModel;
using DevExpress.Xpf.Grid;
using JALLATIX.CU.Common.UI;
using DevExpress.Xpf.Editors.Settings;

namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// CtrlPassVehicleRight.xaml 的交互逻辑
    /// </summary>
    public partial class CtrlPassVehicleRight : BaseUserControl
    {
        private PassVehicleViewModel passVehicleViewModel;


        public CtrlPassVehicleRight()
        {
            InitializeComponent();
            this.passVehicleViewModel = new PassVehicleViewModel();
            this.DataContext = this.passVehicleViewModel;
        }

        public PassVehicleViewModel ViewModel
        {
            get { return passVehicleViewModel; }
        }


        private void pagerControl_PageChanged(object sender, RoutedPropertyChangedEventArgs<uint> e)
        {
            // Reads DataContext rather than the field, so if DataContext is replaced by another
            // type, page changes are ignored.
            PassVehicleViewModel pvvm = this.DataContext as PassVehicleViewModel;
            if (pvvm != null)
            {
                pvvm.PageChanged(e.NewValue, this.dgVehicleInfoList);
            }
        }
    }
}
