/*
 * Loads the backup settings of the camera selected in the tree, sends them to the right-hand pane
 * over the BackupMsgHandler messenger, and can copy those settings to many checked cameras at
 * once. The backupInfo field is the shared state: GetBackupInfo fills it, the BackupInfoUpdate
 * message replaces it after the right pane saves, and the copy and paste commands read it. Turning
 * copy mode on switches the tree into checkbox mode and stops selection changes from reloading
 * settings. Paste runs the batch save on a background task, then shows the results on the UI
 * thread and leaves copy mode.
 */
using JALLATIX.CU.CheckPointBusiness;
using JALLATIX.CU.Common;
using JALLATIX.CU.Common.UI;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    public class CtrlBackupSettingLeftViewModel : IVSViewModelBase
    {
        /// <summary>
        /// 设置备份信息界面树显示的设备列表
        /// </summary>
        private List<DomainEntity> AllDomains;

        /// <summary>
        /// This item is reloaded when copy mode is turned off and after a paste. It is cast to
        /// CameraTreeItemViewModel, so any other item type becomes null, which disables the right
        /// pane.
        /// </summary>
        public TreeItemBase BackSelectedSingleItem
        {
            get { return Get(() => BackSelectedSingleItem); }
            set { Set(() => BackSelectedSingleItem, value); }
        }

        /// <summary>
        /// The tree the copy and paste commands work on. It must be set before those commands run,
        /// because they dereference it.
        /// </summary>
        private CameraTreeSuiteViewModel viewModel;
        /// <summary>
        /// 数据源ViewModel
        /// </summary>
        public CameraTreeSuiteViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; }
        }

        /// <summary>
        /// 复制 checkbox绑定
        /// </summary>
        public bool CopyChBoxIsChecked
        {
            // While this is true, GetBackupInfo does nothing, so clicking around the tree does not
            // replace the settings being copied.
            get { return Get(() => CopyChBoxIsChecked); }
            set { Set(() => CopyChBoxIsChecked, value); }
        }

        /// <summary>
        /// 备份参数
        /// </summary>
        private MetadataInfoEntity backupInfo;

        private MetadataInfoEntity BackupInfo
        {
            get { return backupInfo; }
            set { backupInfo = value; }
        }
        /// <summary>
        /// 树选中状态发生变化
        /// </summary>
        public Action RaiseTreeChecked { get; set; }

        #region 命令

        public ICommand CopyBackupInfo { get; set; }
        public ICommand PasteBackupInfo { get; set; }

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CtrlBackupSettingLeftViewModel()
        {
            this.InitCommand();
            // Saving on the right pane replaces backupInfo through this subscription, so a later
            // copy uses the values that were just saved.
            BackupMsgHandler.Messenger.Subscribe(BackupMsgEnum.BackupInfoUpdate, new Action<MetadataInfoEntity>(UpdateBackupInfo));
        }
        #endregion

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            this.CopyBackupInfo = new DelegateCommand(CopyBackupInfoProcess, CanCopyBackupInfoProcess);
            this.PasteBackupInfo = new DelegateCommand(PasteBackupInfoProcess, CanPasteBackupInfoProcess);
        }

        /// <summary>
        /// 获取备份参数
        /// </summary>
        /// <param name="selectedItem">选中的项</param>
        public void GetBackupInfo(CameraTreeItemViewModel selectedItem)
        {
            //判断复制checkbox是否选中
            if (!CopyChBoxIsChecked)
            {
                // 判断传进来的方法参数是否为空
                if (null != selectedItem)
                {
                    BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoRightIsEnabled, true);
                }
                else
                {
                    // With no camera selected, the right pane is disabled, backupInfo is cleared
                    // (which also disables Copy), and an empty entity is sent so the right pane
                    // falls back to its defaults.
                    BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoRightIsEnabled, false);
                    backupInfo = null;
                    BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoChanged, new MetadataInfoEntity(), selectedItem);
                    return;
                }
                try
                {
                    //通过摄像机编号查询备份参数
                    backupInfo = MetadataBusiness.GetBackupInfo(selectedItem.CameraCode);
                }
                catch (Exception ex)
                {
                    LogService.Error(ex);
                    backupInfo = null;
                }
                //判断查询出来的结果是否为null
                backupInfo = backupInfo ?? new MetadataInfoEntity();
                backupInfo.CameraCode = selectedItem.CameraCode;          //摄像机编号
                //通知右侧备份设置界面发生了变化
                BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoChanged, backupInfo, selectedItem);
            }
        }

        /// <summary>
        /// 复制命令CanExcuted
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanCopyBackupInfoProcess(object obj)
        {
            // Copy is only possible once the settings of some camera have been loaded.
            return (null != backupInfo);
        }

        /// <summary>
        /// 复制命令Excuted
        /// </summary>
        private void CopyBackupInfoProcess()
        {
            // Copy mode on: the current camera is checked read-only as the source, and the right
            // pane is disabled so the settings being copied cannot be edited meanwhile.
            if (CopyChBoxIsChecked)
            {
                this.ViewModel.ShowCheckBox = true;
                this.ViewModel.ClearSelected();
                this.ViewModel.AddCheckReadOnlyCamera(((CameraTreeItemViewModel)ViewModel.SelectedSingleItem).CameraCode);
                BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoRightIsEnabled, false);
            }
            else
            {
                // Copy mode off: the tree goes back to single selection, and the settings of
                // BackSelectedSingleItem are reloaded into backupInfo and the right pane.
                this.ViewModel.ShowCheckBox = false;
                this.ViewModel.ClearCheckReadOnly();
                this.ViewModel.ClearSelected();
                BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoRightIsEnabled, true);
                GetBackupInfo(BackSelectedSingleItem as CameraTreeItemViewModel);
            }
            // Tells listeners that the tree's check state was rebuilt.
            if (this.RaiseTreeChecked != null)
            {
                this.RaiseTreeChecked();
            }
        }

        /// <summary>
        /// 判断是否可以粘贴
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanPasteBackupInfoProcess(object obj)
        {
            // Paste needs copy mode and at least one checked camera.
            return (CopyChBoxIsChecked && (null != ViewModel.SelectedCameras && ViewModel.SelectedCameraCount > 0));
        }


        /// <summary>
        /// 粘贴命令Excuted
        /// </summary>
        private void PasteBackupInfoProcess()
        {
            if (null == backupInfo)
            {
                return;
            }

            // The batch save runs off the UI thread. Every UI update it makes goes back through
            // Application.Current.Dispatcher.
            Task.Factory.StartNew(BatchMetadataInfoSaveProcess);
        }

        /// <summary>
        /// 修改右侧backupinfo信息
        /// </summary>
        /// <param name="newBackupInfo">新的右侧信息</param>
        private void UpdateBackupInfo(MetadataInfoEntity newBackupInfo)
        {
            backupInfo = newBackupInfo;
        }

        /// <summary>
        /// 批处理方式保存  
        /// </summary>
        private void BatchMetadataInfoSaveProcess()
        {
            try
            {
                // Starts at 1 and is passed by ref, so BatchSaveBackupInfo can overwrite it with
                // the real total. The value it ends with is shown as both the total and the
                // finished count.
                int totalSum = 1;
                int successSum = 0;
                int failedSum = 0;
                //保存
                List<ResultInfoEntity> result = MetadataBusiness.BatchSaveBackupInfo(new BatchMetadataInfoEntity
                {
                    IsSaveImage = backupInfo.IsSaveImage,
                    MetadataTTL = backupInfo.MetadataTTL,
                    GroupIDs = ViewModel.SelectedGroupIDList == null ? new List<string>() : ViewModel.SelectedGroupIDList.ToList(),
                    CameraCodes = ViewModel.SelectedCameras == null ? new List<string>() : ViewModel.SelectedCameras.Select(p => p.CameraCode).ToList(),
                }, ref totalSum);
  
                //处理返回的对象
                Dictionary<string, ResultInfoEntity> resDic = new Dictionary<string, ResultInfoEntity>();
                // Every returned entry counts as a failure, and only the first entry per camera is
                // kept. Example: total 5, with results for A, A and B, gives failedSum 2 and
                // successSum 3.
                if (result != null && result.Count > 0)
                {
                    foreach (var r in result)
                    {
                        if (!resDic.ContainsKey(r.CameraCode))
                        {
                            resDic.Add(r.CameraCode, r);
                        }
                    }
                }
                //进行界面操作
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BatchResultDetailViewModel viewModel = new BatchResultDetailViewModel();
                    WinBatchResultDetail win = new WinBatchResultDetail("MetadataCopyStatusWinTitle".FindResource(), ref viewModel);
                    win.Show();
                    viewModel.SetBatchResultTotalNum(totalSum);
                    viewModel.SetFinishedNum(totalSum);
                    failedSum = resDic.Count;
                    successSum = totalSum - failedSum;
                    viewModel.SetBatchResultStatistics(successSum, failedSum);
                    foreach (var r in resDic)
                    {
                        viewModel.ResultList.Add(new ResultDetailEntity()
                        {
                            ItemName = r.Value.CameraName,
                            IsSucceed = false,
                            ResultCode = r.Value.ResultCode
                        });
                    }


                    // The checkbox is cleared before GetBackupInfo is called; otherwise that
                    // method's copy-mode guard would skip the reload.
                    this.CopyChBoxIsChecked = false;
                    BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoRightIsEnabled, true);
                    GetBackupInfo(BackSelectedSingleItem as CameraTreeItemViewModel);
                    this.ViewModel.ShowCheckBox = false;
                    this.ViewModel.ClearCheckReadOnly();
                    this.ViewModel.ClearSelected();
                    if (this.RaiseTreeChecked != null)
                    {
                        this.RaiseTreeChecked();
                    }
                }));
            }
            catch (Exception ex)
            {
                // On error the message is shown on the UI thread, and copy mode stays on, so the
                // user can paste again.
                LogService.Error(ex);
                Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBoxDialog.ShowMessage(ex.Message, "Hint".FindResource(), true)));
            }         
        }
    }
}
