using System;
using System.IO;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Helpers
{
    /// <summary>
    /// Where contact photos are kept on the device.
    /// </summary>
    public static class ContactHelper
    {
        /// <summary>
        /// The folder the photos are downloaded into; it is created when missing.
        /// </summary>
        public static Task<string> GetPhotosFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Photos");
            Directory.CreateDirectory(folder);
            return Task.FromResult(folder);
        }

        /// <summary>
        /// The local file of the contact's photo (the server's photo name in the photos folder).
        /// </summary>
        public static async Task<string> GetPhotoPath(Contact contact)
        {
            return Path.Combine(await GetPhotosFolder(), contact.PhotoName);
        }
    }
}
