/*
 * Represents a license obtained from an activation key. It reuses the base license state and adds
 * the key, a function code and a state string. It can serialize itself to JSON, turn into form
 * fields for posting, and copy itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Zenvitor.CommUtilities.Passport
{
    public class PassportActivateKeyInfo : PassportBaseLicenseInfo, ICloneable
    {
        public PassportActivateKeyInfo()
        {
            activate_key = string.Empty;
            function_code = string.Empty;
            state = string.Empty;
        }

        private string _activate_key;
        public string activate_key
        {
            get { return _activate_key; }
            set { _activate_key = value; }
        }

        private string _function_code;
        public string function_code
        {
            get { return _function_code; }
            set { _function_code = value; }
        }

        private string _state;
        public string state
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// The value -2 in `is_activated` marks an expired key here.
        /// </summary>
        public bool is_expired
        {
            get { return is_activated == -2; }
        }

        /// <summary>
        /// Hides the base `will_expire` and derives its value from `remain_days`. It is 1 only for
        /// 1 to 9 days; for example 5 gives 1, while 10 or 0 gives 0. Code that holds the object as
        /// `PassportBaseLicenseInfo` still reads the stored base value.
        /// </summary>
        public int will_expire
        {
            get
            {
                if (remain_days > 0 && remain_days < 10)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Only the key and the function code are posted. No license state goes into the form.
        /// </summary>
        public Dictionary<string, string> ToPostPair()
        {
            return new Dictionary<string, string>
            {
                { "activate_key", activate_key },
                { "function_code", function_code }
            };
        }

        /// <summary>
        /// `MemberwiseClone` makes a shallow copy. Strings are immutable, so the copy is
        /// independent for every field in this class.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone() as PassportActivateKeyInfo;
        }

    }

}
