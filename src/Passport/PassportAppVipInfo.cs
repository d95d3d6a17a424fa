/*
 * Holds membership details for a user: identity, storage quota, membership type and expiry.
 * `vip_is_expired` combines the activation flag with the expiry text to decide expiry. `ToString`
 * serializes the whole object to JSON through `Utils`.
 */
using System;
using Microsoft.VisualBasic;

namespace Zenvitor.CommUtilities.Passport
{
    public class PassportAppVipInfo
    {

        public PassportAppVipInfo()
        {
            raw_json = string.Empty;
            verify_url = string.Empty;
            uid = 0;
            nickname = string.Empty;
            email = string.Empty;
            avatar_url = string.Empty;
            vip_type = 0;
            total_space = 0L;
            used_space = 0L;
            vip_activated = false;
            vip_expired_time = string.Empty;
            license_type = string.Empty;
        }

        /// <summary>
        /// Internal, so it stays out of the public surface of the model. It is written and read
        /// only by code in this assembly.
        /// </summary>
        private string _raw_json;
        internal string raw_json
        {
            get { return _raw_json; }
            set { _raw_json = value; }
        }

        private string _verify_url;
        public string verify_url
        {
            get { return _verify_url; }
            set { _verify_url = value; }
        }

        private int _uid;
        public int uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        private string _nickname;
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        private string _email;
        public string email
        {
            get { return _email; }
            set { _email = value; }
        }

        private string _avatar_url;
        public string avatar_url
        {
            get { return _avatar_url; }
            set { _avatar_url = value; }
        }

        private int _vip_type;
        public int vip_type
        {
            get { return _vip_type; }
            set { _vip_type = value; }
        }

        /// <summary>
        /// `total_space` and `used_space` are `long` so that quotas in bytes above `int.MaxValue`
        /// still fit.
        /// </summary>
        private long _total_space;
        public long total_space
        {
            get { return _total_space; }
            set { _total_space = value; }
        }

        private long _used_space;
        public long used_space
        {
            get { return _used_space; }
            set { _used_space = value; }
        }

        private bool _vip_activated;
        /// <summary>
        /// 不要用这个来判断，用 vip_is_expired
        /// </summary>
        [Obsolete("不要用这个来判断，用 vip_is_expired")]
        public bool vip_activated
        {
            get { return _vip_activated; }
            set { _vip_activated = value; }
        }

        private string _vip_expired_time;
        public string vip_expired_time
        {
            get { return _vip_expired_time; }
            set { _vip_expired_time = value; }
        }

        private string _license_type;
        public string license_type
        {
            get { return _license_type; }
            set { _license_type = value; }
        }

        /// <summary>
        /// Defaults to expired and returns false only on one path. That path needs `vip_activated`
        /// to be true, `vip_expired_time` to parse as a date, and the day count from now to that
        /// date to be positive. An unactivated member, or an expiry text that does not parse,
        /// always counts as expired. An expiry at or before now counts as expired.
        /// </summary>
        public bool vip_is_expired
        {
            get
            {
                if (vip_activated)
                {
                    var d = DateTime.MinValue;
                    if (DateTime.TryParse(vip_expired_time, out d))
                    {
                        // `DateDiff` with `DateInterval.Day` measures from now to the expiry. Zero
                        // or below means no whole day remains, so the membership is treated as
                        // expired.
                        if (DateAndTime.DateDiff(DateInterval.Day, DateAndTime.Now, d, FirstDayOfWeek.Sunday, FirstWeekOfYear.Jan1) <= 0L)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        public override string ToString()
        {
            return Utils.SerializeObjectToJsonString(this);
        }

    }
}
