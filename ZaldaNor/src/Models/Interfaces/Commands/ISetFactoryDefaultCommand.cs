/*
 * Declares one parameterless command that restores factory defaults.
 */
namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface ISetFactoryDefaultCommand
    {
        void SetFactoryDefault();
    }
}
