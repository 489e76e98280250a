/*
 * Carries the target device and the employee numbers to delete.
 */
namespace API.Models
{
    public class HikvisionDeleteUser
    {
        public HikvisionDevice? Devices { get; set; }
        public UserInfoDelCond? UserInfoDelCond { get; set; }
    }
}
