// Stand-in for the native electronic-signature library and the USB token driver that a platform
// registers as Common.EUSign's ISignatureRepository (SignatureManager gets it from DependencyService,
// so the library's caller registers this class: DependencyService.Register<ISignatureRepository, SignatureRepository>()).
// It signs and verifies with .NET's own cryptography: a key file is a password-protected PKCS#12
// (the ".dat" file), a signature is a detached CMS (PKCS#7) signature as base64 text.
// No USB token is present unless a run plugs one in with PlugHardwareKey.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Common.EUSign;
using Common.EUSign.Interfaces;
using Common.EUSign.Model;
using Common.EUSign.Properties;

namespace EUSignStandIn
{
    public class SignatureRepository : ISignatureRepository
    {
        private readonly List<(string Name, byte[] KeyFile)> _tokens = new List<(string Name, byte[] KeyFile)>();
        private bool _usbWatched;
        private X509Certificate2 _storedKey;

        public event EventHandler<EventArgs> HardwareKeyPlugged;

        /// <summary>
        /// The library's own folder in the personal folder; the bundled CA certificates are copied here.
        /// </summary>
        public string GetStorageDirectory()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EUSign");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public bool IsPrivateKeyReaded()
        {
            return _storedKey != null;
        }

        /// <summary>
        /// Reads the key (a key file's PKCS#12 bytes, or the plugged token's) with the password and
        /// signs the data with it.
        /// </summary>
        public SignatureResult Sign(byte[] fileData, IKey key, string password)
        {
            byte[] keyFile = (key as PrivateKey)?.KeyData;
            if (key is HardwareKey hardwareKey)
            {
                var index = hardwareKey.DeviceIndex;
                if (index < 0 || index >= _tokens.Count || _tokens[index].Name != hardwareKey.Name)
                    return new SignatureResult(Resources.HardwareKeyNotConnected);
                keyFile = _tokens[index].KeyFile;
            }

            X509Certificate2 certificate;
            try
            {
                certificate = X509CertificateLoader.LoadPkcs12(keyFile, password);
            }
            catch (Exception e) when (e is CryptographicException || e is ArgumentNullException)
            {
                return new SignatureResult(SignatureError.ReadKeyError);
            }
            if (!certificate.HasPrivateKey)
                return new SignatureResult(SignatureError.ReadKeyError);
            ClearStoredKey();
            _storedKey = certificate;

            try
            {
                var date = DateTime.Now;
                var cms = new SignedCms(new ContentInfo(fileData), true);
                var signer = new CmsSigner(certificate) { IncludeOption = X509IncludeOption.EndCertOnly };
                signer.SignedAttributes.Add(new Pkcs9SigningTime(date));
                cms.ComputeSignature(signer);
                return new SignatureResult(Convert.ToBase64String(cms.Encode()), getInfo(certificate, date));
            }
            catch (CryptographicException)
            {
                return new SignatureResult(SignatureError.SignError);
            }
        }

        /// <summary>
        /// Checks a detached signature against the data; Info describes the signer's certificate.
        /// </summary>
        public SignatureResult Verify(string signature, byte[] fileData)
        {
            try
            {
                var cms = new SignedCms(new ContentInfo(fileData), true);
                cms.Decode(Convert.FromBase64String(signature));
                cms.CheckSignature(true);
                var signer = cms.SignerInfos[0];
                var time = signer.SignedAttributes.Cast<CryptographicAttributeObject>()
                    .SelectMany(a => a.Values.Cast<AsnEncodedData>()).OfType<Pkcs9SigningTime>().FirstOrDefault();
                var date = time?.SigningTime.ToLocalTime() ?? DateTime.MinValue;
                return new SignatureResult(signature, getInfo(signer.Certificate, date));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is ArgumentNullException)
            {
                return new SignatureResult(SignatureError.VerifyError);
            }
        }

        public void ClearStoredKey()
        {
            _storedKey?.Dispose();
            _storedKey = null;
        }

        public void InitUsb()
        {
            _usbWatched = true;
        }

        public List<HardwareKey> GetHardwareKeys()
        {
            return _tokens.Select((token, index) => new HardwareKey { TypeIndex = 0, DeviceIndex = index, Name = token.Name }).ToList();
        }

        /// <summary>
        /// Plugs in a USB token holding the given PKCS#12 key (its password is the token's PIN).
        /// </summary>
        public void PlugHardwareKey(string name, byte[] keyFile)
        {
            _tokens.Add((name, keyFile));
            if (_usbWatched)
                HardwareKeyPlugged?.Invoke(this, EventArgs.Empty);
        }

        private static SignatureInfo getInfo(X509Certificate2 certificate, DateTime date)
        {
            return new SignatureInfo
            {
                DateSign = date,
                UserSign = certificate.GetNameInfo(X509NameType.SimpleName, false),
                Email = certificate.GetNameInfo(X509NameType.EmailName, false),
                Post = subject(certificate, "2.5.4.12"),
                Organization = subject(certificate, "2.5.4.10"),
                City = subject(certificate, "2.5.4.7"),
                OrganizationStateCode = subject(certificate, "2.5.4.97"),
                UserStateCode = subject(certificate, "2.5.4.5"),
                KeyCertificationCenter = certificate.GetNameInfo(X509NameType.SimpleName, true),
                KeyNumber = certificate.SerialNumber
            };
        }

        private static string subject(X509Certificate2 certificate, string oid)
        {
            return certificate.SubjectName.EnumerateRelativeDistinguishedNames()
                .Where(rdn => !rdn.HasMultipleElements && rdn.GetSingleElementType().Value == oid)
                .Select(rdn => rdn.GetSingleElementValue()).FirstOrDefault();
        }
    }
}
