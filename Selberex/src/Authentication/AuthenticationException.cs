/*
 * SelberexException subtype with only a parameterless constructor, so it carries no message.
 */
namespace Selberex.Authentication
{
  public class AuthenticationException : SelberexException
  {
    public AuthenticationException()
    {
    }
  }
}
