/*
 * Verifies RSA-signed JSON envelopes that carry a launcher catalog or a release manifest, fetches
 * them from the web, caches the catalog and downloads the release archive. Verify decodes the
 * envelope, picks a public key by key_id and checks the signature over the raw payload bytes. Only
 * then does it parse the payload and check its kind, sequence and time window. The highest
 * accepted sequence for each kind is stored in trusted-sequences.json under the user root and fed
 * back as the minimum, so a document with a lower sequence is refused later. Catalog loading
 * prefers the newer of the cached and bundled copies, then falls back to a feed URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace Welnolio
{
    /// <summary>
    /// Outer JSON wrapper: payload and signature are Base64 strings, and schema, key_id and
    /// algorithm decide whether and how Verify checks them.
    /// </summary>
    public class SignedEnvelope
    {
        public int schema;
        public string key_id, algorithm, payload, signature;
    }

    /// <summary>
    /// Signed inner document; times are Unix seconds, and sequence must not drop below the stored
    /// minimum for its kind.
    /// </summary>
    public class SignedPayload<T>
    {
        public string kind;
        public long sequence, issued_at, expires_at;
        public T data;
    }

    /// <summary>
    /// Release entry; ReleaseText accepts only one platform, file name and relative URL, and sha256
    /// must be 64 lowercase hex digits.
    /// </summary>
    public class LauncherRelease
    {
        public string version, platform, filename, url, sha256;
        public long size;
    }

    public static class SignedUpdates
    {
        /// <summary>
        /// Limit of 8 MiB, applied both to the JSON string length in Verify and to the bytes read
        /// by FetchText.
        /// </summary>
        private const int MaxBytes = 8 * 1024 * 1024;

        /// <summary>
        /// The catalog key is accepted only when kind is "catalog"; every kind accepts the main
        /// key. Payload bytes are decoded as strict UTF-8, so invalid bytes throw instead of being
        /// replaced.
        /// </summary>
        public static SignedPayload<T> Verify<T>(string json, string kind, long minimum)
        {
            if (json == null || json.Length > MaxBytes) throw new Exception("Манифест слишком большой.");
            SignedEnvelope e = Data.Json().Deserialize<SignedEnvelope>(json);
            if (e == null || e.schema != 1 || e.algorithm != "RSA-SHA256")
                throw new Exception("Неизвестная подпись обновления.");
            bool catalog = kind == "catalog" && e.key_id == ManifestTrust.CatalogKeyId;
            if (e.key_id != ManifestTrust.KeyId && !catalog)
                throw new Exception("Неизвестная подпись обновления. Обновите лаунчер кнопкой сверху.");
            string modulus = catalog ? ManifestTrust.CatalogModulus : ManifestTrust.Modulus;
            string exponent = catalog ? ManifestTrust.CatalogExponent : ManifestTrust.Exponent;
            byte[] payload = Convert.FromBase64String(e.payload);
            byte[] signature = Convert.FromBase64String(e.signature);
            // 384 bytes is the signature length of a 3072-bit RSA key; the decoded payload is
            // capped at 4 MiB.
            if (payload.Length > 4 * 1024 * 1024 || signature.Length != 384) throw new Exception("Некорректная подпись обновления.");
            using (var rsa = new RSACryptoServiceProvider())
            {
                // Keeps the imported public key out of the persistent key container.
                rsa.PersistKeyInCsp = false;
                rsa.ImportParameters(new RSAParameters {
                    Modulus = Convert.FromBase64String(modulus),
                    Exponent = Convert.FromBase64String(exponent)
                });
                // RSACryptoServiceProvider checks a PKCS#1 v1.5 signature over the SHA-256 hash of
                // the exact payload bytes.
                if (!rsa.VerifyData(payload, CryptoConfig.MapNameToOID("SHA256"), signature))
                    throw new Exception("Подпись обновления не прошла проверку. Файлы не будут использованы.");
            }
            string utf8 = new UTF8Encoding(false, true).GetString(payload);
            SignedPayload<T> p = Data.Json().Deserialize<SignedPayload<T>>(utf8);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The floor is the larger of the caller's minimum and the built-in one. issued_at may
            // be up to 300 seconds ahead of the clock, and the lifetime may be at most 90 days.
            // Example: issued_at 1000 with expires_at 1000 + 7776000 passes, while one second more
            // fails.
            if (p == null || p.kind != kind || p.data == null || p.sequence < Math.Max(minimum, ManifestTrust.MinimumSequence) ||
                p.issued_at > now + 300 || p.expires_at <= now ||
                p.expires_at <= p.issued_at || p.expires_at - p.issued_at > 90 * 86400)
                throw new Exception("Манифест устарел или имеет неверные параметры. Получите актуальную сборку лаунчера.");
            return p;
        }

        /// <summary>
        /// A missing file and a missing kind both fall back to the built-in minimum.
        /// </summary>
        private static long Minimum(string kind)
        {
            string p = Path.Combine(Data.UserRoot, "trusted-sequences.json");
            if (!File.Exists(p)) return ManifestTrust.MinimumSequence;
            var d = Data.Read<Dictionary<string, long>>(p);
            return d.ContainsKey(kind) ? d[kind] : ManifestTrust.MinimumSequence;
        }
        /// <summary>
        /// Only ever raises the stored value. Example: with 7 stored, value 5 keeps 7 and value 9
        /// stores 9.
        /// </summary>
        private static void Remember(string kind, long value)
        {
            string p = Path.Combine(Data.UserRoot, "trusted-sequences.json");
            Dictionary<string, long> d = File.Exists(p) ? Data.Read<Dictionary<string, long>>(p) : new Dictionary<string, long>();
            d[kind] = Math.Max(d.ContainsKey(kind) ? d[kind] : 0, value);
            Data.Write(p, d);
        }

        /// <summary>
        /// The sequence is remembered only after both the signature and Data.Validate pass, so a
        /// rejected document never raises the floor.
        /// </summary>
        public static Catalog CatalogText(string raw)
        {
            SignedPayload<Catalog> s = Verify<Catalog>(raw, "catalog", Minimum("catalog"));
            Data.Validate(s.data, false);
            Remember("catalog", s.sequence);
            return s.data;
        }

        private static string CachePath { get { return Path.Combine(Data.UserRoot, "catalog.signed.json"); } }

        /// <summary>
        /// Both copies are checked against one minimum that is read up front, and the higher valid
        /// sequence wins. Example: a cache at 12 and a bundled copy at 10 return the cache. Only
        /// the first failure is kept, and it is thrown only when nothing else yields a catalog.
        /// </summary>
        public static Catalog LocalCatalog()
        {
            SignedPayload<Catalog> best = null; Exception first = null;
            long minimum = Minimum("catalog");
            foreach (string p in new[] {CachePath, Path.Combine(Data.Root, "catalog.signed.json")})
            {
                if (!File.Exists(p)) continue;
                try
                {
                    SignedPayload<Catalog> s = Verify<Catalog>(File.ReadAllText(p, Encoding.UTF8), "catalog", minimum);
                    Data.Validate(s.data, false);
                    if (best == null || s.sequence > best.sequence) best = s;
                }
                catch (Exception ex) { if (first == null) first = ex; }
            }
            // With no valid local copy, a feed.json next to the bundle may supply a URL. A failure
            // on that path is logged, and the first local error, or a not-found error, is thrown
            // instead.
            if (best == null)
            {
                string feed = Path.Combine(Data.Root, "feed.json");
                if (File.Exists(feed))
                {
                    try
                    {
                        var values = Data.Read<Dictionary<string, string>>(feed);
                        string url;
                        if (values.TryGetValue("url", out url) && Data.SafeWeb(url)) return FetchCatalog(url);
                    }
                    catch (Exception ex) { Data.Log("Catalog fallback: " + Data.Redact(ex.Message)); }
                }
                throw first ?? new Exception("Каталог лаунчера не найден.");
            }
            Remember("catalog", best.sequence);
            return best.data;
        }

        /// <summary>
        /// Redirects are not followed, so a redirect answer fails the status check instead of being
        /// fetched. Setting ServicePointManager.SecurityProtocol forces TLS 1.2 for the whole
        /// process.
        /// </summary>
        public static string FetchText(string url)
        {
            if (!Data.SafeWeb(url)) throw new Exception("Не настроен защищённый адрес обновлений.");
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url);
            r.Timeout = 10000; r.ReadWriteTimeout = 10000; r.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)r.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK) throw new Exception("Сервер обновлений не вернул манифест.");
                using (Stream s = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    byte[] b = new byte[8192];
                    int n;
                    while ((n = s.Read(b, 0, b.Length)) > 0)
                    {
                        // Counts bytes as they arrive, so an oversized body stops at 8 MiB instead
                        // of being buffered whole.
                        if (ms.Length + n > MaxBytes) throw new Exception("Манифест слишком большой.");
                        ms.Write(b, 0, n);
                    }
                    return new UTF8Encoding(false, true).GetString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// The raw text is cached only after CatalogText accepted it, so the cache holds only
        /// verified documents.
        /// </summary>
        public static Catalog FetchCatalog(string url)
        {
            string raw = FetchText(url);
            Catalog c = CatalogText(raw);
            Save(raw);
            return c;
        }
        /// <summary>
        /// Writes to a .new file first, then replaces or moves it over the cache. Errors are logged
        /// and swallowed, so a caching failure does not fail the fetch.
        /// </summary>
        private static void Save(string raw)
        {
            try
            {
                Directory.CreateDirectory(Data.UserRoot);
                string p = CachePath + ".new";
                File.WriteAllText(p, raw, new UTF8Encoding(false));
                if (File.Exists(CachePath)) File.Replace(p, CachePath, null);
                else File.Move(p, CachePath);
            }
            catch (Exception ex) { Data.Log("Catalog cache: " + Data.Redact(ex.Message)); }
        }

        /// <summary>
        /// Besides the signature, the release must name windows-x64 and the fixed archive name,
        /// point at /downloads/ plus that name, and be 1 byte to 256 MiB in size. It must also not
        /// be older than Data.Version; an equal version passes.
        /// </summary>
        public static LauncherRelease ReleaseText(string raw)
        {
            SignedPayload<LauncherRelease> r = Verify<LauncherRelease>(raw, "release", Minimum("release"));
            LauncherRelease x = r.data;
            Version v;
            if (x.platform != "windows-x64" || x.filename != "WELNOLIO-Launcher-Windows-x64.zip" ||
                x.url != "/downloads/" + x.filename || x.size < 1 || x.size > 256L * 1024 * 1024 ||
                !System.Text.RegularExpressions.Regex.IsMatch(x.sha256 ?? "", "^[a-f0-9]{64}$") ||
                !Version.TryParse(x.version, out v) || v < new Version(Data.Version))
                throw new Exception("Неподходящая версия обновления.");
            Remember("release", r.sequence);
            return x;
        }

        /// <summary>
        /// Because x.url always starts with /downloads/, resolving it against the manifest URL
        /// keeps the scheme and host of the manifest. The body streams into a .partial file whose
        /// growth is capped at the signed size. Only a file of exactly that size and hash is moved
        /// into place.
        /// </summary>
        public static string Download(string manifestUrl)
        {
            LauncherRelease x = ReleaseText(FetchText(manifestUrl));
            Uri bin = new Uri(new Uri(manifestUrl), x.url);
            if (!Data.SafeWeb(bin.AbsoluteUri)) throw new Exception("Недопустимый адрес файла.");
            string dir = Path.Combine(Data.UserRoot, "Downloads", x.version);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, x.filename), part = path + ".partial";
            try
            {
                HttpWebRequest r = (HttpWebRequest)WebRequest.Create(bin);
                r.AllowAutoRedirect = false; r.Timeout = 30000; r.ReadWriteTimeout = 30000;
                using (WebResponse response = r.GetResponse())
                using (Stream src = response.GetResponseStream())
                using (FileStream dst = File.Create(part))
                {
                    byte[] b = new byte[65536];
                    for (int n; (n = src.Read(b, 0, b.Length)) > 0; )
                    {
                        if (dst.Length + n > x.size) throw new Exception("Размер архива не совпадает с манифестом.");
                        dst.Write(b, 0, n);
                    }
                }
                if (new FileInfo(part).Length != x.size || Data.Hash(part) != x.sha256)
                    throw new Exception("Архив повреждён. Обновление отклонено.");
                // An earlier archive of the same version is replaced.
                if (File.Exists(path)) File.Delete(path);
                File.Move(part, path);
                return path;
            }
            finally { if (File.Exists(part)) File.Delete(part); }
        }
    }
}
