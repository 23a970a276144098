// Stand-in for the client's entity assembly (JALLATIX.CU.Entity): the transfer objects, enums and plug-in messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.CU.Entity.Enums.CheckPoint;

namespace JALLATIX.CU.Entity.DTO
{
    public class VehicleListEntity
    {
        public string Id { get; set; }
        public string PlateLicense { get; set; }
        public string TollGateName { get; set; }

        /// <summary>
        /// yyyyMMddHHmmssfff.
        /// </summary>
        public string SnapTime { get; set; }

        public string SnapTimeDisplay
        {
            get
            {
                DateTime time;
                return SnapTime != null && SnapTime.Length >= 14 && DateTime.TryParseExact(SnapTime.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                    ? time.ToString("yyyy-MM-dd HH:mm:ss") : SnapTime;
            }
        }

        public string VehicleSpeed { get; set; }
        public string VehicleType { get; set; }
        public string PlateType { get; set; }
        public string PlateColor { get; set; }
        public string VehicleColor { get; set; }
        public string PicAttr { get; set; }
        public string NvrCode { get; set; }
        public string IPCCode { get; set; }
        public PictureIDList PictureIDList { get; set; }
    }

    public class PictureIDList
    {
        public string ScenePicID { get; set; }
        public string FeaturePicID { get; set; }
        public string PlatePicID { get; set; }
    }

    public class DomainEntity
    {
        public string DomainCode { get; set; }
        public string DomainName { get; set; }
    }

    public class MetadataInfoEntity
    {
        public string CameraCode { get; set; }
        public int IsSaveImage { get; set; }
        public int MetadataTTL { get; set; }
    }

    public class BatchMetadataInfoEntity
    {
        public int IsSaveImage { get; set; }
        public int MetadataTTL { get; set; }
        public List<string> GroupIDs { get; set; }
        public List<string> CameraCodes { get; set; }
    }

    public class ResultInfoEntity
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public string ResultCode { get; set; }
    }

    public class ResultDetailEntity
    {
        public string ItemName { get; set; }
        public bool IsSucceed { get; set; }
        public string ResultCode { get; set; }
    }

    public class VehicleSearchEntity
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string TollGateName { get; set; }
        public DirectionTypeEnum DriveDirect { get; set; }
        public string PlateLicense { get; set; }
        public VehicleStatusEnum HandleFlage { get; set; }
        public PlateColorEnum PlateColor { get; set; }
        public VehicleTypeEnum VehicleType { get; set; }
        public VehicleColorEnum VehicleColor { get; set; }
        public PlateTypeEnum PlateType { get; set; }
        public string LaneChannel { get; set; }
        public IllegalTypeEnum CustomIllegalType { get; set; }
        public string MinSpeed { get; set; }
        public string MaxSpeed { get; set; }
        public PicAttrEnum PicAttr { get; set; }
    }

    public class QueryCondition
    {
        public QueryCondition()
        {
            QueryFieldList = new List<QueryField>();
        }

        public List<QueryField> QueryFieldList { get; set; }

        /// <summary>
        /// The value of a field, or null.
        /// </summary>
        internal string ValueOf(string field)
        {
            var queryField = QueryFieldList.FirstOrDefault(f => f.Field == field);
            return queryField == null ? null : queryField.Value;
        }
    }

    public class QueryField
    {
        public string Field { get; set; }
        public QueryType QueryType { get; set; }
        public string Value { get; set; }
    }

    public class PageInfo
    {
        public uint FromIndex { get; set; }
        public uint ToIndex { get; set; }
        public uint PageSize { get; set; }
        public QueryCondition QueryCondition { get; set; }
        public uint RealNum { get; set; }
    }

    public class VehicleInfoResultEntity
    {
        public string ResultCode { get; set; }
        public PageInfo PageInfo { get; set; }
        public List<VehicleListEntity> VehicleInfoList { get; set; }
    }

    public class RecordDataInfoEntity
    {
        public RecordCameraEntity CameraInfo { get; set; }

        /// <summary>
        /// UTC, yyyyMMddHHmmss.
        /// </summary>
        public string StartTime { get; set; }

        /// <summary>
        /// UTC, yyyyMMddHHmmss.
        /// </summary>
        public string EndTime { get; set; }

        public string RecordType { get; set; }
        public StorageType StorageType { get; set; }

        public RecordInfo ToRecordInfo()
        {
            return new RecordInfo
            {
                CameraCode = CameraInfo.CameraCode,
                CameraName = CameraInfo.CameraName,
                IsShadowDev = CameraInfo.IsShadowDev,
                NvrCode = CameraInfo.NvrCode,
                StorageType = StorageType,
                RealStartTime = ParseUtc(StartTime),
                RealEndTime = ParseUtc(EndTime)
            };
        }

        private static DateTime ParseUtc(string time)
        {
            return DateTime.ParseExact(time, "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }

    public class RecordInfo
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public string IsShadowDev { get; set; }
        public string NvrCode { get; set; }
        public StorageType StorageType { get; set; }
        public DateTime RealStartTime { get; set; }
        public DateTime RealEndTime { get; set; }
    }

    /// <summary>
    /// A group of records of one camera and storage; equal when those are.
    /// </summary>
    public class RecordGroupByEntity
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public string IsShadowDev { get; set; }
        public string NvrCode { get; set; }
        public StorageType StorageType { get; set; }
        public bool IsSupportWaterMark { get; set; }
        public bool IsExDomain { get; set; }
        public bool IsPassVehicle { get; set; }
        public ReplaySearchEntity SearchEntity { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecordGroupByEntity;
            return other != null && CameraCode == other.CameraCode && CameraName == other.CameraName
                && IsShadowDev == other.IsShadowDev && StorageType == other.StorageType;
        }

        public override int GetHashCode()
        {
            return (CameraCode ?? string.Empty).GetHashCode() ^ (CameraName ?? string.Empty).GetHashCode()
                ^ (IsShadowDev ?? string.Empty).GetHashCode() ^ StorageType.GetHashCode();
        }
    }

    public class ReplaySearchEntity
    {
        public RecordCameraEntity CameraInfo { get; set; }
        public StorageType StorageType { get; set; }
        public DateTime FromTimeUtc { get; set; }
        public DateTime ToTimeUtc { get; set; }
        public SearchMethodType SearchMethod { get; set; }
        public List<string> AlarmTypeList { get; set; }
        public string OperatorId { get; set; }
        public LockOperatorType LockOperator { get; set; }
        public bool IsNeedComputerLineData { get; set; }
        public string RecordType { get; set; }
        public ReplaySearchModeType Mode { get; set; }

        /// <summary>
        /// The server queries of this search: one page of up to 5000 records.
        /// </summary>
        public List<PageInfo> ToPageList()
        {
            var condition = new QueryCondition();
            condition.QueryFieldList.Add(new QueryField { Field = "CameraCode", Value = CameraInfo.CameraCode });
            condition.QueryFieldList.Add(new QueryField { Field = "QueryType", Value = ((int)SearchMethod).ToString() });
            condition.QueryFieldList.Add(new QueryField { Field = "RecordMethod", Value = ((int)StorageType).ToString() });
            condition.QueryFieldList.Add(new QueryField { Field = "FromTime", Value = FromTimeUtc.ToString("yyyyMMddHHmmss") });
            condition.QueryFieldList.Add(new QueryField { Field = "ToTime", Value = ToTimeUtc.ToString("yyyyMMddHHmmss") });
            condition.QueryFieldList.Add(new QueryField { Field = "OperatorID", Value = OperatorId });
            return new List<PageInfo> { new PageInfo { FromIndex = 1, ToIndex = 5000, PageSize = 5000, QueryCondition = condition } };
        }
    }

    public class RecordCameraEntity
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public string NvrCode { get; set; }
        public string IsShadowDev { get; set; }
        public bool IsSupportWaterMark { get; set; }
        public bool IsExDomain { get; set; }
    }

    public class RecordAlarmInfo
    {
    }

    public class RecordLockInfo
    {
    }
}

namespace JALLATIX.CU.Entity.DTO.Device
{
    public class VideoChannelBasicInfo
    {
        public int IMGType { get; set; }
    }
}

namespace JALLATIX.CU.Entity.Enums
{
    public enum IVSDeviceType { Camera }

    public enum QueryType { Equal, Like }

    public enum IntelligentAttrType { General }

    public enum IsSaveImageEnum { NotSave, IsSave }

    public enum ChannelTypeEnum { Dev }

    public enum SearchMethodType { SearchPre, BothServerSearch }

    public enum StorageType { StandardStorage, None, NVR, ReplayServer, StorageServer }

    public enum LockOperatorType { NoLimitUnLock }

    public enum ReplaySearchModeType { TimeSearch }

    public enum TimeLineType { Video, Replay, TimeLine }

    public enum UseCaseType { OnePlay, Replay }

    public enum PlayerType { VODPlayVideo, Pc, TvWall }

    public enum PlayerLayoutType { One, Full }

    public enum ReplayStatusType { Stop, Play, Forward, Backward, Pause, Push, AsynchronousPush }

    public enum ReplayDirectionType { Forward, Backward }

    [Flags]
    public enum ReplayStatusMask { Play = 1, Forward = 2, Backward = 4, Pause = 8, Stop = 16, Push = 32, AsynchronousPush = 64 }

    public enum WndType { Normal, IntelligentAnalysis }
}

namespace JALLATIX.CU.Entity.Enums.CheckPoint
{
    // Default sends no condition; the others are valued as the pass-vehicle search converts them
    // to the codes that the server stores.
    public enum IllegalTypeEnum { Default, Speeding, RedLight, WrongWay }

    public enum PlateTypeEnum { Other = -1, Default, Small, Large }

    public enum VehicleColorEnum { Default, White = 2, Black, Red }

    public enum VehicleTypeEnum { Default, Car, Truck, Bus }

    public enum PlateColorEnum { Default, Blue = 2, Yellow, White }

    public enum VehicleStatusEnum { Default, Unhandled, Handled }

    public enum DirectionTypeEnum { Default, Inbound, Outbound }

    public enum PicAttrEnum { Default, WithPlate, WithoutPlate }
}

namespace JALLATIX.CU.Entity.Enums.User
{
    public static class RoleOperationCode
    {
        public const string ViewDownloadProgress = "ViewDownloadProgress";
        public const string ViewDownloadProgressOnclient = "ViewDownloadProgressOnclient";
        public const string ViewRealVideoCode = "ViewRealVideo";
        public const string ViewRealPlayCode = "ViewRealPlay";
        public const string ViewMapCode = "ViewMap";
        public const string ViewLocationMapCode = "ViewLocationMap";
    }
}

namespace JALLATIX.CU.Entity.Message
{
    public class CommonMessageBetweenPlugIns
    {
        public CuMessageType MessageType { get; set; }
        public object MessageContent { get; set; }
    }

    public enum CuMessageType { IncrementViewCountOne, PassTollToReplay, PuRefreshToolBar }
}

namespace JALLATIX.CU.Entity.Utils
{
    public static class NamespaceMarker_EntityUtils
    {
    }
}
