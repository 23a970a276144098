namespace JALLATIX.CU.CheckPoint.ViewModel
{
	/// <summary>
	/// Message kinds for backup control property changes, right-click state and updates.
	/// </summary>
	public enum BackupMsgEnum
	{
		/// <summary>
		/// 备份控制属性发生改变
		/// </summary>
		BackupInfoChanged,
		/// <summary>
		/// 备份控制属性右键
		/// </summary>
		BackupInfoRightIsEnabled,
		/// <summary>
		/// 备份控制属性更新
		/// </summary>
		BackupInfoUpdate
	}
}
