/*
 * Top-level shape of the device's user search reply, as read by get-all.
 */
namespace API.Models
{
    public class OriginalUserInfoResponse
    {
        public UserInfoSearch? UserInfoSearch { get; set; }
    }
}
