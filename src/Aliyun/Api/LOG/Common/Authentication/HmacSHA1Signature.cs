using System;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.Api.LOG.Common.Authentication
{
    /// <summary>
    /// The HMAC-SHA1 signature, Base64 encoded.
    /// </summary>
    internal class HmacSHA1Signature : ServiceSignature
    {
        public override string SignatureMethod
        {
            get { return "HmacSHA1"; }
        }

        public override string SignatureVersion
        {
            get { return "1"; }
        }

        protected override string ComputeSignatureCore(string key, string data)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }
    }
}
