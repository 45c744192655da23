/*
 * Carries one AccountError value in a public Error field.
 */
namespace GALLETIX
{
    public class AccountException
    {
        public AccountError Error;
    }
}
