/*
 * Carries the target device and the access event condition to query.
 */
namespace API.Models
{
    public class HikvisionLogUser
    {
        public HikvisionDevice? Devices { get; set; }
        public AcsEventCond? AcsEventCond { get; set; }
    }
}
