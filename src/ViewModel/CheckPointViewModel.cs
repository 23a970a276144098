/*
 * Defines a view model on the shared IVSViewModelBase, exposing an internal PageChanged entry that
 * receives a page number and element.
 */
using System.Windows;
using System.Windows.Controls;

using JALLATIX.CU.Common.ViewModel;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    public class CheckPointViewModel : IVSViewModelBase
    {
        #region Commands
        #endregion

        public CheckPointViewModel()
        {
        }


        internal void PageChanged(uint pageNo, FrameworkElement element)
        {
        }
    }
}
