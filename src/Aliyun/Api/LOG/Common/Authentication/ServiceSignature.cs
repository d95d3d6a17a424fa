using System;

namespace Aliyun.Api.LOG.Common.Authentication
{
    /// <summary>
    /// A service signature utility.
    /// </summary>
    internal abstract class ServiceSignature
    {
        /// <summary>
        /// Gets the signature method.
        /// </summary>
        public abstract string SignatureMethod { get; }

        /// <summary>
        /// Gets the signature version.
        /// </summary>
        public abstract string SignatureVersion { get; }

        protected ServiceSignature()
        { }

        /// <summary>
        /// Computes the signature by using the HMAC-SHA1 algorithm.
        /// </summary>
        /// <param name="key">The AccessKey to use for the signature.</param>
        /// <param name="data">The data to sign.</param>
        /// <returns>The signed string.</returns>
        public string ComputeSignature(string key, string data)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(Aliyun.Api.LOG.Properties.Resources.ExceptionIfArgumentStringIsNullOrEmpty, "key");
            }

            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentException(Aliyun.Api.LOG.Properties.Resources.ExceptionIfArgumentStringIsNullOrEmpty, "data");
            }

            return ComputeSignatureCore(key, data);
        }

        /// <summary>
        /// Creates a signature.
        /// </summary>
        /// <returns>The signature object.</returns>
        public static ServiceSignature Create()
        {
            return new HmacSHA1Signature();
        }

        /// <summary>
        /// Computes the signature string.
        /// </summary>
        /// <param name="key">The AccessKey to use for the signature.</param>
        /// <param name="data">The data to sign.</param>
        /// <returns>The signed string.</returns>
        abstract protected string ComputeSignatureCore(string key, string data);
    }
}
