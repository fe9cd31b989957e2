/*
 * Keeps one CmsIdentity as DES-encrypted XML in a fixed file under the Personal special folder and
 * reads it back. The constructor prepares the serializer overrides and the cipher key and IV that
 * both Save and Load depend on. Save serializes, encodes as UTF-8 and writes through an encrypting
 * stream; Load reverses that chain. Neither method throws: failures are logged, so a null from
 * Load means either no file or an unreadable one.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using NLog;

namespace TorroRen.CMS.Authorization
{
    public class CmsIdentityStorageService : ICmsIdentityStorageService
    {
        /// <summary>
        /// Joined to the folder path in the constructor, so each Save replaces the same file.
        /// </summary>
        private readonly string _fileName = "Y3ViaWNDbXNVc2VyQWNjb3VudA";

        private readonly string _filePath;
        private readonly XmlAttributeOverrides _overrides;
        private readonly DESCryptoServiceProvider _сryptoService = new DESCryptoServiceProvider();
        private readonly Encoding _encoding = Encoding.UTF8;

        public CmsIdentityStorageService()
        {
            var ignoreOverride = new XmlAttributes { XmlIgnore = true };
            _overrides = new XmlAttributeOverrides();
            // Claims are excluded, so a loaded identity has no claims, and its IsAuthenticated,
            // which needs the Desktop system claim, returns false.
            _overrides.Add(typeof(CmsIdentity), "Claims", ignoreOverride);
            _overrides.Add(typeof(CmsIdentity), "AuthenticationType", ignoreOverride);
            _overrides.Add(typeof(CmsIdentity), "IsAuthenticated", ignoreOverride);
            _overrides.Add(typeof(CmsIdentity), "Actor", ignoreOverride);
            _overrides.Add(typeof(CmsIdentity), "BootstrapContext", ignoreOverride);

            var savePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            _filePath = Path.Combine(savePath, _fileName);

            // DES accepts only 8-byte keys and IVs, so these setters throw if the encoded string
            // has another length.
            _сryptoService.Key = _encoding.GetBytes("KEY_HERE");
            _сryptoService.IV = _encoding.GetBytes("KEY_HERE");
        }

        public void Save(CmsIdentity cmsIdentity)
        {
            try
            {
                // XmlSerializer writes only public read-write members; Name, ClientName and Id
                // have no setters, so of CmsIdentity's own properties only Login and Password
                // survive a round trip.
                var xml = XmlConverter.GetXmlFromObject(cmsIdentity, _overrides);
                // FileMode.Create truncates the old file, so a shorter payload leaves no stale
                // trailing bytes.
                using (var fileStream = new FileStream(_filePath, FileMode.Create, FileAccess.Write))
                {
                    // Disposing the crypto stream writes the final padded block, so the file is
                    // complete only after this using ends.
                    using (var cryptoStream = new CryptoStream(fileStream, _сryptoService.CreateEncryptor(),
                       CryptoStreamMode.Write))
                    {
                        var encryptedBytes = _encoding.GetBytes(xml);
                        cryptoStream.Write(encryptedBytes, 0, encryptedBytes.Length);

                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is not rethrown, so callers cannot tell a failed save from a
                // successful one.
                Logger.Error(exception, "Ошибка сохранения аккаунта пользователя");
            }
        }

        public CmsIdentity Load()
        {
            if (!File.Exists(_filePath))
            {
                return null;
            }

            CmsIdentity cmsIdentity = null;
            try
            {
                using (var fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read))
                {
                    // A wrong key or a truncated file fails during decryption, and the catch below
                    // turns that into a null result.
                    using (var cryptoStream = new CryptoStream(fileStream, _сryptoService.CreateDecryptor(),
                        CryptoStreamMode.Read))
                    {
                        using (var reader = new StreamReader(cryptoStream, _encoding))
                        {
                            var xml = reader.ReadToEnd();
                            // XmlSerializer creates the instance through the parameterless
                            // CmsIdentity constructor.
                            cmsIdentity = (CmsIdentity)XmlConverter.GetObjectFromXml(xml, typeof(CmsIdentity), _overrides);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Ошибка загрузки аккаунта пользователя");
            }

            return cmsIdentity;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Converts objects to and from XML strings; this service calls the overloads that take
        /// overrides.
        /// </summary>
        private class XmlConverter
        {
            public static string GetXmlFromObject(object obj)
            {
                using (var sw = new StringWriter())
                {
                    using (var tx = new XmlTextWriter(sw))
                    {
                        XmlSerializer ser = new XmlSerializer(obj.GetType());
                        ser.Serialize(tx, obj);
                        return sw.ToString();
                    }
                }
            }

            public static string GetXmlFromObject(object obj, XmlAttributeOverrides overrides)
            {
                using (var sw = new StringWriter())
                {
                    using (var tx = new XmlTextWriter(sw))
                    {
                        var ser = new XmlSerializer(obj.GetType(), overrides);
                        ser.Serialize(tx, obj);
                        return sw.ToString();
                    }
                }
            }

            public static object GetObjectFromXml(string xml, Type objectType)
            {
                using (var strReader = new StringReader(xml))
                {
                    using (var xmlReader = new XmlTextReader(strReader))
                    {
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReader.XmlResolver = null;
                        var serial = new XmlSerializer(objectType);
                        var res = serial.Deserialize(xmlReader);
                        return res;
                    }
                }
            }

            public static object GetObjectFromXml(string xml, Type objectType, XmlAttributeOverrides overrides)
            {
                using (var strReader = new StringReader(xml))
                {
                    using (var xmlReader = new XmlTextReader(strReader))
                    {
                        // Rejecting DTDs and clearing the resolver keeps the reader from expanding
                        // entities or fetching external resources.
                        xmlReader.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReader.XmlResolver = null;
                        var serial = new XmlSerializer(objectType, overrides);
                        var res = serial.Deserialize(xmlReader);
                        return res;
                    }
                }
            }
        }
    }
}
