/*
 * Carries a signed-in user's identity fields and tokens as plain strings. Nothing here validates
 * or derives values. The class only stores what it is given.
 */
namespace Zenvitor.CommUtilities.Passport
{
    public class PassportUserInfo
    {
        /// <summary>
        /// Every string starts as an empty string rather than null. Callers can test
        /// `IsNullOrEmpty` or concatenate without a null check, unless a setter later assigns null.
        /// `reserved` is the one member left null.
        /// </summary>
        public PassportUserInfo()
        {
            uid = string.Empty;
            email = string.Empty;
            first_name = string.Empty;
            last_name = string.Empty;
            avatar_url = string.Empty;
            ctoken = string.Empty;
            sylogin_hash = string.Empty;
            identity_token = string.Empty;
            api_token = string.Empty;
            nickname = string.Empty;
            reserved = null;
        }

        private string _uid;
        public string uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        private string _email;
        public string email
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _first_name;
        public string first_name
        {
            get { return _first_name; }
            set { _first_name = value; }
        }

        private string _last_name;
        public string last_name
        {
            get { return _last_name; }
            set { _last_name = value; }
        }

        private string _avatar_url;
        public string avatar_url
        {
            get { return _avatar_url; }
            set { _avatar_url = value; }
        }

        private string _ctoken;
        public string ctoken
        {
            get { return _ctoken; }
            set { _ctoken = value; }
        }

        private string _sylogin_hash;
        public string sylogin_hash
        {
            get { return _sylogin_hash; }
            set { _sylogin_hash = value;}
        }

        private string _identity_token;
        public string identity_token
        {
            get { return _identity_token; }
            set { _identity_token = value; }
        }

        private string _api_token;
        public string api_token
        {
            get { return _api_token; }
            set { _api_token = value; }
        }

        private string _nickname;
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        /// <summary>
        /// 保留扩展
        /// </summary>
        private object _reserved;
        public object reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

    }
}
