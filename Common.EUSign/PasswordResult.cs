/*
 * Carries the password popup outcome, with ErrorResult set when no usable password was given.
 */
namespace Common.EUSign
{
    class PasswordResult
    {
        public bool IsSet { get; set; }

        public string Password { get; set; }

        public bool Remember { get; set; }

        public SignatureResult ErrorResult { get; set; }
    }
}
