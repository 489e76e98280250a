namespace API.Models;

public class UserInfoSearch
{
    public List<UserInfo>? UserInfo { get; set; }
}
