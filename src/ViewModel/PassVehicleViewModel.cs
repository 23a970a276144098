/*
 * Drives a passing-vehicle search screen: form values are turned into a query, results are paged
 * into a list of row view models, and checked rows or a whole time range can be exported to CSV
 * files with pictures, or opened as recorded video around each snap time. GetCondition builds a
 * QueryCondition of field/operator/value entries from SearchEntity, StartTime, EndTime and
 * SelectedDomain, choosing field names by their position in the Field list. Search stores that
 * condition in CurrentCondition and loads page 1, while PageChanged rebuilds it and fetches
 * another page on a background task. The isExporting flag is shared by the search and export
 * commands and disables all three while an export runs. ExportAll cuts the time range into day
 * slices and rewrites the time fields of CurrentCondition before each slice's paged fetch.
 */
namespace JALLATIX.CU.CheckPoint.ViewModel
{
    using JALLATIX.CU.CheckPoint.UI;
    using static JALLATIX.CU.CheckPoint.UI.PassVehicleExport;
    using JALLATIX.CU.CheckPointBusiness;
    using JALLATIX.CU.Common.UI;
    using JALLATIX.CU.Common.Utils;
    using JALLATIX.CU.Common.ViewModel;
    using JALLATIX.CU.CommonBusiness;
    using JALLATIX.CU.CommonBusiness.Device;
    using JALLATIX.CU.CommonBusiness.PlayerBusiness;
    using JALLATIX.CU.Entity.DTO;
    using JALLATIX.CU.Entity.Enums;
    using JALLATIX.CU.Entity.Enums.CheckPoint;
    using JALLATIX.CU.Entity.Message;
    using JALLATIX.EIVS.CoreService;
    using JALLATIX.EIVS.CoreService.Exceptions;
    using JALLATIX.EIVS.CoreService.Extensions;
    using JALLATIX.EIVS.CoreService.Utils;
    using JALLATIX.EIVS.Framework;
    using JALLATIX.EIVS.Framework.Gui.Interface;
    using ICSharpCode.Core;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using ICommand = System.Windows.Input.ICommand;

    public class PassVehicleViewModel : IVSViewModelBase
    {
        /// <summary>
        /// Rows per page. Page n covers the 1-based, inclusive item range (n-1)*30+1 to n*30, so
        /// page 3 is items 61 to 90. The same size is used for page counts, item counts and export
        /// paging.
        /// </summary>
        private const uint PAGESIZE = 30;
        /// <summary>
        /// Read only by the constructor, which uses it to fetch the domain list.
        /// </summary>
        private readonly DeviceManageBusiness deviceManageBusiness = new DeviceManageBusiness();
        /// <summary>
        /// Step size PageChanged uses for intermediate loads on a long jump. A move of 24 pages
        /// gives 24/10 = 2 intermediate loads before the target page.
        /// </summary>
        private const uint MAXPAGENUM = 10;
        /// <summary>
        /// Pages per CSV part in the full export: 200 pages of 30 rows make at most 6000 rows in
        /// each part file.
        /// </summary>
        private const uint MAXFILEPAGESIZE = 200;
        /// <summary>
        /// Query field names, chosen by index in the Set* methods and in LoadOneDayPassVehicle.
        /// Index 12 and 13 are the time bounds that SetField replaces per day slice, so reordering
        /// or inserting entries changes which field every setter writes.
        /// </summary>
        private List<string> Field = new List<string> { "SnapPlace", "Direction", "PlateLicense", "HandleFlage", "PlateColor", "VehicleType", "VehicleColor", "PlateType", "LaneChannel", "CustomIllegalType", "VehicleSpeedMin", "VehicleSpeedMax", "StartTime", "EndTime", "DomainCode", "PicAttr" };
        private PassVehicleBusiness passVehicleBusiness;
        /// <summary>
        /// Holds the last task started by PageChanged. Dispose cancels only when this has been set
        /// at least once.
        /// </summary>
        private Task searchTask;
        /// <summary>
        /// Read by CanSearch and CanExport. Changing it raises no notification, so the export paths
        /// call CommandManager.InvalidateRequerySuggested to make the buttons re-check it.
        /// </summary>
        private bool isExporting;
        /// <summary>
        /// One source for the view model's whole life. After Dispose cancels it, it is not
        /// replaced, and Task.Factory.StartNew with an already cancelled token does not run the
        /// delegate.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        public DateTime StartTime
        {
            get
            {
                return this.Get(() => this.StartTime);
            }

            set
            {
                this.Set(() => this.StartTime, value);
                // When the value lands exactly on today's midnight, one millisecond is added. The
                // nested assignment re-enters this setter, but the value no longer equals
                // midnight, so it stops after one step.
                if (this.StartTime == DateTime.Now.Date)
                {
                    this.StartTime = this.StartTime.AddMilliseconds(1);
                }
            }
        }

        public DateTime EndTime
        {
            get
            {
                return this.Get(() => this.EndTime);
            }

            set
            {
                this.Set(() => this.EndTime, value);
                // Same midnight step as StartTime: today 00:00:00.000 becomes 00:00:00.001. The
                // yyyyMMddHHmmss text used in queries has no milliseconds, so the value sent is
                // unchanged.
                if (this.EndTime == DateTime.Now.Date)
                {
                    this.EndTime = this.EndTime.AddMilliseconds(1);
                }
            }
        }

        public string MinSpeed
        {
            get
            {
                return this.Get(() => this.MinSpeed);
            }

            set
            {
                this.Set(() => this.MinSpeed, value);
            }
        }

        public string MaxSpeed
        {
            get
            {
                return this.Get(() => this.MaxSpeed);
            }

            set
            {
                this.Set(() => this.MaxSpeed, value);
            }
        }

        public string SelectedIllegalType
        {
            get
            {
                return this.Get(() => this.SelectedIllegalType);
            }

            set
            {
                this.Set(() => this.SelectedIllegalType, value);
            }
        }

        public EnumDataSource<IllegalTypeEnum> IllegalTypeList
        {
            get
            {
                return this.Get(() => this.IllegalTypeList);
            }

            set
            {
                this.Set(() => this.IllegalTypeList, value);
            }
        }

        public string LaneNumber
        {
            get
            {
                return this.Get(() => this.LaneNumber);
            }

            set
            {
                this.Set(() => this.LaneNumber, value);
            }
        }

        public string SelectedPlateType
        {
            get
            {
                return this.Get(() => this.SelectedPlateType);
            }

            set
            {
                this.Set(() => this.SelectedPlateType, value);
            }
        }

        public EnumDataSource<PlateTypeEnum> PlateTypeList
        {
            get
            {
                return this.Get(() => this.PlateTypeList);
            }

            set
            {
                this.Set(() => this.PlateTypeList, value);
            }
        }

        public string SelectedVehicleColor
        {
            get
            {
                return this.Get(() => this.SelectedVehicleColor);
            }

            set
            {
                this.Set(() => this.SelectedVehicleColor, value);
            }
        }

        public EnumDataSource<VehicleColorEnum> VehicleColorList
        {
            get
            {
                return this.Get(() => this.VehicleColorList);
            }

            set
            {
                this.Set(() => this.VehicleColorList, value);
            }
        }

        public string SelectedVehicleType
        {
            get
            {
                return this.Get(() => this.SelectedVehicleType);
            }

            set
            {
                this.Set(() => this.SelectedVehicleType, value);
            }
        }

        public EnumDataSource<VehicleTypeEnum> VehicleTypeList
        {
            get
            {
                return this.Get(() => this.VehicleTypeList);
            }

            set
            {
                this.Set(() => this.VehicleTypeList, value);
            }
        }

        public string SelectedPlateColor
        {
            get
            {
                return this.Get(() => this.SelectedPlateColor);
            }

            set
            {
                this.Set(() => this.SelectedPlateColor, value);
            }
        }

        public EnumDataSource<PlateColorEnum> PlateColorList
        {
            get
            {
                return this.Get(() => this.PlateColorList);
            }

            set
            {
                this.Set(() => this.PlateColorList, value);
            }
        }

        public string SelectedHandleFlage
        {
            get
            {
                return this.Get(() => this.SelectedHandleFlage);
            }

            set
            {
                // A value equal to the full type name of CheckPointGenericViewModel is dropped and
                // the previous selection kept. Any other value is stored.
                if (value == typeof(CheckPointGenericViewModel).ToString())
                {
                    return;
                }
                this.Set(() => this.SelectedHandleFlage, value);
            }
        }

        public EnumDataSource<VehicleStatusEnum> HandleFlageList
        {
            get
            {
                return this.Get(() => this.HandleFlageList);
            }

            set
            {
                this.Set(() => this.HandleFlageList, value);
            }
        }

        public EnumDataSource<PicAttrEnum> PicAttrList
        {
            get
            {
                return this.Get(() => this.PicAttrList);
            }

            set
            {
                this.Set(() => this.PicAttrList, value);
            }
        }

        public string PlateLicense
        {
            get
            {
                return this.Get(() => this.PlateLicense);
            }

            set
            {
                this.Set(() => this.PlateLicense, value);
            }
        }

        public string SelectedDriveDirect
        {
            get
            {
                return this.Get(() => this.SelectedDriveDirect);
            }

            set
            {
                // Same filter as SelectedHandleFlage: the type-name string of
                // CheckPointGenericViewModel is ignored here too.
                if (value == typeof(CheckPointGenericViewModel).ToString())
                {
                    return;
                }
                this.Set(() => this.SelectedDriveDirect, value);
            }
        }

        public EnumDataSource<DirectionTypeEnum> DriveDirectList
        {
            get
            {
                return this.Get(() => this.DriveDirectList);
            }

            set
            {
                this.Set(() => this.DriveDirectList, value);
            }
        }

        public string CaptureLocation
        {
            get
            {
                return this.Get(() => this.CaptureLocation);
            }

            set
            {
                this.Set(() => this.CaptureLocation, value);
            }
        }

        /// <summary>
        /// Row passed to the detail window by ShowVehicleDetailInfo. PageChanged sets it back to
        /// null after each page it loads.
        /// </summary>
        public VehicleItemViewModel SelectedVehicleInfoItem
        {
            get
            {
                return this.Get(() => this.SelectedVehicleInfoItem);
            }

            set
            {
                this.Set(() => this.SelectedVehicleInfoItem, value);
            }
        }

        /// <summary>
        /// Rows of the page on screen. SearchPassVehicleCallback only changes it through the
        /// application dispatcher, because that callback can run on PageChanged's worker task.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<VehicleItemViewModel> VehicleInfoList
        {
            get
            {
                return this.Get(() => this.VehicleInfoList);
            }

            set
            {
                this.Set(() => this.VehicleInfoList, value);
            }
        }

        /// <summary>
        /// Condition of the last Search or full export. SetPageInfo copies it into each new
        /// PageInfo. LoadOneDayPassVehicle rewrites its time fields, so after ExportAll it holds
        /// the times of the last slice processed.
        /// </summary>
        private QueryCondition CurrentCondition { get; set; }

        public bool IsExportEnabled
        {
            get
            {
                return this.Get(() => this.IsExportEnabled);
            }

            set
            {
                this.Set(() => this.IsExportEnabled, value);
            }
        }

        /// <summary>
        /// Form-bound values replaced as a whole by ResetSearchInfo. GetCondition reads every
        /// filter from here except the time bounds, which come from the StartTime and EndTime
        /// properties.
        /// </summary>
        public VehicleSearchEntity SearchEntity
        {
            get
            {
                return this.Get(() => this.SearchEntity);
            }

            set
            {
                this.Set(() => this.SearchEntity, value);
            }
        }

        public List<DomainEntity> DomainList
        {
            get
            {
                return this.Get(() => this.DomainList);
            }

            set
            {
                this.Set(() => this.DomainList, value);
            }
        }

        /// <summary>
        /// Supplies the domain code to the query condition, to the picture request XML and to the
        /// camera code in PlayRecord. The constructor sets it to the first domain when one exists.
        /// </summary>
        public DomainEntity SelectedDomain
        {
            get
            {
                return this.Get(() => this.SelectedDomain);
            }

            set
            {
                this.Set(() => this.SelectedDomain, value);
            }
        }

        /// <summary>
        /// Select-all state. Click pushes it onto every row; SingleCheck and SingleUnCheck derive
        /// it back from the rows.
        /// </summary>
        public bool IsCheckAll
        {
            get
            {
                return this.Get(() => this.IsCheckAll);
            }

            set
            {
                this.Set(() => this.IsCheckAll, value);
            }
        }

        public uint CurrentItemNo
        {
            get
            {
                return this.Get(() => this.CurrentItemNo);
            }

            set
            {
                this.Set(() => this.CurrentItemNo, value);
            }
        }

        public uint CurrentPageNo
        {
            get
            {
                return this.Get(() => this.CurrentPageNo);
            }

            set
            {
                // CurrentItemNo becomes the number of rows on this page and relies on TotleItemNo
                // already being set. With 65 items (3 pages), page 3 gives 65 - 2*30 = 5, pages 1
                // and 2 give 30, and zero pages gives 0.
                this.Set(() => this.CurrentPageNo, value);
                if (this.TotlePageNo == 0)
                {
                    this.CurrentItemNo = 0;
                }
                else if (this.CurrentPageNo == this.TotlePageNo)
                {
                    this.CurrentItemNo = this.TotleItemNo - ((this.CurrentPageNo - 1) * PAGESIZE);
                }
                else if (this.TotlePageNo == 0)
                {
                    this.CurrentItemNo = 0;
                }
                else
                {
                    this.CurrentItemNo = PAGESIZE;
                }
            }
        }

        public uint TotleItemNo
        {
            get
            {
                return this.Get(() => this.TotleItemNo);
            }

            set
            {
                this.Set(() => this.TotleItemNo, value);
                // Ceiling division. 65 gives 65 % 30 = 5, so 65/30 + 1 = 3 pages; 60 gives exactly
                // 2; 0 gives 0. This setter does not touch CurrentItemNo; CurrentPageNo must be
                // set afterwards to refresh it.
                this.TotlePageNo = (this.TotleItemNo % PAGESIZE) == 0 ? (this.TotleItemNo / PAGESIZE) : ((this.TotleItemNo / PAGESIZE) + 1);
            }
        }

        public uint TotlePageNo
        {
            get
            {
                return this.Get(() => this.TotlePageNo);
            }

            set
            {
                this.Set(() => this.TotlePageNo, value);
            }
        }

        public ICommand BroadcastLiveCommand { get; set; }

        public ICommand ExportCommand { get; set; }

        public ICommand ExportAllCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        public ICommand ResetCommand { get; set; }

        public ICommand ShowVehicleDetailInfoCommand { get; set; }

        public ICommand SingleCheckCommand { get; set; }

        public ICommand SingleUnCheckCommand { get; set; }

        public ICommand ClickCommand { get; set; }

        public ICommand PlayRecordCommand { get; set; }

        /// <summary>
        /// Export and ExportAll queue their file work here through AddTask and reset isExporting
        /// inside those queued actions.
        /// </summary>
        private TaskDispatcher taskDispatcher = new TaskDispatcher();

        public PassVehicleViewModel()
        {
            // Domains are fetched synchronously while constructing. With an empty list
            // SelectedDomain stays null, and SetDomainCode then sends no domain field.
            this.DomainList = this.deviceManageBusiness.GetDomainInfoList().ToList();
            if (this.DomainList.Count > 0)
            {
                this.SelectedDomain = this.DomainList[0];
            }

            this.VehicleInfoList = new ObservableCollection<VehicleItemViewModel>();
            this.IsCheckAll = false;
            this.IllegalTypeList = new EnumDataSource<IllegalTypeEnum>();
            this.PlateTypeList = new EnumDataSource<PlateTypeEnum>();
            this.VehicleColorList = new EnumDataSource<VehicleColorEnum>();
            this.VehicleTypeList = new EnumDataSource<VehicleTypeEnum>();
            this.PlateColorList = new EnumDataSource<PlateColorEnum>();
            this.HandleFlageList = new EnumDataSource<VehicleStatusEnum>();
            this.DriveDirectList = new EnumDataSource<DirectionTypeEnum>();
            this.DriveDirectList = new EnumDataSource<DirectionTypeEnum>();
            this.PicAttrList = new EnumDataSource<PicAttrEnum>();
            this.passVehicleBusiness = new PassVehicleBusiness();
            // The times are set before ResetSearchInfo because the new search entity copies their
            // formatted text. The default window is the 24 hours before construction.
            this.StartTime = DateTime.Now.AddDays(-1);
            this.EndTime = DateTime.Now;
            // TotleItemNo is set before CurrentPageNo, so the page setter computes CurrentItemNo
            // from zero pages and gets 0.
            this.TotleItemNo = 0;
            this.CurrentPageNo = 0;
            this.IsExportEnabled = true;
            // Builds the first SearchEntity. InitCommand runs last, after all collections and the
            // business object it binds to exist.
            this.ResetSearchInfo();
            this.InitCommand();
        }

        private void ResetSearchInfo()
        {
            // Every enum is Default and every string empty, so GetCondition adds none of these
            // filters after a reset. The StartTime and EndTime properties themselves are not
            // changed; only their current text is copied.
            VehicleSearchEntity searchEntity = new VehicleSearchEntity
            {
                TollGateName = string.Empty,
                DriveDirect = DirectionTypeEnum.Default,

                PlateLicense = string.Empty,
                HandleFlage = VehicleStatusEnum.Default,

                PlateColor = PlateColorEnum.Default,
                VehicleType = VehicleTypeEnum.Default,

                VehicleColor = VehicleColorEnum.Default,
                PlateType = PlateTypeEnum.Default,

                LaneChannel = string.Empty,
                CustomIllegalType = IllegalTypeEnum.Default,

                MinSpeed = string.Empty,
                MaxSpeed = string.Empty,

                StartTime = StartTime.ToString("yyyyMMddHHmmss"),
                EndTime = EndTime.ToString("yyyyMMddHHmmss"),

                PicAttr = PicAttrEnum.Default
            };

            // GetCondition and Search read the wrapper stored in SearchEntity, not the local
            // searchEntity object.
            this.SearchEntity = ViewModelSupport.DataModelBuilder.CreateModelProxy(searchEntity);
        }

        private void InitCommand()
        {
            // Export and ExportAll share CanExport and Search uses CanSearch. Both return
            // !isExporting, so all three commands are off while an export runs. The element
            // parameter is the host for the loading adorner.
            this.ExportCommand = new DelegateCommand<FrameworkElement>(this.Export, this.CanExport);
            this.ExportAllCommand = new DelegateCommand<FrameworkElement>(this.ExportAll, this.CanExport);
            this.SearchCommand = new DelegateCommand<FrameworkElement>(Search, CanSearch);
            this.ResetCommand = new DelegateCommand(this.ResetSearchInfo);
            this.ShowVehicleDetailInfoCommand = new DelegateCommand(this.ShowVehicleDetailInfo);

            this.ClickCommand = new DelegateCommand(Click);
            this.SingleCheckCommand = new DelegateCommand(this.SingleCheck);
            this.SingleUnCheckCommand = new DelegateCommand(this.SingleUnCheck);

            this.PlayRecordCommand = new DelegateCommand(this.PlayRecord);
        }

        private void ShowVehicleDetailInfo()
        {
            // Opens a modal detail window for the selected row and the current domain. ShowDialog
            // blocks until it closes.
            WinVehicleDetailInfo vehicleDetailWindow = new WinVehicleDetailInfo(this.SelectedVehicleInfoItem.VehicleInfo, this.SelectedDomain);
            vehicleDetailWindow.ShowDialog();
        }

        /// <summary>
        /// Get SearchCondition
        /// </summary>
        /// <returns>QueryCondition</returns>
        private QueryCondition GetCondition()
        {
            // Search already rejects max <= min before reaching here, so this swap only takes
            // effect on paths without that check, PageChanged and ExportAll. For example, min 80
            // and max 60 become min 60 and max 80, and are written back into SearchEntity so the
            // form shows them swapped.
            if (!string.IsNullOrEmpty(SearchEntity.MinSpeed) && !string.IsNullOrEmpty(SearchEntity.MaxSpeed))
            {
                if (ConvertHelper.ToInt(SearchEntity.MinSpeed) > ConvertHelper.ToInt(SearchEntity.MaxSpeed))
                {
                    string str = SearchEntity.MaxSpeed;
                    SearchEntity.MaxSpeed = SearchEntity.MinSpeed;
                    SearchEntity.MinSpeed = str;
                }
            }

            // Each setter appends a QueryField only when its input is set. A freshly reset form
            // yields just the start time, the end time and, when a domain is selected, the domain
            // code.
            QueryCondition queryCondition = new QueryCondition();
            SetSnapPlaceFiled(queryCondition);
            SetDirection(queryCondition);
            SetPlateLicense(queryCondition);
            SetHandleFlage(queryCondition);
            SetPlateColor(queryCondition);
            SetVehicleType(queryCondition);
            SetVehicleColor(queryCondition);
            SetPlateType(queryCondition);
            SetLaneChannel(queryCondition);
            SetCustomIllegalType(queryCondition);
            SetVehicleSpeedMin(queryCondition);
            SetVehicleSpeedMax(queryCondition);
            SetStartTime(queryCondition);
            SetEndTime(queryCondition);
            SetDomainCode(queryCondition);
            SetPicAttr(queryCondition);
            return queryCondition;
        }

        private void SetSnapPlaceFiled(QueryCondition queryCondition)
        {
            // The gate name is sent with QueryType.Like rather than Equal. Plate license and lane
            // channel use the same operator.
            if (!string.IsNullOrEmpty(SearchEntity.TollGateName))
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[0],
                    QueryType = QueryType.Like,
                    Value = SearchEntity.TollGateName
                });
            }
        }

        private void SetDirection(QueryCondition queryCondition)
        {
            // The enum value is lowered by one before sending; for example, value 3 is sent as
            // "2". SetHandleFlage, SetVehicleType and SetCustomIllegalType use the same offset of
            // one.
            if (SearchEntity.DriveDirect != DirectionTypeEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[1],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.DriveDirect - 1).ToString()
                });
            }
        }

        private void SetPlateLicense(QueryCondition queryCondition)
        {
            if (!string.IsNullOrEmpty(SearchEntity.PlateLicense))
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[2],
                    QueryType = QueryType.Like,
                    Value = SearchEntity.PlateLicense
                });
            }
        }

        private void SetHandleFlage(QueryCondition queryCondition)
        {
            if (SearchEntity.HandleFlage != VehicleStatusEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[3],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.HandleFlage - 1).ToString()
                });
            }
        }

        private void SetPlateColor(QueryCondition queryCondition)
        {
            // Plate and vehicle colour are lowered by two instead of one; for example, value 5 is
            // sent as "3".
            if (SearchEntity.PlateColor != PlateColorEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[4],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.PlateColor - 2).ToString()
                });
            }
        }

        private void SetPlateType(QueryCondition queryCondition)
        {
            if (SearchEntity.PlateType != PlateTypeEnum.Default)
            {
                QueryField queryField = new QueryField
                {
                    Field = Field[7],
                    QueryType = QueryType.Equal
                };
                // Plate type -1 is sent as "0", and every other value is sent unchanged, so 4
                // stays "4". This setter adds no offset.
                if ((int)SearchEntity.PlateType == -1)
                {
                    queryField.Value = "0";
                }
                else
                {
                    queryField.Value = ((int)SearchEntity.PlateType).ToString();
                }
                queryCondition.QueryFieldList.Add(queryField);
            }
        }

        private void SetVehicleType(QueryCondition queryCondition)
        {
            if (SearchEntity.VehicleType != VehicleTypeEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[5],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.VehicleType - 1).ToString()
                });
            }
        }

        private void SetVehicleColor(QueryCondition queryCondition)
        {
            if (SearchEntity.VehicleColor != VehicleColorEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[6],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.VehicleColor - 2).ToString()
                });
            }
        }

        private void SetLaneChannel(QueryCondition queryCondition)
        {
            if (!string.IsNullOrEmpty(SearchEntity.LaneChannel))
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[8],
                    QueryType = QueryType.Like,
                    Value = SearchEntity.LaneChannel
                });
            }
        }

        private void SetCustomIllegalType(QueryCondition queryCondition)
        {
            if (SearchEntity.CustomIllegalType != IllegalTypeEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[9],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.CustomIllegalType - 1).ToString()
                });
            }
        }

        private void SetVehicleSpeedMin(QueryCondition queryCondition)
        {
            // Both speed bounds use QueryType.Equal; which side of the range a value bounds is
            // carried only by the field name, VehicleSpeedMin or VehicleSpeedMax.
            if (!string.IsNullOrEmpty(SearchEntity.MinSpeed))
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[10],
                    QueryType = QueryType.Equal,
                    Value = SearchEntity.MinSpeed
                });
            }
        }

        private void SetVehicleSpeedMax(QueryCondition queryCondition)
        {
            if (!string.IsNullOrEmpty(SearchEntity.MaxSpeed))
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[11],
                    QueryType = QueryType.Equal,
                    Value = SearchEntity.MaxSpeed
                });
            }
        }

        private void SetStartTime(QueryCondition queryCondition)
        {
            // A DateTime formatted with this pattern always gives 14 digits, so this check always
            // passes and the start and end fields are always added.
            string startTime = StartTime.ToString("yyyyMMddHHmmss");

            if (!string.IsNullOrEmpty(startTime))
            {
                queryCondition.QueryFieldList.Add(GetField(Field[12], startTime));
            }
        }

        private void SetEndTime(QueryCondition queryCondition)
        {
            string endTime = EndTime.ToString("yyyyMMddHHmmss");

            if (!string.IsNullOrEmpty(endTime))
            {
                queryCondition.QueryFieldList.Add(GetField(Field[13], endTime));
            }
        }

        private void SetDomainCode(QueryCondition queryCondition)
        {
            // SelectedDomain is set in the constructor only if the domain list is non-empty. With
            // no domains, no domain code is sent.
            if (SelectedDomain != null && !string.IsNullOrEmpty(SelectedDomain.DomainCode))
            {
                // GetField's default operator makes this an Equal match on the selected domain
                // code.
                queryCondition.QueryFieldList.Add(GetField(Field[14], SelectedDomain.DomainCode));
            }
        }

        private void SetPicAttr(QueryCondition queryCondition)
        {
            // Picture attribute is sent as its raw enum value, with no offset.
            if (SearchEntity.PicAttr != PicAttrEnum.Default)
            {
                queryCondition.QueryFieldList.Add(new QueryField
                {
                    Field = Field[15],
                    QueryType = QueryType.Equal,
                    Value = ((int)SearchEntity.PicAttr).ToString()
                });
            }
        }

        private bool CanSearch(object obj)
        {
            // Shared gate with CanExport: searching is blocked only while an export is running.
            return !this.isExporting;
        }

        /// <summary>
        /// Validates the speed bounds first, then the time range. Only when both pass does it build
        /// and store the condition and load page 1. Each rejection shows a hint and leaves the
        /// current list untouched.
        /// </summary>
        public void Search(object obj)
        {
            try
            {
                // With both bounds set they must parse as int, be non-negative, and max must be
                // greater than min. 60 and 60 are rejected because max <= min. Text that is not a
                // number, or overflows int, throws into the catch below and shows the same
                // invalid-speed hint.
                if (!string.IsNullOrEmpty(SearchEntity.MaxSpeed) && !string.IsNullOrEmpty(SearchEntity.MinSpeed))
                {
                    int max = int.Parse(SearchEntity.MaxSpeed);
                    int min = int.Parse(SearchEntity.MinSpeed);
                    if (max <= min)
                    {
                        MessageBoxDialog.ShowMessage("MaxMinSpeedInvaild".FindResource(), "Hint".FindResource(), false, null);
                        return;
                    }
                    if (max < 0 || min < 0)
                    {
                        MessageBoxDialog.ShowMessage("VehicleSpeedInvaild".FindResource(), "Hint".FindResource(), false, null);
                        return;
                    }
                }
                else
                {
                    // With only one bound set, it is checked only for being a parsable,
                    // non-negative number.
                    if (!string.IsNullOrEmpty(SearchEntity.MaxSpeed))
                    {
                        int max = int.Parse(SearchEntity.MaxSpeed);
                        if (max < 0)
                        {
                            MessageBoxDialog.ShowMessage("VehicleSpeedInvaild".FindResource(), "Hint".FindResource(), false, null);
                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(SearchEntity.MinSpeed))
                    {
                        int min = int.Parse(SearchEntity.MinSpeed);
                        if (min < 0)
                        {
                            MessageBoxDialog.ShowMessage("VehicleSpeedInvaild".FindResource(), "Hint".FindResource(), false, null);
                            return;
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBoxDialog.ShowMessage("VehicleSpeedInvaild".FindResource(), "Hint".FindResource(), false, null);
                return;
            }

            // A start after the end shows a hint and moves StartTime to midnight of EndTime's day
            // without searching, so the user has to press search again.
            if (DateTime.Compare(this.StartTime, this.EndTime) > 0)
            {
                MessageBoxDialog.ShowMessage("BeginTimeLessThanEndTime".FindResource(), "Hint".FindResource(), false, null);
                this.StartTime = this.EndTime.Date;
            }
            else if ((this.EndTime - this.StartTime).Days > 30)
            {
                // TimeSpan.Days counts whole days only: a span of 30 days and 23 hours passes,
                // while 31 days is rejected.
                MessageBoxDialog.ShowMessage("BegionEndTimeSpanArrange".FindResource(), "Hint", false, null);
            }
            else
            {
                // The condition is stored so that ExportAll and later page loads can start from
                // it. Page 1 is items 1 to 30.
                this.CurrentCondition = this.GetCondition();
                var pageInfo = SetPageInfo(PAGESIZE);
                // The list and select-all state are cleared before loading, so a failed search
                // leaves an empty list.
                this.VehicleInfoList.Clear();
                this.IsCheckAll = false;
                // The search runs inside the adorner first. CurrentPageNo is set afterwards, once
                // the callback has updated TotleItemNo, so CurrentItemNo uses the new total; an
                // empty result gives page 0.
                LoadingUtils.ShowLoadingAdornerAuto(obj as FrameworkElement,
                    () =>
                    {
                        this.SearchPassVehicle(pageInfo, obj as FrameworkElement, true);
                        return true;
                    },
                    () => this.CurrentPageNo = (uint)(!this.VehicleInfoList.Any() ? 0 : 1));
            }
        }

        /// <summary>
        /// A null result from the business call is only logged, and the list stays as it was.
        /// showException only controls the hint for one specific result code; the callback runs in
        /// either case. Any exception is logged and swallowed.
        /// </summary>
        private void SearchPassVehicle(PageInfo pageInfo, FrameworkElement element, bool showException)
        {
            try
            {
                VehicleInfoResultEntity resultEntity = SearchPassVehicleInfoList(pageInfo, element);
                if (resultEntity == null)
                {
                    LogService.Error("SearchPassVehicle resultEntity is null");
                    return;
                }
                if (showException && resultEntity.ResultCode == "999119250")
                {
                    MessageBoxDialog.ShowMessage(resultEntity.ResultCode.FindResource(), "Hint", false, null);
                }
                SearchPassVehicleCallback(resultEntity);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
            }
        }

        /// <summary>
        /// An IVSException is shown as a dialog over the main window; anything else is logged. Both
        /// return null, and callers treat null as a failed load.
        /// </summary>
        private VehicleInfoResultEntity SearchPassVehicleInfoList(PageInfo pageInfo, FrameworkElement element)
        {
            try
            {
                return this.passVehicleBusiness.GetVehicleList(pageInfo);
            }
            catch (IVSException ex)
            {
                MessageBoxDialog.ShowIVSException(ex, null, DesktopHelper.MainWindow as Window);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Same error handling as SearchPassVehicleInfoList, but passes the slice folder to the
        /// business export call as well.
        /// </summary>
        private VehicleInfoResultEntity ExportPassVehicleList(PageInfo pageInfo, string picFileName)
        {
            try
            {
                return this.passVehicleBusiness.ExportPassVehicleList(pageInfo, picFileName);
            }
            catch (IVSException ex)
            {
                MessageBoxDialog.ShowIVSException(ex, null, DesktopHelper.MainWindow as Window);
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// TotleItemNo is taken from RealNum before the rows are checked, so an empty result still
        /// updates the totals. The no-vehicles hint is shown whatever showException was, and then
        /// the list is cleared.
        /// </summary>
        private void SearchPassVehicleCallback(VehicleInfoResultEntity result)
        {
            try
            {
                this.TotleItemNo = result.PageInfo.RealNum;
                var passVehicleInfoList = result.VehicleInfoList;
                if (passVehicleInfoList == null || passVehicleInfoList.Count == 0)
                {
                    MessageBoxDialog.ShowMessage("NoPassingVehicleFound".FindResource(), null, false, DesktopHelper.MainWindow as Window);
                    SingletonObj.AppDispatcher.Invoke(new Action(() =>
                    {
                        this.VehicleInfoList.Clear();
                        this.IsCheckAll = false;
                    }));
                    return;
                }

                // Rows whose Id is null or empty are skipped. Each row view model also receives
                // the full result list of the page.
                SingletonObj.AppDispatcher.Invoke(new Action(() =>
                {
                    this.VehicleInfoList.Clear();
                    this.IsCheckAll = false;
                    foreach (var info in passVehicleInfoList)
                    {
                        if (!String.IsNullOrEmpty(info.Id))
                        {
                            this.VehicleInfoList.Add(new VehicleItemViewModel(info, passVehicleInfoList));
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
            }
        }

        /// <summary>
        /// Always starts at item 1, so it serves only first-page loads, from Search and from each
        /// export slice. The range is 1-based and inclusive.
        /// </summary>
        private PageInfo SetPageInfo(uint toIndex)
        {
            PageInfo pageInfo = new PageInfo();
            pageInfo.FromIndex = 1;
            pageInfo.ToIndex = toIndex;
            pageInfo.QueryCondition = this.CurrentCondition;
            return pageInfo;
        }

        /// <summary>
        /// Moves to pageNo on a background task. On a long jump it first loads pages in steps of
        /// MAXPAGENUM from the old page, then loads the target page. Each load replaces the list
        /// through SearchPassVehicleCallback.
        /// </summary>
        internal void PageChanged(uint pageNo, FrameworkElement element)
        {
            var pageTemp = this.CurrentPageNo;
            // CurrentPageNo is set before any load, so CurrentItemNo is computed from the
            // TotleItemNo of the previous result.
            this.CurrentPageNo = pageNo;
            var pageInfo = new PageInfo();
            // The condition is rebuilt from the current form values, not taken from
            // CurrentCondition, so edits made since the last search apply to this page.
            pageInfo.QueryCondition = GetCondition();
            // The direction decides which way the unsigned subtraction goes, so the difference
            // never wraps below zero.
            var changeUp = pageNo > pageTemp;
            //为了提高速度,末尾页相差10页可以直接跳转
            var changeNo = changeUp ? (pageNo - pageTemp) / MAXPAGENUM : (pageTemp - pageNo) / MAXPAGENUM;
            LogService.InfoFormatted("PageChanged from {0} to {1}, MAXPAGENUM is {2}, changeNo is {3}", pageTemp, pageNo, MAXPAGENUM, changeNo);
            // From page 3 to 27: changeNo = 24/10 = 2, so pages 13 and 23 (items 361 to 390 and
            // 661 to 690) are loaded without the result-code hint, then page 27 (items 781 to 810,
            // capped at TotleItemNo). Going down from 27 to 3 loads pages 17 and 7, then page 3.
            searchTask = Task.Factory.StartNew(() =>
            {
                LoadingUtils.ShowLoadingAdornerManual(element, true);
                for (uint num = 1; num <= changeNo; num++)
                {
                    // Cancellation is checked only between loads; a query already running is
                    // allowed to finish.
                    if (tokenSource.IsCancellationRequested)
                    {
                        break;
                    }

                    pageTemp = changeUp ? pageTemp + MAXPAGENUM : pageTemp - MAXPAGENUM;
                    pageInfo.FromIndex = ((pageTemp - 1) * PAGESIZE) + 1;
                    // The end index is capped at the total item count, so the last page asks only
                    // for the rows that exist.
                    pageInfo.ToIndex = (pageTemp * PAGESIZE) > this.TotleItemNo ? this.TotleItemNo : (pageTemp * PAGESIZE);
                    SearchPassVehicle(pageInfo, element, false);
                    this.SelectedVehicleInfoItem = null;
                }

                // The target page is skipped after cancellation, but the adorner below is hidden
                // either way.
                if (!tokenSource.IsCancellationRequested)
                {
                    pageInfo.FromIndex = ((this.CurrentPageNo - 1) * PAGESIZE) + 1;
                    pageInfo.ToIndex = (this.CurrentPageNo * PAGESIZE) > this.TotleItemNo ? this.TotleItemNo : (this.CurrentPageNo * PAGESIZE);
                    SearchPassVehicle(pageInfo, element, true);
                    this.SelectedVehicleInfoItem = null;
                }
                LoadingUtils.ShowLoadingAdornerManual(element, false);
            }, tokenSource.Token);
        }

        /// <summary>
        /// Builds a single field entry; the operator is Equal unless the caller passes another one.
        /// </summary>
        private QueryField GetField(string fieldName, string value, QueryType queryType = QueryType.Equal)
        {
            return new QueryField
            {
                Field = fieldName,
                QueryType = queryType,
                Value = value
            };
        }

        /// <summary>
        /// Stops the page-change work by cancelling the shared token. With no page change ever
        /// started there is nothing to cancel.
        /// </summary>
        public void Dispose()
        {
            if (null != searchTask)
            {
                LogService.Info("[PassVehicleViewModel:PassVehicleViewModel]Release PageChange Task.");
                tokenSource.Cancel();
            }
        }

        private void Click()
        {
            // Copies the select-all state onto every row on the current page.
            this.VehicleInfoList.ForEach(a => a.IsChecked = IsCheckAll);
        }

        private void SingleCheck()
        {
            // Sets select-all only when every row is checked. With an empty list both counts are
            // 0, so it becomes true.
            var checkList = from p in VehicleInfoList
                            where p.IsChecked
                            select p;
            if (checkList.Count() == VehicleInfoList.Count())
            {
                this.IsCheckAll = true;
            }
        }

        private void SingleUnCheck()
        {
            var checkList = from p in VehicleInfoList
                            where !p.IsChecked
                            select p;
            // Any unchecked row clears select-all; it never sets it.
            if (checkList.Any()) this.IsCheckAll = false;
        }

        private bool CanExport(FrameworkElement element)
        {
            return !this.isExporting;
        }

        /// <summary>
        /// Exports only the checked rows of the current page: one CSV file plus up to three
        /// pictures per vehicle, all in a new folder next to the chosen file. The file work runs as
        /// a queued task.
        /// </summary>
        private void Export(FrameworkElement element)
        {
            if (!this.VehicleInfoList.Any(a => a.IsChecked))
            {
                MessageBoxDialog.ShowMessage("ExportEmpty".FindResource(), "Hint".FindResource(), false, null);
                return;
            }

            // Set before the save dialog opens, so search and export stay disabled. Every exit
            // path below resets it: a cancelled dialog, a thrown exception, or the end of the
            // queued task.
            this.isExporting = true;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".csv",
                FileName = "PassVehicleList",
                Filter = "CSV|*.csv"
            };

            try
            {
                var result = saveFileDialog.ShowDialog();
                // ShowDialog returns a nullable bool; this is true only when the user confirmed a
                // file name.
                if (result.GetValueOrDefault() && result.HasValue)
                {
                    LogService.InfoFormatted("{0} | Enter export pass vehicle list by checkbox.", SingletonObj.LoginInfo.LoginName);
                    LoadingUtils.ShowLoadingAdornerManual(element, true);

                    // The name is copied into a local before queuing, so the task uses the path
                    // chosen in this dialog.
                    string fileName = saveFileDialog.FileName;
                    taskDispatcher.AddTask(() =>
                    {
                        try
                        {
                            ExportByCheckBox(fileName);
                            this.isExporting = false;
                            LoadingUtils.ShowLoadingAdornerManual(element, false);
                            LogService.InfoFormatted("{0} | Export pass vehicle list by checkbox successfully.", SingletonObj.LoginInfo.LoginName);
                            // Requery makes the commands read isExporting again now that it is
                            // false.
                            Application.Current.Dispatcher.CheckAndInvoke(CommandManager.InvalidateRequerySuggested);
                        }
                        catch (IVSException ex)
                        {
                            MessageBoxDialog.ShowIVSException(ex);
                            this.isExporting = false;
                            LoadingUtils.ShowLoadingAdornerManual(element, false);
                            LogService.InfoFormatted("{0} | Export pass vehicle list by checkbox failed.", SingletonObj.LoginInfo.LoginName);
                        }
                        catch (Exception ex)
                        {
                            LogService.Error(ex);
                            this.isExporting = false;
                            LoadingUtils.ShowLoadingAdornerManual(element, false);
                            LogService.InfoFormatted("{0} | Export pass vehicle list by checkbox failed.", SingletonObj.LoginInfo.LoginName);
                        }
                    });
                }
                else
                {
                    this.isExporting = false;
                }
            }
            catch (Exception ex)
            {
                LogService.Error(ex);
                this.isExporting = false;
                LoadingUtils.ShowLoadingAdornerManual(element, false);
                LogService.InfoFormatted("{0} | Export pass vehicle list by checkbox failed.", SingletonObj.LoginInfo.LoginName);
            }
        }

        /// <summary>
        /// For a chosen D:\exp\List.csv, everything goes into D:\exp\List followed by the current
        /// time as 14 digits. That folder holds List.csv and the pictures; any existing folder or
        /// file with that name is deleted first by CreateFile.
        /// </summary>
        private void ExportByCheckBox(string fileName)
        {
            string excelName = Path.GetFileNameWithoutExtension(fileName);
            string filePath = Path.GetDirectoryName(fileName);
            string picFilePath = filePath + "\\" + excelName + DateTime.Now.ToString("yyyyMMddHHmmss");
            string tempExcelFilePath = picFilePath + "\\" + excelName + ".temp";
            string excelPath = picFilePath + "\\" + excelName + ".csv";
            // The checked rows are captured once at the start; later checkbox changes do not
            // affect this export.
            var vehicleList = (from a in VehicleInfoList where a.IsChecked select a.VehicleInfo).ToList();
            if (!CreateFile(picFilePath))
            {
                // Thrown, so the caller ends the export as failed.
                throw new IOException("[PassVehicleViewModel:ExportByCheckBox]picFilePath created fail!.");
            }
            // The header and rows go into a .temp file that is then renamed, so List.csv appears
            // only after every row has been written.
            File.WriteAllLines(tempExcelFilePath, new[] { "ExportPassVehicleHeaders".FindResource() }, Encoding.UTF8);
            File.AppendAllLines(tempExcelFilePath, vehicleList.Select(App.GetPerPassVehicle), Encoding.UTF8);
            File.Move(tempExcelFilePath, excelPath);
            // Pictures are fetched after the CSV is complete. Picture errors are logged inside
            // SetSelectVehiclePicture and do not fail the export.
            SetSelectVehiclePicture(vehicleList, SelectedDomain.DomainCode, picFilePath);
        }

        /// <summary>
        /// For each vehicle, asks the business layer to store its scene, feature and plate pictures
        /// as &lt;NvrCode&gt;_&lt;FileID&gt;.jpg in picFilePath, one XML request per picture.
        /// </summary>
        public void SetSelectVehiclePicture(List<VehicleListEntity> vehicleInfoList, string domainCode, string picFilePath)
        {
            foreach (var vehicleInfo in vehicleInfoList)
            {
                // Only the scene picture ID is checked; a vehicle without it is skipped entirely,
                // including its feature and plate pictures.
                string fileId = vehicleInfo.PictureIDList.ScenePicID;
                if (string.IsNullOrEmpty(fileId))
                {
                    LogService.Error("Selected Vehicle Picture has no ScenePicID");
                    continue;
                }
                LogService.DebugFormatted("ScenePicID of Selected Vehicle is {0}", fileId);
                try
                {
                    string nvrCode = vehicleInfo.NvrCode;
                    // Each picture is saved as <NvrCode>_<FileID>.jpg inside the export folder; the
                    // path is escaped for the request's XML.
                    string imgPath = picFilePath + string.Format("\\{0}_{1}.jpg", nvrCode, fileId);
                    // SecurityElement.Escape is applied only to the image path; the domain code,
                    // NVR code, file ID and snap time are inserted into the XML unchanged.
                    string conditionXml = string.Format("<Content><DomainCode>{0}</DomainCode><NvrCode>{1}</NvrCode><ImgPath>{2}</ImgPath><FileID>{3}</FileID><SnapTime>{4}</SnapTime></Content>", domainCode, vehicleInfo.NvrCode, SecurityElement.Escape(imgPath), fileId, vehicleInfo.SnapTime);
                    passVehicleBusiness.GetVehiclePicture(conditionXml);

                    // The feature and plate requests share one try with the scene request. An
                    // exception in any of them skips the remaining pictures of that vehicle, and
                    // the loop goes on with the next one.
                    imgPath = picFilePath + string.Format("\\{0}_{1}.jpg", nvrCode, vehicleInfo.PictureIDList.FeaturePicID);
                    conditionXml = string.Format("<Content><DomainCode>{0}</DomainCode><NvrCode>{1}</NvrCode><ImgPath>{2}</ImgPath><FileID>{3}</FileID><SnapTime>{4}</SnapTime></Content>", domainCode, vehicleInfo.NvrCode, SecurityElement.Escape(imgPath), vehicleInfo.PictureIDList.FeaturePicID, vehicleInfo.SnapTime);
                    passVehicleBusiness.GetVehiclePicture(conditionXml);

                    imgPath = picFilePath + string.Format("\\{0}_{1}.jpg", nvrCode, vehicleInfo.PictureIDList.PlatePicID);
                    conditionXml = string.Format("<Content><DomainCode>{0}</DomainCode><NvrCode>{1}</NvrCode><ImgPath>{2}</ImgPath><FileID>{3}</FileID><SnapTime>{4}</SnapTime></Content>", domainCode, vehicleInfo.NvrCode, SecurityElement.Escape(imgPath), vehicleInfo.PictureIDList.PlatePicID, vehicleInfo.SnapTime);
                    passVehicleBusiness.GetVehiclePicture(conditionXml);
                }
                catch (IVSException ex)
                {
                    LogService.Error(ex);
                }
                catch (Exception ex)
                {
                    LogService.Error(ex);
                }
            }
        }

        /// <summary>
        /// Applies the same time-range checks as Search but none of its speed checks;
        /// GetCondition's min/max swap is what orders the speed bounds on this path.
        /// </summary>
        private void ExportAll(FrameworkElement element)
        {
            if (DateTime.Compare(this.StartTime, this.EndTime) > 0)
            {
                MessageBoxDialog.ShowMessage("BeginTimeLessThanEndTime".FindResource(), "Hint".FindResource(), false, null);
                this.StartTime = this.EndTime.Date;
            }
            else if ((this.EndTime - this.StartTime).Days > 30)
            {
                MessageBoxDialog.ShowMessage("BegionEndTimeSpanArrange".FindResource(), "Hint", false, null);
            }
            else
            {
                // The flag is raised before the dialog, and each outcome below lowers it again.
                this.isExporting = true;
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    DefaultExt = ".csv",
                    FileName = "PassVehicleList",
                    Filter = "CSV|*.csv"
                };

                try
                {    
                    var result = saveFileDialog.ShowDialog();
                    if (result.GetValueOrDefault() && result.HasValue)
                    {
                        LoadingUtils.ShowLoadingAdornerManual(element, true);
                        string fileName = saveFileDialog.FileName;
                        taskDispatcher.AddTask(() =>
                        {
                            try
                            {
                                // Errors from the whole export are only logged here. The flag, the
                                // adorner and the command requery are reset after the try in every
                                // case.
                                ExportAllPassVehicle(fileName);
                            }
                            catch (Exception ex)
                            {
                                LogService.Error(ex);
                            }
                            this.isExporting = false;
                            LoadingUtils.ShowLoadingAdornerManual(element, false);
                            Application.Current.Dispatcher.CheckAndInvoke(CommandManager.InvalidateRequerySuggested);
                        });

                    }
                    else
                    {
                        this.isExporting = false;
                    }
                }
                catch (IVSException ex)
                {
                    MessageBoxDialog.ShowIVSException(ex);
                    this.isExporting = false;
                    LoadingUtils.ShowLoadingAdornerManual(element, false);
                }
                catch (Exception ex)
                {
                    LogService.Error(ex);
                    this.isExporting = false;
                    LoadingUtils.ShowLoadingAdornerManual(element, false);
                }
            }
        }

        /// <summary>
        /// Walks backward from EndTime in calendar-day slices. With start day 1 10:00 and end day 3
        /// 15:00, the slices are day 3 00:00 to 15:00, then day 2 00:00 to day 3 00:00, then day 1
        /// 10:00 to day 2 00:00. A range inside one day gives one slice from start to end.
        /// </summary>
        private void ExportAllPassVehicle(string fileName)
        {
            this.CurrentCondition = this.GetCondition();
            // When EndTime's midnight is not after StartTime, both ends are in the same day and
            // the first slice is the whole range; the loop below then does not run.
            var endTime = (this.EndTime.Date > this.StartTime) ? this.EndTime.Date : this.StartTime;
            LoadOneDayPassVehicle(fileName, endTime, this.EndTime);
            while (endTime > this.StartTime)
            {
                var startTime = endTime.AddDays(-1);
                var tempStartTime = (startTime < this.StartTime) ? this.StartTime : startTime;
                LoadOneDayPassVehicle(fileName, tempStartTime, endTime);
                endTime = startTime;
            }
        }

        /// <summary>
        /// Exports one time slice into its own folder as one or more CSV parts, fetching 30 rows
        /// per request. It relies on CurrentCondition having been set by ExportAllPassVehicle.
        /// </summary>
        private void LoadOneDayPassVehicle(string fileName, DateTime fromTime, DateTime toTime)
        {
            QueryField fromTimeField = new QueryField() { Field = this.Field[12], QueryType = QueryType.Equal };
            fromTimeField.Value = fromTime.ToString("yyyyMMddHHmmss");
            // SetField replaces the start and end fields in CurrentCondition, so every slice
            // reuses the same filters with its own time bounds.
            this.SetField(fromTimeField);
            QueryField toTimeField = new QueryField() { Field = this.Field[13], QueryType = QueryType.Equal };
            toTimeField.Value = toTime.ToString("yyyyMMddHHmmss");
            this.SetField(toTimeField);
            LogService.InfoFormatted("LoadOneDayPassVehicle : fromTime is {0}, toTime is {1}", fromTimeField.Value, toTimeField.Value);
            string excelName = Path.GetFileNameWithoutExtension(fileName);
            string filePath = Path.GetDirectoryName(fileName);
            // Every day slice gets its own folder, named from the slice's start time, so the
            // slices of one export never share a folder.
            string picFilePath = filePath + "\\" + excelName + fromTime.ToString("yyyyMMddHHmmss");
            string excelBasePath = picFilePath + "\\" + excelName;
            // Parts are numbered from 1, such as List_1.csv, List_2.csv, each written as .temp
            // first.
            string tempExcelFilePath = excelBasePath + "_1.temp";
            string excelPath = excelBasePath + "_1.csv";
            // A folder that cannot be created skips only this slice; ExportAllPassVehicle goes on
            // with the earlier days.
            if (!CreateFile(picFilePath))
            {
                LogService.Error("[PassVehicleViewModel:LoadOneDayPassVehicle]picFilePath created fail!.");
                return;
            }
            try
            {
                // The first page uses SetPageInfo, which copies the updated CurrentCondition.
                PageInfo pageInfo = this.SetPageInfo(PAGESIZE);
                var resultEntity = ExportPassVehicleList(pageInfo, picFilePath);

                // A failed first page returns before any CSV is written, leaving the new folder
                // without a CSV.
                if (resultEntity == null)
                {
                    return;
                }

                List<VehicleListEntity> vehicleList = resultEntity.VehicleInfoList;
                if (vehicleList == null || vehicleList.Count == 0)
                {
                    LogService.DebugFormatted("LoadOneDayPassVehicle from {0} to {1} : find no passVehicle list.", fromTime, toTime);
                    return;
                }
                File.WriteAllLines(tempExcelFilePath, new[] { "ExportPassVehicleHeaders".FindResource() }, Encoding.UTF8);
                File.AppendAllLines(tempExcelFilePath, vehicleList.Select(App.GetPerPassVehicle), Encoding.UTF8);

                // RealNum of 12345 gives 411 full pages plus 15 rows, so 412 pages. Before
                // fetching pages 201 and 401 the current part is renamed and a new one with a
                // header is started. Part 1 holds pages 1 to 200, part 2 pages 201 to 400, and
                // part 3 pages 401 to 412.
                uint index = resultEntity.PageInfo.RealNum;
                uint pageNum = index % PAGESIZE == 0 ? index / PAGESIZE : index / PAGESIZE + 1;
                uint tempPageNo = 1;
                int tempPageFile = 1;
                while (pageNum > tempPageNo)
                {
                    if (tempPageNo % MAXFILEPAGESIZE == 0)
                    {
                        File.Move(tempExcelFilePath, excelPath);
                        tempPageFile++;
                        tempExcelFilePath = excelBasePath + string.Format("_{0}.temp", tempPageFile);
                        excelPath = excelBasePath + string.Format("_{0}.csv", tempPageFile);
                        File.WriteAllLines(tempExcelFilePath, new[] { "ExportPassVehicleHeaders".FindResource() }, Encoding.UTF8);
                    }
                    tempPageNo++;
                    // Page 412 of 12345 rows asks for items 12331 to 12345, since 412*30 = 12360
                    // is capped at RealNum.
                    pageInfo.FromIndex = (tempPageNo - 1) * PAGESIZE + 1;
                    pageInfo.ToIndex = (tempPageNo * PAGESIZE) > index ? index : (tempPageNo * PAGESIZE);
                    resultEntity = ExportPassVehicleList(pageInfo, picFilePath);
                    if (resultEntity == null)
                    {
                        return;
                    }
                    vehicleList = resultEntity.VehicleInfoList;
                    if (vehicleList == null || vehicleList.Count == 0)
                    {
                        break;
                    }
                    File.AppendAllLines(tempExcelFilePath, vehicleList.Select(App.GetPerPassVehicle), Encoding.UTF8);
                }
                // Only the finished part is renamed from .temp to .csv, so a .temp file left in
                // the folder means that part was never completed: a failed (null) page returns
                // above and leaves it. An empty page ends the loop early, and the rows already
                // written are still renamed.
                File.Move(tempExcelFilePath, excelPath);
            }
            catch (Exception ex)
            {
                // Caught here, so an error shows its message, and the remaining slices of
                // ExportAllPassVehicle still run.
                LogService.Error(ex);
                MessageBoxDialog.ShowMessage(ex.Message, "Hint".FindResource(), true, null);
            }
        }

        /// <summary>
        /// Makes a fresh empty folder at filePath, first removing a folder (with its contents) or a
        /// file of that name. Returns whether the folder exists afterwards, and false on any
        /// exception.
        /// </summary>
        private bool CreateFile(string filePath)
        {
            try
            {
                if (Directory.Exists(filePath))
                {
                    Directory.Delete(filePath, true);
                    // Waits one second after each delete before the folder is created again.
                    Thread.Sleep(1000);
                    LogService.Info("[PassVehicleViewModel:CreateFile]Directory Exits and delete it");
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    Thread.Sleep(1000);
                    LogService.Info("[PassVehicleViewModel:CreateFile]File Exits and delete it");
                }

                Directory.CreateDirectory(filePath);
                return Directory.Exists(filePath);
            }
            catch (Exception ex)
            {
                if (ex is IOException)
                {
                    // An IOException, for example from a file still open in another program, also
                    // shows a hint; every exception is logged and gives false.
                    MessageBoxDialog.ShowMessage("FileIsOpened".FindResource(), "Hint", false, null);
                }
                LogService.Error(string.Format("[PassVehicleViewModel:CreateFile]Exception[{0}].", ex.Message));
                return false;
            }
        }

        private void SetField(QueryField field)
        {
            // Removes every existing entry with the same field name before adding, so repeated
            // slices never leave two start or two end fields. CurrentCondition must not be null
            // here.
            this.CurrentCondition.QueryFieldList.Where(p => p.Field == field.Field).ToList().ForEach(p => CurrentCondition.QueryFieldList.Remove(p));
            this.CurrentCondition.QueryFieldList.Add(field);
        }

        /// <summary>
        /// Opens the replay view, searches recordings from 15 seconds before to 15 seconds after
        /// each checked vehicle's snap time, groups the found records by camera, and sends them to
        /// the replay view by message.
        /// </summary>
        private void PlayRecord()
        {
            if (!VehicleInfoList.Any(a => a.IsChecked))
            {
                MessageBoxDialog.ShowMessage("SelectCheckPoint".FindResource(), "Hint".FindResource(), false, null);
                return;
            }
            bool isAlreadyOpened = false;
            int vehicleCount;
            ICSharpCode.Core.ICommand cmd;
            try
            {
                vehicleCount = VehicleInfoList.Where(v => v.IsChecked).ToList().Count();
                // More than 25 checked vehicles needs confirmation; the prompt shows the count.
                if (vehicleCount > 25)
                {
                    if (!MessageBoxDialog.AskConfirmOrCancelQuestion(String.Format("SelectedRecordOver25".FindResource(), vehicleCount), "Hint", null))
                    {
                        return;
                    }
                }

                // Whether the replay view was open before this call decides below whether the
                // extra view-count message is sent.
                if (DesktopHelper.Desktop.ViewContentCollection.Any(a => a.ViewName == "ReplayVideoViewContent"))
                {
                    isAlreadyOpened = true;
                }

                // Builds the replay view command from the add-in tree and runs it before any
                // records are searched. A missing command or tree path ends the method quietly.
                cmd = AddInTree.BuildItem("/Workspace/ViewContents/ReplayVideoViewContent", DesktopHelper.MainWindow) as ICSharpCode.Core.ICommand;
                if (cmd == null)
                {
                    return;
                }

                cmd.Run();
            }
            catch (TreePathNotFoundException ex)
            {
                LogService.Error(ex);
                return;
            }

            var recordList = new ObservableCollection<RecordInfo>();
            var vehicleInfoList = from v in VehicleInfoList where v.IsChecked select v;
            var searchConditionEntityList = new List<PageInfo>();
            var replaySearchEntityList = new List<ReplaySearchEntity>();
            foreach (var vehicleItem in vehicleInfoList)
            {
                // SnapTime must start with 14 characters in yyyyMMddHHmmss form; this parse is
                // outside any try.
                DateTime snapTime = DateTime.ParseExact(vehicleItem.VehicleInfo.SnapTime.Substring(0, 14), "yyyyMMddHHmmss", Thread.CurrentThread.CurrentCulture);
                DevParamsSettingBusiness devBusiness = new DevParamsSettingBusiness();
                // Channels are looked up by the IPC code followed by "$1". Only channels of type
                // Dev count, and the first one is used.
                string devCode = vehicleItem.VehicleInfo.IPCCode + "$1";
                var channelList = devBusiness.GetChannelInfoList(devCode);
                var realChannelList = channelList.Where(n => n.ChannelType == ChannelTypeEnum.Dev).ToList();
                if (realChannelList == null || realChannelList.Count() <= 0)
                {
                    // A vehicle with no device channel is skipped; the vehicles after it are
                    // still searched.
                    continue;
                }

                // The camera code is the first channel's code up to its first '#', then '#', then
                // the domain code; for example, "abc#xyz" with domain "D1" gives "abc#D1". Snap
                // 12:00:00 gives a window from 11:59:45 to 12:00:15.
                ReplaySearchEntity replaySearch = new ReplaySearchEntity()
                {
                    CameraInfo = new RecordCameraEntity()
                    {
                        CameraCode = realChannelList[0].ChannelCode.Split('#')[0] + "#" + SelectedDomain.DomainCode,
                        CameraName = vehicleItem.VehicleInfo.TollGateName,
                        NvrCode = vehicleItem.VehicleInfo.NvrCode,
                    },
                    FromTimeUtc = snapTime.AddSeconds(-15).ToDstUtcTime(true),
                    ToTimeUtc = snapTime.AddSeconds(15).ToDstUtcTime(false),
                    SearchMethod = SearchMethodType.SearchPre,
                    StorageType = StorageType.StandardStorage,
                    AlarmTypeList = new List<string>(),
                    OperatorId = SingletonObj.LoginInfo.UserId,
                    LockOperator = LockOperatorType.NoLimitUnLock,
                    IsNeedComputerLineData = true
                };

                replaySearchEntityList.Add(replaySearch);
                // Only the first PageInfo from ToPageList is searched for each vehicle.
                PageInfo searchConditionEntity = replaySearch.ToPageList()[0];

                List<RecordDataInfoEntity> recordDataInfoEntityList = passVehicleBusiness.GetServerRecordList(searchConditionEntity);
                foreach (RecordDataInfoEntity record in recordDataInfoEntityList)
                {
                    // Each found record gets the same camera info as its search, so the grouping
                    // and matching below use this camera code.
                    record.CameraInfo = new RecordCameraEntity()
                    {
                        CameraCode = realChannelList[0].ChannelCode.Split('#')[0] + "#" + SelectedDomain.DomainCode,
                        CameraName = vehicleItem.VehicleInfo.TollGateName,
                        NvrCode = vehicleItem.VehicleInfo.NvrCode,
                    };
                    recordList.Add(record.ToRecordInfo());
                }
            }

            if (recordList.Count() > 0)
            {
                // Each group is paired with the first search entity whose camera code and storage
                // type match its key, so several vehicles on one camera share the first vehicle's
                // search window.
                var dicRecord = GroupByRecords(recordList);
                if (dicRecord != null)
                {
                    foreach (var item in dicRecord)
                    {
                        foreach (var search in replaySearchEntityList)
                        {
                            if (search.CameraInfo.CameraCode == item.Key.CameraCode
                                && search.StorageType == item.Key.StorageType)
                            {
                                item.Key.SearchEntity = search;
                                break;
                            }
                        }
                    }
                }
                // When the replay view was not already open and there are more than 4 groups, an
                // IncrementViewCountOne message carrying the group count is sent first.
                if (!isAlreadyOpened && dicRecord != null && dicRecord.Count > 4)
                {
                    TypeMessenger messenger = IVSMessageSingletonManager.GetInstance<TypeMessenger>();
                    CommonMessageBetweenPlugIns message = new CommonMessageBetweenPlugIns() { MessageType = CuMessageType.IncrementViewCountOne, MessageContent = dicRecord.Count};
                    messenger.NotifyAll(message);
                }
                TypeMessenger msg = IVSMessageSingletonManager.GetInstance<TypeMessenger>();
                CommonMessageBetweenPlugIns newmsg = new CommonMessageBetweenPlugIns() { MessageType = CuMessageType.PassTollToReplay };
                newmsg.MessageContent = dicRecord;
                // The grouped records go out asynchronously as a PassTollToReplay message.
                msg.NotifyAllAsyn(newmsg);
            }
            else
            {
                MessageBoxDialog.ShowMessage("NotFoundVehicleRecord".FindResource(), "Hint", false, null);
            }
        }

        /// <summary>
        /// Groups records by a key of camera code, name, shadow flag, NVR code and storage type.
        /// Returns null for a null or empty list.
        /// </summary>
        private Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>> GroupByRecords(ObservableCollection<RecordInfo> list)
        {
            if (list == null || list.Count() <= 0)
            {
                return null;
            }
            var dic = new Dictionary<RecordGroupByEntity, ObservableCollection<RecordInfo>>();
            foreach (RecordInfo record in list)
            {
                RecordGroupByEntity key = new RecordGroupByEntity();
                key.CameraCode = record.CameraCode;
                key.CameraName = record.CameraName;
                key.IsShadowDev = record.IsShadowDev;
                key.NvrCode = record.NvrCode;
                key.StorageType = record.StorageType;
                key.IsSupportWaterMark = false;
                // Records share a group only when RecordGroupByEntity's own equality treats the
                // new key as equal to one already in the dictionary.
                if (dic.ContainsKey(key))
                {
                    dic[key].Add(record);
                }
                else
                {
                    dic.Add(key, new ObservableCollection<RecordInfo> { record });
                }

                key.IsPassVehicle = true;
            }
            return dic;
        }
    }
}
