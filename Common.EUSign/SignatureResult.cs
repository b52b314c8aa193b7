/*
 * Outcome of a sign or verify call: failure constructors set Success false with a message, the
 * success constructor carries the signature text and signer info. SignatureError values map to
 * localized messages.
 */
using Common.EUSign.Model;
using Common.EUSign.Properties;

namespace Common.EUSign
{
    public enum SignatureError
    {
        SignError,
        VerifyError,
        ReadKeyError
    }

    public class SignatureResult
    {
        public SignatureResult(string error)
        {
            Success = false;
            Error = error;
        }

        public SignatureResult(SignatureError error)
        {
            Success = false;
            Error = getSignatureErrorMessage(error);
        }

        public SignatureResult(string signature, SignatureInfo info)
        {
            Success = true;
            Signature = signature;
            Info = info;
        }

        public bool Success { get; set; }

        public string Signature { get; }

        public SignatureInfo Info { get; }

        public string Error { get; set; }

        /// <summary>
        /// ReadKeyError joins two messages with ". " to hint at a wrong password; any value outside
        /// the three named ones, such as a cast integer, gets the generic EdsUsingError message.
        /// </summary>
        private string getSignatureErrorMessage(SignatureError error)
        {
            switch (error)
            {
                case SignatureError.SignError: return Resources.SigningError;
                case SignatureError.VerifyError: return Resources.VerificationError;
                case SignatureError.ReadKeyError: return $"{Resources.ReadingKeyError}. {Resources.PossiblyPasswordIsIncorrect}";
                default: return Resources.EdsUsingError;
            }
        }
    }
}
