/*
 * The update-user fields plus the userId that the new user is created under.
 */
namespace API.Models;

public class CreateUserRequest : UpdateUserRequest
{
    public string? userId { get; set; }
}
