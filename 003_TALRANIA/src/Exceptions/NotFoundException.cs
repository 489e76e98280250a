/*
 * Declares an exception with no members; GetUserByPin throws it when no user matches a pin.
 */
using System;

namespace TALRANIA.Exceptions;

public class NotFoundException : Exception
{
}
