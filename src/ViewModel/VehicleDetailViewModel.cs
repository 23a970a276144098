/*
 * Shows one passing vehicle's details and fetches its scene picture. SetVehicleDetailInfo stores
 * the vehicle and its domain code, then builds a local JPEG path under a download folder and sends
 * an XML request to PassVehicleBusiness to fetch the picture to that path. The domain code kept
 * here is later handed to the record search behind the play command. The three media commands are
 * enabled by the logged-in user's operation codes. CleanUp deletes the whole download folder.
 * VehicleItemViewModel wraps a vehicle together with its list for a checkable item.
 */
using System;
using System.Windows.Input;
using JALLATIX.CU.Common.Utils;
using JALLATIX.CU.Common.ViewModel;
using JALLATIX.CU.Entity.DTO;
using System.IO;
using ICSharpCode.Core;
using ICommand = System.Windows.Input.ICommand;
using JALLATIX.CU.CheckPointBusiness;
using JALLATIX.CU.Entity.Enums.User;
using JALLATIX.EIVS.CoreService;
using JALLATIX.EIVS.CoreService.Exceptions;
using System.Collections.Generic;


namespace JALLATIX.CU.CheckPoint.ViewModel
{
	/// <summary>
	/// 车辆详细信息ViewModel
	/// </summary>
	public class VehicleDetailViewModel : TreeItemViewModelBase
	{
		#region Fileds

		// 下载路径
		public String VehicleDownLoadPath;
		/// <summary>
		/// Full path of the picture most recently requested by SetSelectVehiclePicture; it is also
		/// the value given to ImageUri.
		/// </summary>
		public String VehiclePicFilePath;

		// 车辆经过信息业务类
		private PassVehicleBusiness passVehicleBusiness;

		// 域编码
		private string domainCode;
		#endregion

		#region Properties

		/// <summary>
		/// Father Business Object
		/// </summary>
		public VehicleListEntity VehicleInfo
		{
			get { return Get(() => VehicleInfo); }
			set { Set(() => VehicleInfo, value); }
		}

		/// <summary>
		/// 关闭窗体动作（回调）
		/// </summary>
		public Action CloseVehicleInfoWin;

		/// <summary>
		/// 对话框结果
		/// </summary>
		public Boolean? DialogResult 
		{
			get { return Get(() => DialogResult); }
			set { Set(() => DialogResult, value); }
		}

		public String ImageUri
		{
			get { return Get(() => ImageUri); }
			set { Set(() => ImageUri, value); }
		}
		#endregion

		#region Command

		public ICommand PlayMoviesCommand { get; set; }
		public ICommand BroadcastLiveCommand { get; set; }
		public ICommand OrientateMapCommand { get; set; }
		public ICommand HelpCommand { get; set; }
		#endregion

		#region Constructer

		public  VehicleDetailViewModel()
		{
			// Only HelpCommand has no can-execute check; the other three depend on the user's
			// operation codes.
			PlayMoviesCommand = new DelegateCommand(PlayMovies,CanPlayLive);
			BroadcastLiveCommand = new DelegateCommand(BroadcastLive,CanBroadcastLive);
			OrientateMapCommand = new DelegateCommand(OrientateMap, CanOrientateMap);
			HelpCommand = new DelegateCommand(Help, null);

			// 构造车辆经过信息业务类对象
			passVehicleBusiness = new PassVehicleBusiness();
			
			// 准备图片下载目录
			var appPath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).FullName).FullName;
			// BaseDirectory normally ends with a separator, so the first GetParent only strips it
			// and the second climbs one folder: C:\App\bin\ gives C:\App\VehicleDownLoadFile.
			VehicleDownLoadPath = Path.Combine(appPath, "VehicleDownLoadFile");
		}

		#endregion

		#region Methods

		/// <summary>
		/// 设置车辆详细信息
		/// </summary>
		/// <param name="vehicleInfo">车辆信息</param>
		/// <param name="domain">域对象</param>
		public void SetVehicleDetailInfo(VehicleListEntity vehicleInfo, DomainEntity domain)
		{ 
			VehicleInfo = vehicleInfo;
			// The domain must not be null. The code stored here is reused later by PlayMovies.
			domainCode = domain.DomainCode;
			SetSelectVehiclePicture(vehicleInfo, domainCode);
		}

		// 播放录像
		private void PlayMovies()
		{
			// Relies on SetVehicleDetailInfo having run first; otherwise VehicleInfo and
			// domainCode are still null.
			new RecordSearchViewModel(VehicleInfo, domainCode).RunSearch();
		}

		// 广播直播
		private void BroadcastLive() { }

		// 定位地图
		private void OrientateMap(){}

		// 帮助
		private void Help(){}

		#region 设置播放按钮是否可用

		public bool CanPlayLive(object o)
		{
			if (CanUsePlayer())
			{
				// CanUsePlayer currently returns true, so the user's operation codes alone decide
				// whether playback is enabled.
				if (SingletonObj.LoginUserOperationCode.Exists(op => op == RoleOperationCode.ViewRealVideoCode))
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public bool CanBroadcastLive(object o)
		{
			if (CanUsePlayer())
			{
				if (SingletonObj.LoginUserOperationCode.Exists(op => op == RoleOperationCode.ViewRealPlayCode))
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public bool CanOrientateMap(object o)
		{
			if (CanUsePlayer())
			{
				// Either of the two map codes is enough.
				if (SingletonObj.LoginUserOperationCode.Exists(op => op == RoleOperationCode.ViewMapCode || op == RoleOperationCode.ViewLocationMapCode))
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public bool CanUsePlayer()
		{
			return true;
		}

		#endregion

		#region Picturebox

		/// <summary>
		/// Set slected vehicle picture
		/// </summary>
		/// <param name="vehicleInfo"></param>
		/// <param name="domainCode"></param>
		public void SetSelectVehiclePicture(VehicleListEntity vehicleInfo, string domainCode)
		{
			// Cleared first so that the previous vehicle's picture is not left showing when the
			// method returns early.
			ImageUri = null;
			// This read is outside the try block, so a null PictureIDList throws to the caller.
			string scenePicId = vehicleInfo.PictureIDList.ScenePicID;
			string nvrCode = vehicleInfo.NvrCode;
			if (String.IsNullOrEmpty(scenePicId))
			{
				LogService.Error("Selected Vehicle Picture has no ScenePicID");
				return;
			}
			LogService.DebugFormatted("ScenePicID of Selected Vehicle is {0}", new object[] { scenePicId });
			// 准备图片下载目录
			if (ValidatePath() == false)
			{
				return;
			}

			try
			{
				// 1. 设置图片显示路径
				VehiclePicFilePath = VehicleDownLoadPath + string.Format(@"\{0}_{1}.jpg", nvrCode, scenePicId);
				ImageUri = VehiclePicFilePath;

				// 2. 发送图片下载请求
				var str =
					String.Format(
						"<Content><DomainCode>{0}</DomainCode><NvrCode>{1}</NvrCode><ImgPath>{2}</ImgPath><FileID>{3}</FileID><SnapTime>{4}</SnapTime></Content>",
						domainCode, nvrCode, System.Security.SecurityElement.Escape(VehiclePicFilePath), scenePicId, vehicleInfo.SnapTime);
				// The request carries the local target path as ImgPath, escaped for the XML; the
				// other values are inserted as they are.
				passVehicleBusiness.GetVehiclePicture(str);
			}
			catch (IVSException ex)
			{
				// IVSException is caught before the general handler and is logged as the exception
				// object.
				LoggingService.Error(ex);
			}
			catch (Exception e)
			{
				LoggingService.Error(e.Message + e.StackTrace);
			}
		}

		/// <summary>
		/// 验证下载路径是否可用
		/// </summary>
		/// <returns></returns>
		bool ValidatePath()
		{
			if (!CreatePath(VehicleDownLoadPath))
			{
				LogService.Error("[VehicleDetailViewModel:ValidatePath]VehicleDownLoadPath created fail!.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// 创建输出路径
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		bool CreatePath(String path)
		{
			// The folder is created on demand, so after CleanUp has deleted it, the next picture
			// request recreates it.
			if (Directory.Exists(path))
			{
				LogService.Info(string.Format(@"[VehicleDetailViewModel:CreatePath]Path is exist:[{0}].",path));
				return true;
			}
			LogService.Info(string.Format(@"[VehicleDetailViewModel:CreatePath]Path isn't exist, creating:[{0}].", path));
			try
			{
				// A relative path makes this constructor throw, and the catch then returns false,
				// so only absolute paths get created.
				var uri = new Uri(path, UriKind.Absolute);
				Directory.CreateDirectory(path);
				// Checks that the folder really exists instead of assuming creation succeeded.
				return Directory.Exists(path);
			}
			catch (Exception e)
			{
				LogService.Error(string.Format("[VehicleDetailViewModel:CreatePath]Exception[{0}].",e.Message));
				return false;
			}
		}
		#endregion
		#endregion

		public override string DisplayText { get; set; }

		/// <summary>
		/// 清理下载文件夹
		/// </summary>
		public void CleanUp()
		{
			if (!Directory.Exists(VehicleDownLoadPath))
			{
				LogService.Error(string.Format("[VehicleDetailViewModel:CleanUp]Path is not exist:[{0}].", VehicleDownLoadPath));
				return;
			}
			try
			{
				// The recursive delete removes every downloaded picture. A failure, such as a file
				// still in use, is only logged.
				Directory.Delete(VehicleDownLoadPath, true);
			}
			catch (Exception e)
			{
				LogService.Error(e);
			}
		}
	}

	/// <summary>
	/// List item for one vehicle that also carries the list it belongs to.
	/// </summary>
	public class VehicleItemViewModel : ItemViewModelBase
	{
		#region Property

		/// <summary>
		/// Father Business Object
		/// </summary>
		public VehicleListEntity VehicleInfo
		{
			get { return Get(() => VehicleInfo); }
			set { Set(() => VehicleInfo, value); }
		}
		/// <summary>
		/// 车辆列表
		/// </summary>
		public List<VehicleListEntity> VehicleInfoList
		{
			get { return Get(() => VehicleInfoList); }
			set { Set(() => VehicleInfoList, value); }
		}
		#endregion

		public VehicleItemViewModel(VehicleListEntity vehicle, List<VehicleListEntity> vehicleList)
		{
			VehicleInfo = vehicle;
			VehicleInfoList = vehicleList;
			// Items always start unchecked.
			IsChecked = false;
		}
	}
}
