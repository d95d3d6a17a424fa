using System;
namespace Aliyun.Api.LOG.Common.Authentication
{
    /// <summary>
    /// Represents the Access Key ID and key which used for server authentication.
    /// </summary>
    internal class ServiceCredentials
    {
        /// <summary>
        /// Gets Access Key ID.
        /// </summary>
        public string AccessId { get; private set; }
        /// <summary>
        /// Gets Access Key.
        /// </summary>
        public string AccessKey { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCredentials"/> class.
        /// </summary>
        /// <param name="accessId">The access id.</param>
        /// <param name="accessKey">The access secret key.</param>
        public ServiceCredentials(string accessId, string accessKey)
        {
            if (string.IsNullOrEmpty(accessId))
            {
                throw new ArgumentException(Aliyun.Api.LOG.Properties.Resources.ExceptionIfArgumentStringIsNullOrEmpty, "accessId");
            }
            AccessId = accessId;
            AccessKey = accessKey;
        }
    }
}
