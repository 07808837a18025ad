/*
 * Declares an abstract base type that has no members.
 */
namespace QuameLor.Core.Login
{
    public abstract class LoginInfoParser
    {
    }
}
