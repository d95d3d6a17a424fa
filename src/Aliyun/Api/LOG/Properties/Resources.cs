namespace Aliyun.Api.LOG.Properties
{
    internal static class Resources
    {
        internal static string ExceptionIfArgumentStringIsNullOrEmpty
        {
            get { return "The argument cannot be null or empty."; }
        }
    }
}
