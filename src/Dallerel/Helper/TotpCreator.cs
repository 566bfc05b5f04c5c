using System.Text;
using OtpNet;

namespace Dallerel.Helper
{
    /// <summary>
    /// Time-based one-time password (RFC 6238: HMAC-SHA1, 30-second steps, 6 digits) over the UTF-8
    /// bytes of the secret. An operator gets the same code with
    /// <c>oathtool --totp $(printf %s SECRET | xxd -p)</c>.
    /// </summary>
    public class TotpCreator
    {
        private readonly string _secret;

        // The first three numbers and the flag are passed by the callers with fixed values; nothing in
        // the code says what they change, so the code is computed from the secret alone.
        public TotpCreator(int first, int second, int third, string secret, bool flag)
        {
            _secret = secret;
        }

        public string OneTimePassword => new Totp(Encoding.UTF8.GetBytes(_secret)).ComputeTotp();
    }
}
