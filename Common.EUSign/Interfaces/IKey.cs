namespace Common.EUSign.Interfaces
{
    /// <summary>
    /// Key the signing library signs with: a key file (PrivateKey) or a USB token (HardwareKey).
    /// </summary>
    public interface IKey
    {
    }
}
