/*
 * Checks ServiceSignature. It reports HmacSHA1 and turns a key and a string into the expected
 * Base64 signature. It rejects an empty key or null data with an ArgumentException naming that
 * parameter.
 */
using System;
using Aliyun.Api.LOG.Common.Authentication;
using Xunit;

namespace Zenvitor.CommUtilities.Tests
{
    public class SignatureTests
    {
        [Fact]
        public void SignsWithHmacSha1AndRefusesEmptyArguments()
        {
            ServiceSignature signature = ServiceSignature.Create();
            Assert.Equal("HmacSHA1", signature.SignatureMethod);
            Assert.Equal("3nybhbi3iqa8ino29wqQcBydtNk=", signature.ComputeSignature("key", "The quick brown fox jumps over the lazy dog"));
            Assert.Equal("key", Assert.Throws<ArgumentException>(() => signature.ComputeSignature("", "data")).ParamName);
            Assert.Equal("data", Assert.Throws<ArgumentException>(() => signature.ComputeSignature("key", null)).ParamName);
        }
    }
}
