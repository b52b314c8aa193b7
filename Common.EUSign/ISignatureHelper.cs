/*
 * Declares the platform hook that reports the home directory for signature files.
 */
namespace Common.EUSign
{
    public interface ISignatureHelper
    {
        string GetSignatureHomeDirectory();
    }
}
