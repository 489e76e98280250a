/*
 * Request body shape for the user record calls, in which the controllers fill only UserInfo.
 */
namespace API.Models
{
    public class HikvisionAddUser
    {
        public HikvisionDevice? Devices { get; set; }
        public UserInfo? UserInfo { get; set; }
    }
}
