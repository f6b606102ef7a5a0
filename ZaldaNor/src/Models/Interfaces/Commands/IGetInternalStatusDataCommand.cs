/*
 * Asynchronously returns a device's internal status entries as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public interface IGetInternalStatusDataCommand
    {
        Task<List<InternalStatusData>> GetInternalStatusDatas();
    }
}
