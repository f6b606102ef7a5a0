/*
 * One internal status reading: a numeric id, a display name and a float value.
 */
using ZaldaNor.Models.Sensor;
using ZaldaNor.Packages.Response;
using ZaldaNor.Packages.Response.CommandResponses;

namespace ZaldaNor.Models.Interfaces.Commands
{
    public class InternalStatusData
    {
        public ushort Id { get; set; }
        public string Name { get; set; }
        public float Data { get; set; }
    }
}
