/*
 * Tests the pass-vehicle export line and how the vehicle detail view model handles the scene
 * picture. Vehicle builds one fixed record that differs only by scene picture ID. The detail tests
 * swap PlatformServer.Store for a fresh store holding picture p1, so the view model's download
 * reads those four bytes.
 */
using System.IO;
using JALLATIX.CU.CheckPoint.UI;
using JALLATIX.CU.CheckPoint.ViewModel;
using JALLATIX.CU.Entity.DTO;
using JALLATIX.EIVS.Server;
using Xunit;

namespace CheckPoint.Tests
{
    public class VehicleTests
    {
        private static readonly byte[] Picture = { 1, 2, 3, 4 };

        private static VehicleListEntity Vehicle(string scenePicId)
        {
            return new VehicleListEntity
            {
                Id = "v1", PlateLicense = "AB123", TollGateName = "Gate 1", SnapTime = "20261201083015123", VehicleSpeed = "62",
                VehicleType = "2", PlateType = "1", PlateColor = "3", VehicleColor = "4", PicAttr = "0", NvrCode = "nvr1", IPCCode = "cam1",
                PictureIDList = new PictureIDList { ScenePicID = scenePicId }
            };
        }

        [Fact]
        public void ExportLineHoldsTheNineFieldsInOrder()
        {
            // SnapTime 20261201083015123 becomes 2026-12-01 08:30:15, dropping the last three
            // digits; Id, NvrCode and IPCCode do not appear in the line.
            Assert.Equal("AB123,Gate 1,2026-12-01 08:30:15,62,2,1,3,4,0", PassVehicleExport.App.GetPerPassVehicle(Vehicle("p1")));
        }

        [Fact]
        public void DetailDownloadsTheScenePictureAndCleanUpRemovesIt()
        {
            // Store is static, so each test sets a new one to keep pictures from other tests out.
            PlatformServer.Store = new ServerStore();
            PlatformServer.Store.Pictures.Add(new ServerPicture { FileId = "p1", Data = Picture });
            var detail = new VehicleDetailViewModel();

            detail.SetVehicleDetailInfo(Vehicle("p1"), new DomainEntity { DomainCode = "d1" });

            Assert.Equal("AB123", detail.VehicleInfo.PlateLicense);
            Assert.Equal(Picture, File.ReadAllBytes(detail.ImageUri));
            detail.CleanUp();
            Assert.False(Directory.Exists(detail.VehicleDownLoadPath));
        }

        [Fact]
        public void DetailWithoutScenePictureShowsNoImage()
        {
            PlatformServer.Store = new ServerStore();
            PlatformServer.Store.Pictures.Add(new ServerPicture { FileId = "p1", Data = Picture });
            var detail = new VehicleDetailViewModel();
            detail.SetVehicleDetailInfo(Vehicle("p1"), new DomainEntity { DomainCode = "d1" });

            // A second call with no scene picture must reset ImageUri rather than keep the picture
            // from the first call.
            detail.SetVehicleDetailInfo(Vehicle(null), new DomainEntity { DomainCode = "d1" });

            Assert.Null(detail.ImageUri);
            // Removes the folder that the first call downloaded into.
            detail.CleanUp();
        }
    }
}
