/*
 * Gives the backup-setting code a messenger keyed by BackupMsgEnum, fetched from
 * IVSMessageSingletonManager on every Messenger access.
 */
using JALLATIX.EIVS.CoreService;

namespace JALLATIX.CU.CheckPoint.ViewModel
{
    /// <summary>
    /// 用于备份设置消息传送的handler（收发器）
    /// </summary>
    public class BackupMsgHandler
    {
        public static BackupMessenger Messenger
        {
            get
            {
                return IVSMessageSingletonManager.GetInstance<BackupMessenger>();
            }
        }
    }

    /// <summary>
    /// 用于备份设置的消息发送
    /// </summary>
    public class BackupMessenger : IVSMessenger<BackupMsgEnum>
    {

    }
}
