/*
 * Formats one vehicle record as a comma-separated line of nine fields for export, through a shared
 * instance that is created on first use.
 */
using JALLATIX.CU.Entity.DTO;
namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// 过车信息导出
    /// </summary>
    public class PassVehicleExport
    {
        private static PassVehicleExport export;
        public static PassVehicleExport App
        {
            get
            {
                return (export == null) ? export = new PassVehicleExport() : export;
            }
        }

        public string GetPerPassVehicle(VehicleListEntity vehicle)
        {
            // A null vehicle yields an empty string rather than a line of empty fields.
            if (vehicle == null) return string.Empty;
            // The argument order here sets the column order of the exported line.
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", vehicle.PlateLicense, vehicle.TollGateName, vehicle.SnapTimeDisplay,
                vehicle.VehicleSpeed, vehicle.VehicleType, vehicle.PlateType, vehicle.PlateColor, vehicle.VehicleColor, vehicle.PicAttr);
        }
    }
}
