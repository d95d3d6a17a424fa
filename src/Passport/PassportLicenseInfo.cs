/*
 * Extends the base license with account-session details: activation time, login flag, trial and
 * online limits, expiry and purchase flags. It is a plain holder with no logic, so every value is
 * exactly what a caller or deserializer put there.
 */
namespace Zenvitor.CommUtilities.Passport
{
    public class PassportLicenseInfo : PassportBaseLicenseInfo
    {
        /// <summary>
        /// `max_online_num` defaults to 1 and not 0, so an instance that is never filled in still
        /// allows one online session by this field.
        /// </summary>
        public PassportLicenseInfo()
        {
            activated_date = "";
            is_login = 0;
            no_trial = 0;
            max_online_num = 1;
            residue_unlock_num = 0;
            expire_time = "";
            reserved = null;
            durations = 0;
            has_buy_extend = 0;
        }

        private string _activated_date;
        public string activated_date
        {
            get { return _activated_date; }
            set { _activated_date = value; }
        }

        private int _is_login;
        public int is_login
        {
            get { return _is_login; }
            set { _is_login = value; }
        }

        private int _no_trial;
        public int no_trial
        {
            get { return _no_trial; }
            set { _no_trial = value; }
        }

        private int _max_online_num;
        public int max_online_num
        {
            get { return _max_online_num; }
            set { _max_online_num = value; }
        }

        private int _residue_unlock_num;
        public int residue_unlock_num
        {
            get { return _residue_unlock_num; }
            set { _residue_unlock_num = value; }
        }

        private string _expire_time;
        public string expire_time
        {
            get { return _expire_time; }
            set { _expire_time = value; }
        }

        /// <summary>
        /// Untyped and null by default, so readers must check for null and cast before use.
        /// </summary>
        private object _reserved;
        public object reserved
        {
            get { return _reserved; }
            set { _reserved = value; }
        }

        private int _durations;
        public int durations
        {
            get { return _durations; }
            set { _durations = value; }
        }

        private int _has_buy_extend;
        public int has_buy_extend
        {
            get { return _has_buy_extend; }
            set { _has_buy_extend = value; }
        }

    }
}
