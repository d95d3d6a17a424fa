/*
 * Holds the license state shared by account and activation-key licenses. The constructor seeds a
 * trial license that is not activated and has no expiry and no remaining days. Subclasses add
 * their own fields on top of this state. `expire_date` is the only member that changes a value
 * when it is read.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace Zenvitor.CommUtilities.Passport
{
    public class PassportBaseLicenseInfo
    {

        /// <summary>
        /// Starts as a trial license, so `is_lifetime` is false until a caller sets the type to the
        /// lifetime name.
        /// </summary>
        public PassportBaseLicenseInfo()
        {
            passport_license_type = PassportInfo.PassportLicenseType.trial.ToString();
            product_license_type = "";
            m_expire_date = string.Empty;
            is_activated = 0;
            will_expire = 0;
            remain_days = 0;
        }

        /// <summary>
        /// True only when `passport_license_type` exactly equals the enum name `lifetime`. The last
        /// argument `false` makes the comparison binary, so it is case-sensitive.
        /// </summary>
        internal bool is_lifetime
        {
            get { return Operators.CompareString(passport_license_type, PassportInfo.PassportLicenseType.lifetime.ToString(), false) == 0; }
        }

        private string _passport_license_type;
        public string passport_license_type
        {
            get { return _passport_license_type; }
            set { _passport_license_type = value; }
        }

        private string _product_license_type;
        public string product_license_type
        {
            get { return _product_license_type; }
            set { _product_license_type = value; }
        }

        private string m_expire_date;
        /// <summary>
        /// Reading returns a reformatted value when the stored text parses as a date. A full
        /// timestamp comes back as only its date, in the current culture's short format. Empty or
        /// non-date text comes back unchanged. Writing always stores the raw text.
        /// </summary>
        public string expire_date
        {
            get
            {
                string _ret;
                DateTime dt = default(DateTime);
                if (DateTime.TryParse(m_expire_date, out dt))
                {
                    _ret = dt.ToShortDateString();
                }
                else
                {
                    _ret = m_expire_date;
                }
                return _ret;
            }
            set { m_expire_date = value; }
        }

        private int _is_activated;
        public int is_activated
        {
            get { return _is_activated; }
            set { _is_activated = value;  }
        }

        private int _will_expire;
        public int will_expire
        {
            get { return _will_expire; }
            set { _will_expire = value; }
        }

        private int _remain_days;
        public int remain_days
        {
            get { return _remain_days; }
            set { _remain_days = value; }
        }

    }
}
