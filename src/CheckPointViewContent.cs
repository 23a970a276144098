/*
 * Wraps the checkpoint main control as a desktop view content. The constructor merges two language
 * resource sets and then creates the CtrlCheckPointMain control, which Control hands to the host
 * for display. MainViewModel and Dispose both cast the stored control back to CtrlCheckPointMain,
 * so they depend on the constructor having created it.
 */
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.Framework.Gui.Interface;
using System.Windows;
using JALLATIX.CU.CheckPoint.UI;
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.CU.CheckPoint.UI.BackupSetting;

namespace JALLATIX.CU.CheckPoint
{
    /// <summary>
    /// 卡口视图内容
    /// 通过CheckPointViewContent视图内容对象与CtrlCheckPointMain类库进行绑定
    /// 实例化CtrlCheckPointMain对象
    /// </summary>
    public class CheckPointViewContent : ViewContentBase
    {

        private bool isonprimaryscreen = true;
        private object ctrl;
        private string scenarioid = "1-1-4";


        public CheckPointViewContent()
          : base()
        {
            // Both language sets are merged before CtrlCheckPointMain is built, so they are
            // already in place while that control initializes.
            ResourcesService.MergeLanguageByAddInNames("CUCheckPoint", false);
            ResourcesService.MergeLanguageByAddInNames("CUBackupManagement", false);
            ctrl = new CtrlCheckPointMain();

            ViewName = "CheckPointViewContent";
            TitleText = "CheckPointTitle";
        }

        public CheckPointViewModel MainViewModel
        {
            get
            {
                // The cast succeeds because the constructor always stores a CtrlCheckPointMain in
                // ctrl.
                return ((CtrlCheckPointMain)ctrl).MainViewModel;
            }
        }

        public override object Control
        {
            get
            {
                //返回CtrlCheckPointMain对象控件，用于显示
                return ctrl;
            }
        }

        public string ScenarioId
        {
            get
            {
                return scenarioid;
            }
            set
            {
                scenarioid = value;
            }
        }

        public void AutoRecovery(string scenarioid)
        {

        }

        public void SaveScenario()
        {

        }


        /// <summary>
        /// 关闭视图内容，销毁各种资源
        /// 当关闭视图内容时调用此方法
        /// </summary>
        public override void Dispose()
        {
            ((CtrlCheckPointMain)ctrl).Dispose();
            // The log entry is written only after the main control's Dispose has returned.
            LogService.Info("CheckPoint Dispose...");
        }
    }




}
