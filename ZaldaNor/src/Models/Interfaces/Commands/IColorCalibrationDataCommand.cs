/*
 * Reads and writes a device's color calibration data asynchronously. The setter returns a bool for
 * success.
 */
namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IColorCalibrationDataCommand
    {
        System.Threading.Tasks.Task<ColorCalibrationData> FetchColorCalibrationData();
        System.Threading.Tasks.Task<bool> SetColorCalibrationData(ColorCalibrationData data);
    }
}
