/*
 * Holds an enable flag and a CIE 1931 X, Y and brightness override. The values are sent by calling
 * SendOverrideCiePixelData.
 */
namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IOverridePixelDataCie1931Command
    {
        bool IsCieOverridePixelDataEnabled { get; set; }
        (float X, float Y, float Brightness) OverrideCiePixelData { get; set; }

        void SendOverrideCiePixelData();
    }
}
