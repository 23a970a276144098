// Stand-in for the client's business layer (JALLATIX.CU.CheckPointBusiness, JALLATIX.CU.CommonBusiness): each call reads or writes the platform server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JALLATIX.CU.CommonBusiness;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.DTO.Device;
using JALLATIX.CU.Entity.Enums;
using JALLATIX.EIVS.CoreService.Exceptions;
using JALLATIX.EIVS.CoreService.Utils;
using JALLATIX.EIVS.Server;

namespace JALLATIX.CU.CheckPointBusiness
{
    public class PassVehicleBusiness
    {
        /// <summary>
        /// The vehicles that match the query, newest first, rows FromIndex..ToIndex; RealNum counts
        /// every match.
        /// </summary>
        public VehicleInfoResultEntity GetVehicleList(PageInfo pageInfo)
        {
            List<VehicleListEntity> matches;
            lock (PlatformServer.Store)
            {
                matches = PlatformServer.Store.Vehicles
                    .Where(v => pageInfo.QueryCondition == null || pageInfo.QueryCondition.QueryFieldList.All(f => Matches(v, f)))
                    .OrderByDescending(v => v.SnapTime, StringComparer.Ordinal).ToList<VehicleListEntity>();
            }
            var skip = (int)Math.Max(pageInfo.FromIndex, 1) - 1;
            return new VehicleInfoResultEntity
            {
                ResultCode = "0",
                PageInfo = new PageInfo { FromIndex = pageInfo.FromIndex, ToIndex = pageInfo.ToIndex, QueryCondition = pageInfo.QueryCondition, RealNum = (uint)matches.Count },
                VehicleInfoList = matches.Skip(skip).Take(Math.Max((int)pageInfo.ToIndex - skip, 0)).ToList()
            };
        }

        /// <summary>
        /// A page as GetVehicleList gives it, with the pictures of its vehicles written into
        /// picFilePath as NvrCode_FileID.jpg.
        /// </summary>
        public VehicleInfoResultEntity ExportPassVehicleList(PageInfo pageInfo, string picFilePath)
        {
            var result = GetVehicleList(pageInfo);
            foreach (var vehicle in result.VehicleInfoList.Where(v => v.PictureIDList != null))
            {
                var ids = new[] { vehicle.PictureIDList.ScenePicID, vehicle.PictureIDList.FeaturePicID, vehicle.PictureIDList.PlatePicID };
                foreach (var fileId in ids.Where(id => !string.IsNullOrEmpty(id)))
                {
                    File.WriteAllBytes(Path.Combine(picFilePath, string.Format("{0}_{1}.jpg", vehicle.NvrCode, fileId)), GetPicture(fileId));
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the picture FileID of the request to its ImgPath.
        /// </summary>
        public void GetVehiclePicture(string conditionXml)
        {
            var content = XElement.Parse(conditionXml);
            File.WriteAllBytes((string)content.Element("ImgPath"), GetPicture((string)content.Element("FileID")));
        }

        public List<RecordDataInfoEntity> GetServerRecordList(PageInfo pageInfo)
        {
            return RecordSearchBusiness.GetServerRecordList(pageInfo);
        }

        private static byte[] GetPicture(string fileId)
        {
            lock (PlatformServer.Store)
            {
                var picture = PlatformServer.Store.Pictures.FirstOrDefault(p => p.FileId == fileId);
                if (picture == null)
                {
                    throw new IVSException("Picture not found: " + fileId);
                }
                return picture.Data;
            }
        }

        /// <summary>
        /// Times bound SnapTime and speeds bound VehicleSpeed; SnapPlace is the toll gate name; a
        /// field that names a member of the vehicle matches it (Like: contains); other fields
        /// match every vehicle.
        /// </summary>
        private static bool Matches(ServerVehicle vehicle, QueryField field)
        {
            var snapTime = (vehicle.SnapTime ?? string.Empty).PadRight(14).Substring(0, 14);
            switch (field.Field)
            {
                case "StartTime":
                    return string.CompareOrdinal(snapTime, field.Value) >= 0;
                case "EndTime":
                    return string.CompareOrdinal(snapTime, field.Value) <= 0;
                case "VehicleSpeedMin":
                    return ConvertHelper.ToInt(vehicle.VehicleSpeed) >= ConvertHelper.ToInt(field.Value);
                case "VehicleSpeedMax":
                    return ConvertHelper.ToInt(vehicle.VehicleSpeed) <= ConvertHelper.ToInt(field.Value);
            }
            var member = typeof(ServerVehicle).GetProperty(field.Field == "SnapPlace" ? "TollGateName" : field.Field);
            if (member == null)
            {
                return true;
            }
            var stored = Convert.ToString(member.GetValue(vehicle)) ?? string.Empty;
            return field.QueryType == QueryType.Like ? stored.Contains(field.Value) : stored == field.Value;
        }
    }

    public static class MetadataBusiness
    {
        /// <summary>
        /// The camera's stored backup setting, or null when it has none.
        /// </summary>
        public static MetadataInfoEntity GetBackupInfo(string cameraCode)
        {
            lock (PlatformServer.Store)
            {
                var stored = PlatformServer.Store.BackupSettings.FirstOrDefault(s => s.CameraCode == cameraCode);
                return stored == null ? null : new MetadataInfoEntity { CameraCode = stored.CameraCode, IsSaveImage = stored.IsSaveImage, MetadataTTL = stored.MetadataTTL };
            }
        }

        public static void SaveBackupInfo(MetadataInfoEntity info)
        {
            if (!Save(info.CameraCode, info.IsSaveImage, info.MetadataTTL))
            {
                throw new IVSException("Camera not found: " + info.CameraCode);
            }
        }

        /// <summary>
        /// Saves the setting for every camera code; total is their count, and the cameras that
        /// failed are returned.
        /// </summary>
        public static List<ResultInfoEntity> BatchSaveBackupInfo(BatchMetadataInfoEntity batch, ref int total)
        {
            total = batch.CameraCodes.Count;
            return batch.CameraCodes.Where(code => !Save(code, batch.IsSaveImage, batch.MetadataTTL))
                .Select(code => new ResultInfoEntity { CameraCode = code, CameraName = code, ResultCode = "CameraNotFound" }).ToList();
        }

        private static bool Save(string cameraCode, int isSaveImage, int metadataTTL)
        {
            lock (PlatformServer.Store)
            {
                if (!PlatformServer.Store.Cameras.Any(c => c.CameraCode == cameraCode))
                {
                    return false;
                }
                PlatformServer.Store.BackupSettings.RemoveAll(s => s.CameraCode == cameraCode);
                PlatformServer.Store.BackupSettings.Add(new MetadataInfoEntity { CameraCode = cameraCode, IsSaveImage = isSaveImage, MetadataTTL = metadataTTL });
                return true;
            }
        }
    }
}

namespace JALLATIX.CU.CommonBusiness
{
    public static class RecordSearchBusiness
    {
        /// <summary>
        /// The camera's recordings that overlap FromTime..ToTime, found in the storage that
        /// RecordMethod names.
        /// </summary>
        public static List<RecordDataInfoEntity> GetServerRecordList(PageInfo pageInfo)
        {
            var condition = pageInfo.QueryCondition;
            var cameraCode = condition.ValueOf("CameraCode");
            var from = condition.ValueOf("FromTime");
            var to = condition.ValueOf("ToTime");
            var storage = (StorageType)ConvertHelper.ToInt(condition.ValueOf("RecordMethod"));
            lock (PlatformServer.Store)
            {
                return PlatformServer.Store.Recordings
                    .Where(r => r.CameraInfo.CameraCode == cameraCode && string.CompareOrdinal(r.StartTime, to) <= 0 && string.CompareOrdinal(r.EndTime, from) >= 0)
                    .Select(r => new RecordDataInfoEntity
                    {
                        CameraInfo = new RecordCameraEntity { CameraCode = r.CameraInfo.CameraCode, CameraName = r.CameraInfo.CameraName, NvrCode = r.CameraInfo.NvrCode },
                        StartTime = r.StartTime,
                        EndTime = r.EndTime,
                        RecordType = r.RecordType,
                        StorageType = storage
                    }).ToList();
            }
        }
    }
}

namespace JALLATIX.CU.CommonBusiness.Device
{
    public class DeviceManageBusiness
    {
        public List<DomainEntity> GetDomainInfoList()
        {
            lock (PlatformServer.Store)
            {
                return PlatformServer.Store.Domains.ToList();
            }
        }

        /// <summary>
        /// The video-in channel of a device: channelCode, or its first one when empty; null when
        /// the device has none.
        /// </summary>
        public VideoChannelBasicInfo GetVideoInChanInfo(string deviceCode, string channelCode)
        {
            lock (PlatformServer.Store)
            {
                var camera = PlatformServer.Store.Cameras.FirstOrDefault(c => c.DeviceCode == deviceCode && (string.IsNullOrEmpty(channelCode) || c.CameraCode == channelCode));
                return camera == null ? null : new VideoChannelBasicInfo { IMGType = camera.IMGType };
            }
        }
    }

    public class DevParamsSettingBusiness
    {
        public List<ChannelInfo> GetChannelInfoList(string devCode)
        {
            lock (PlatformServer.Store)
            {
                return PlatformServer.Store.Cameras.Where(c => c.DeviceCode == devCode)
                    .Select(c => new ChannelInfo { ChannelCode = c.CameraCode, ChannelType = c.ChannelType }).ToList();
            }
        }
    }

    public class ChannelInfo
    {
        public ChannelTypeEnum ChannelType { get; set; }
        public string ChannelCode { get; set; }
    }
}

namespace JALLATIX.CU.CommonBusiness.Client
{
    public static class NamespaceMarker_Client
    {
    }
}

namespace JALLATIX.CU.CommonBusiness.ClientSystemTime
{
    public static class NamespaceMarker_ClientSystemTime
    {
    }
}

namespace JALLATIX.CU.CommonBusiness.PlayerBusiness
{
    public static class NamespaceMarker_PlayerBusiness
    {
    }
}
