/*
 * Defines a parameterless exception type with no message or extra data of its own.
 */
namespace API.Exceptions;

public class NotFoundException : Exception
{
    public NotFoundException()
    {
    }
}
