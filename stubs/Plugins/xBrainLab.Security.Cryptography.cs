// Stand-in for xBrainLab's portable MD5 (xBrainLab.Security.Cryptography, not served by NuGet
// here): only the member the project calls, on .NET's own MD5.
using System.Text;

namespace xBrainLab.Security.Cryptography
{
    public class MD5
    {
        /// <summary>
        /// The MD5 of the UTF-8 bytes of the text as 32 lower-case hex digits.
        /// </summary>
        public static string GetHashString(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }
    }
}
