/*
 * Holds the signed-in user's id, email, nickname and token that `ImageInfo` sends with a
 * screenshot upload.
 */
namespace Zenvitor.CommUtilities.Screenshot
{
    public class ScreenshotPassportInfo
    {

        /// <summary>
        /// Fields stay null. `ImageInfo` sends the user fields only when `UserId` and `UserEmail`
        /// are both non-empty.
        /// </summary>
        public ScreenshotPassportInfo()
        {
        }

        private string m_userId;

        public string UserId
        {
            get { return m_userId; }
            set { m_userId = value; }
        }

        private string m_userEmail;

        public string UserEmail
        {
            get { return m_userEmail; }
            set { m_userEmail = value; }
        }

        private string m_userNickName;

        public string UserNickName
        {
            get { return m_userNickName; }
            set { m_userNickName = value; }
        }

        private string m_userToken;

        public string UserToken
        {
            get { return m_userToken; }
            set { m_userToken = value; }
        }
    }
}
