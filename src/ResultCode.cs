/*
 * Result codes: Ok is 0, and the one-time-password case is negative.
 */
namespace bralafen
{
    public enum ResultCode
    {
        RequiredOneTimePassword = -10003,
        Ok = 0,
        ErrorRequiredPassword = 1111,
        ErrorCertNotFound = 1112,
    }
}
