/*
 * Edits the metadata retention time in days and the image-saving choice for one camera. The values
 * arrive from the left pane through the BackupInfoChanged message, and the
 * BackupInfoRightIsEnabled message turns the form on or off. Saving goes through MetadataBusiness
 * and broadcasts BackupInfoUpdate, so the left pane's copy source stays current. The allowCheck
 * flag keeps the loading code from marking the form as changed. Save and Cancel are enabled only
 * while IsViewModelModified is true.
 */
using JALLATIX.CU.CheckPointBusiness;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.CommonBusiness.Device;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.DTO.Device;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Extensions;
using JALLATIX.EIVS.CoreService.Services;
using JALLATIX.EIVS.CoreService.Utils;
using System;
using System.Windows;
using System.Windows.Input;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    public class CtrlBackupSettingRightViewModel : IVSViewModelBase
    {
        #region 定义

        /// <summary>
        /// Used at construction and whenever a loaded entity has a TTL of 0.
        /// </summary>
        private const int DefaultMetadataTTL = 365;

        /// <summary>
        /// Kept false while SetBackupInfo writes properties, so loading values does not count as a
        /// user change.
        /// </summary>
        private bool allowCheck;

        #endregion

        #region 属性

        /// <summary>
        /// 异构相机保存时间
        /// </summary>
        [RangeValidation(1, 9999, false, "NUMBERIC_RANGE_SIZE", AttachDesc = "MetadataSaveTimeDesc")]
        public int MetadataTTL
        {
            // The 1–9999 range from the attribute is checked when saving through
            // IValidateView.GetValidationErrors.
            get { return Get(() => MetadataTTL); }
            set { Set(() => MetadataTTL, value); }
        }

        /// <summary>
        /// 是否保存图片
        /// </summary>
        public IsSaveImageEnum IsSaveImage
        {
            get { return Get(() => IsSaveImage); }
            set
            {
                // The change is compared before Set stores the new value, so assigning the same
                // value does not mark the form as modified.
                if (value != IsSaveImage)
                {
                    MetadataTTLChanged();
                }
                Set(() => IsSaveImage, value);
            }
        }

        /// <summary>
        /// 备份选项是否可用
        /// </summary>
        public bool RadioButtonIsEnabled
        {
            get { return Get(() => RadioButtonIsEnabled); }
            set
            { Set(() => RadioButtonIsEnabled, value); }
        }

        /// <summary>
        /// 备份属性是否可用
        /// </summary>
        public bool InfoGridIsEnabled
        {
            get { return Get(() => InfoGridIsEnabled); }
            set { Set(() => InfoGridIsEnabled, value); }
        }

        /// <summary>
        /// 备份设置界面应显示的配置信息
        /// </summary>
        public MetadataInfoEntity BackupInfoEntity
        {
            // The entity that was last loaded or saved. Cancel reloads from it, and Save takes the
            // camera code from it.
            get;
            set;
        }

        /// <summary> 
        /// 所选的基类
        /// </summary>
        private CameraTreeItemViewModel SelectedItem { get; set; }

        #endregion

        #region 命令

        public ICommand SaveBackupInfo { get; set; }        //保存命令

        public ICommand CancleBackupInfo { get; set; }      //取消命令

        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public CtrlBackupSettingRightViewModel()
        {
            this.MetadataTTL = DefaultMetadataTTL;

            this.InitCommand();
            // The left pane drives this pane only through these two messages.
            BackupMsgHandler.Messenger.Subscribe(
                BackupMsgEnum.BackupInfoChanged, new Action<MetadataInfoEntity, CameraTreeItemViewModel>(SetBackupInfo));
            BackupMsgHandler.Messenger.Subscribe(BackupMsgEnum.BackupInfoRightIsEnabled, new Action<bool>(SetBackupInfoRightIsEnabled));
        }
        #endregion

        #region 接口方法

        /// <summary>
        /// 设置备份信息
        /// </summary>
        /// <param name="backupInfo"></param>
        public void SetBackupInfo(MetadataInfoEntity backupInfo, CameraTreeItemViewModel selectedItem)
        {
            try
            {
                // If the camera's channel reports an image type above General, image saving may be
                // chosen. Otherwise the choice is forced to NotSave. If there is no item, no
                // device or no channel info, the enabled state is left unchanged.
                DeviceManageBusiness business = new DeviceManageBusiness();
                if (selectedItem != null && selectedItem.DeviceEntity != null)
                {
                    VideoChannelBasicInfo vinfo = business.GetVideoInChanInfo(selectedItem.DeviceEntity.DeviceCode, "");
                    
                    if (vinfo != null)
                    {
                        if (vinfo.IMGType > Convert.ToInt32(IntelligentAttrType.General))
                        {
                            this.RadioButtonIsEnabled = true;
                        }
                        else
                        {
                            this.IsSaveImage = IsSaveImageEnum.NotSave;
                            // The choice is also written into the entity, because IsSaveImage is
                            // set again from backupInfo further down and must stay NotSave.
                            backupInfo.IsSaveImage = Convert.ToInt32(IsSaveImageEnum.NotSave);
                            this.RadioButtonIsEnabled = false;
                        }
                    }
                }
            }
            catch (IVSException ex)
            {
                // The channel could not be read: the error is shown, and the selected camera's
                // setting is still loaded, so nothing is saved to the previous camera.
                MessageBoxDialog.ShowIVSException(ex);
            }

            allowCheck = false;
            this.BackupInfoEntity = backupInfo;
            this.SelectedItem = selectedItem;
            // A TTL of 0 means unset, so for example the empty entity sent when nothing is
            // selected shows 365.
            this.MetadataTTL = backupInfo.MetadataTTL == 0 ? DefaultMetadataTTL : backupInfo.MetadataTTL;
            // 0 maps to NotSave, and any other number maps to IsSave.
            this.IsSaveImage = backupInfo.IsSaveImage == 0 ? IsSaveImageEnum.NotSave : IsSaveImageEnum.IsSave;
            base.IsViewModelModified = false;

            allowCheck = true;
        }
        #endregion

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            this.SaveBackupInfo = new DelegateCommand(SaveBackupInfoProcess, CanSaveBackupInfoProcess);
            this.CancleBackupInfo = new DelegateCommand(CancleBackupInfoProcess, CanCancleBackupInfoProcess);
        }

        #region 取消

        /// <summary>
        /// 判断取消命令是否可执行
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanCancleBackupInfoProcess(object obj)
        {
            // Cancel only makes sense when there are unsaved edits.
            return IsViewModelModified;
        }

        /// <summary>
        /// 取消命令
        /// </summary>
        private void CancleBackupInfoProcess()
        {
            var isCanel = MessageBoxDialog.AskConfirmOrCancelQuestion(ResourcesService.FindLanguageResource("Msg.BackupSaveConfirm"), ResourcesService.FindLanguageResource("Hint"));
            if (!isCanel) return;
            // Reloads the last loaded or saved entity and reruns the channel check for the same
            // camera, which discards the edits.
            SetBackupInfo(BackupInfoEntity, SelectedItem);
        }

        #endregion

        #region 保存

        /// <summary>
        /// 保存命令 可执行方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanSaveBackupInfoProcess(object obj)
        {
            return IsViewModelModified;
        }

        /// <summary>
        /// 保存信息
        /// </summary>
        private void SaveBackupInfoProcess()
        {
            // Returns when validation errors exist, for example a TTL of 0 or 10000.
            if (IValidateView.GetValidationErrors(false))
            {
                return;
            }
            // A new entity is built so that BackupInfoEntity stays unchanged if the save throws.
            var newBackupInfo = new MetadataInfoEntity()
            {
                CameraCode = BackupInfoEntity.CameraCode,
                MetadataTTL = this.MetadataTTL,
                IsSaveImage = (int)this.IsSaveImage
            };
            try
            {
                //调用业务层保存接口     
                MetadataBusiness.SaveBackupInfo(newBackupInfo);
                // After success this becomes the state that Cancel restores, and the broadcast
                // updates the left pane's copy source.
                this.BackupInfoEntity = newBackupInfo;
                base.IsViewModelModified = false;
                PopMsgUtils.ShowPopInfoMsg(ResourcesService.FindLanguageResource("SaveSuccess"));
                BackupMsgHandler.Messenger.NotifyAll(BackupMsgEnum.BackupInfoUpdate, newBackupInfo);
            }
            catch (IVSException ex)
            {
                MessageBoxDialog.ShowIVSException(ex);
                LogService.Error(ex);
            }
            catch (Exception ex)
            {
                // Other errors are shown as well; the form stays marked as changed so the user can
                // retry.
                MessageBoxDialog.ShowMessage(ex.Message, ResourcesService.FindLanguageResource("Hint"), true);
                LogService.Error(ex);
            }
        }

        /// <summary>
        /// 能否编辑右侧
        /// </summary>
        /// <param name="isEnabled"></param>
        private void SetBackupInfoRightIsEnabled(bool isEnabled)
        {
            // The left pane sends false when nothing is selected or while copy mode is on.
            InfoGridIsEnabled = isEnabled;
        }
        #endregion

        /// <summary>
        /// MetadataTTLChanged
        /// </summary>
        public void MetadataTTLChanged()
        {
            // Marks the form as changed only outside of SetBackupInfo's loading phase.
            if (allowCheck)
                IsViewModelModified = true;
        }
    }
}
