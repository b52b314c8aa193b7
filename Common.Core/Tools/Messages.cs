namespace Common.Core.Tools
{
    /// <summary>
    /// MessagingCenter keys that Common.Core sends; applications add theirs in a subclass.
    /// </summary>
    public class Messages
    {
        public const string AuthenticationComplete = "AuthenticationComplete";
        public const string UserLogout = "UserLogout";
        public const string IncomingPayloadReceived = "IncomingPayloadReceived";
        public const string UrlEdit = "UrlEdit";
        public const string ScanBarcode = "ScanBarcode";
    }
}
