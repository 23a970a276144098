// Stand-in for the platform server: one in-memory store that the business stand-ins read and write.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.CU.Entity.Enums;

namespace JALLATIX.EIVS.Server
{
    public static class PlatformServer
    {
        static PlatformServer()
        {
            Store = new ServerStore();
        }

        public static ServerStore Store { get; set; }

        /// <summary>
        /// Loads the store from an XML data file.
        /// </summary>
        public static void Load(string file)
        {
            using (var stream = File.OpenRead(file))
            {
                Store = (ServerStore)new XmlSerializer(typeof(ServerStore)).Deserialize(stream);
            }
        }
    }

    [XmlRoot("Server")]
    public class ServerStore
    {
        public ServerStore()
        {
            Domains = new List<DomainEntity>();
            Cameras = new List<ServerCamera>();
            Vehicles = new List<ServerVehicle>();
            Recordings = new List<RecordDataInfoEntity>();
            BackupSettings = new List<MetadataInfoEntity>();
            Pictures = new List<ServerPicture>();
            User = new ServerUser();
        }

        public List<DomainEntity> Domains { get; set; }
        public List<ServerCamera> Cameras { get; set; }
        public List<ServerVehicle> Vehicles { get; set; }
        public List<RecordDataInfoEntity> Recordings { get; set; }
        public List<MetadataInfoEntity> BackupSettings { get; set; }
        public List<ServerPicture> Pictures { get; set; }
        public ServerUser User { get; set; }
    }

    /// <summary>
    /// A camera: the video-in channel DeviceCode of a device.
    /// </summary>
    public class ServerCamera
    {
        public string CameraCode { get; set; }
        public string CameraName { get; set; }
        public string DeviceCode { get; set; }
        public ChannelTypeEnum ChannelType { get; set; }
        public int IMGType { get; set; }
        public bool IsExDomain { get; set; }
        public string IsShadowDev { get; set; }
    }

    /// <summary>
    /// A pass vehicle with what the server keeps beside the client's entity; the codes are those
    /// that the pass-vehicle search sends.
    /// </summary>
    public class ServerVehicle : VehicleListEntity
    {
        public string LaneChannel { get; set; }
        public string Direction { get; set; }
        public string HandleFlage { get; set; }
        public string CustomIllegalType { get; set; }
        public string DomainCode { get; set; }
    }

    public class ServerPicture
    {
        public string FileId { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The logged-in user.
    /// </summary>
    public class ServerUser
    {
        public ServerUser()
        {
            OperationCodes = new List<string>();
        }

        public string LoginName { get; set; }
        public string UserId { get; set; }
        public string DomainCode { get; set; }
        public List<string> OperationCodes { get; set; }
    }
}
