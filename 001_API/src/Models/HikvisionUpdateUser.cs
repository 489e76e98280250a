/*
 * Carries the target device and the user record to modify.
 */
namespace API.Models
{
    public class HikvisionUpdateUser
    {
        public HikvisionDevice? Devices { get; set; }
        public UserInfo UserInfo { get; set; }
    }
}
