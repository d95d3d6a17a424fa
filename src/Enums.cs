namespace Zenvitor.CommUtilities
{
    public enum enumLogType
    {
        ERRO,
        INFO,
        WARN
    }

    public enum enumLicenseLocation
    {
        locationFileForCurrentUser
    }

    public enum enumAppActivateType
    {
        enumPassportOnly
    }

    public enum enumPackageType
    {
        None = -1,
        OfficalPackage = 0
    }

    public enum enumPurchaseType
    {
    }

    public class CommUrlInfo
    {
    }

    public class CommWindowInfo
    {
    }
}

namespace Zenvitor.CommUtilities.Passport
{
    public enum enumPassportAccountInitWebPage
    {
    }

    public enum enumPassportMessageTemplate
    {
    }
}
