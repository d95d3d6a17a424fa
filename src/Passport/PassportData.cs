/*
 * Defines the data kept for a signed-in user: a trial tip record, the licence type enums and
 * PassportInfo, which gathers the license, user, VIP and activation key parts. Besides the single
 * activate_key_info, PassportInfo keeps activation keys per function code in activate_key_infos,
 * and for bundle keys, activate_key_bundles lists the function codes each key covers;
 * SetActivateKey and RemoveActivateInfo update both maps under the same key. GetActivateKey reads
 * them, trying a direct match first and then any bundle that lists the function, and picks the
 * bundle key with the most remaining days. CompareLicenseInfo ranks two PassportInfo objects by
 * lifetime status and remaining days.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenvitor.CommUtilities.Passport
{
    public class PassportTrialTip
    {
        private string _Desc;
        private bool _Valid;
        private int _Index;
        #region 
        /// <summary>
        /// 提示信息
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string Desc
        {
            get
            {
                return _Desc;
            }
            set
            {
                _Desc = value;
            }
        }

        /// <summary>
        /// 是否有效
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool Valid
        {
            get
            {
                return _Valid;
            }
            set
            {
                _Valid = value;
            }
        }

        /// <summary>
        /// 使用次数
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        /// <summary>
        /// A new tip is valid, has no text and keeps Index at -1 until a count is set.
        /// </summary>
        public PassportTrialTip()
        {
            this.Desc = "";
            this.Valid = true;
            this.Index = -1;
        }
        #endregion
    }

    public class PassportInfo
    {
        #region Constructor & Enums
        public enum PassportLicenseType
        {
            trial = 0,
            daily = 1,
            monthly = 2,
            quarterly = 3,
            yearly = 4,
            lifetime = 5
        }
        internal enum ProductLicenseType
        {
            free = 0,
            personal = 1,
            commercial = 2,
        }

        /// <summary>
        /// Every part and both maps are created up front, so SetActivateKey and GetActivateKey can
        /// use the maps without a null check, unless a setter later assigns null.
        /// </summary>
        public PassportInfo()
        {
            license_info = new PassportLicenseInfo();
            user_info = new PassportUserInfo();
            app_vip_info = new PassportAppVipInfo();
            activate_key_info = new PassportActivateKeyInfo();
            activate_key_infos = new Dictionary<string, PassportActivateKeyInfo>();
            activate_key_bundles = new Dictionary<string, string[]>();
        }
        #endregion

        #region Private Member
        PassportLicenseInfo _license_info;
        PassportUserInfo _user_info;
        PassportAppVipInfo _app_vip_info;
        PassportActivateKeyInfo _activate_key_info;
        Dictionary<string, PassportActivateKeyInfo> _activate_key_infos;
        Dictionary<string, string[]> _activate_key_bundles;
        #endregion

        #region Public Properties
        public PassportLicenseInfo license_info
        {
            get { return _license_info; }
            set { _license_info = value; }
        }

        public PassportUserInfo user_info
        {
            get { return _user_info; }
            set { _user_info = value; }
        }

        public PassportAppVipInfo app_vip_info
        {
            get { return _app_vip_info; }
            set { _app_vip_info = value; }
        }
        public PassportActivateKeyInfo activate_key_info
        {
            get { return _activate_key_info; }
            set { _activate_key_info = value; }
        }

        /// <summary>
        /// Always returns true, so in CompareLicenseInfo the test that x is valid and y is not can
        /// never pass.
        /// </summary>
        internal bool is_valid_user_ctoken
        {
            get
            {
                return true;
            }
        }


        #endregion

        /// <summary>
        /// Replaces the user, license and activation key parts with new empty objects; app_vip_info
        /// and the two activation key maps keep their contents.
        /// </summary>
        public void ResetInfo()
        {
            this.user_info = new PassportUserInfo();
            this.license_info = new PassportLicenseInfo();
            this.activate_key_info = new PassportActivateKeyInfo();
        }

        /// <summary>
        /// 比指两个Passport Info中的授权剩余情况
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static int CompareLicenseInfo(ref PassportInfo x, ref PassportInfo y)
        {
            try
            {
                // x and y are passed by ref, so a null argument, or one without license_info, is
                // also replaced with a new PassportInfo in the caller's variable.
                if (x == null || x.license_info == null) x = new PassportInfo();
                if (y == null || y.license_info == null) y = new PassportInfo();

                // A lifetime x is checked first, so two lifetime licences give 1; a lifetime y
                // wins only when x is not lifetime.
                if (x.license_info.is_lifetime == true) return 1;

                if (y.license_info.is_lifetime == true) return -1;

                int xx = x.license_info.remain_days;
                int yy = y.license_info.remain_days;

                // Equal remaining days also give 1; e.g. 30 vs 30 gives 1, 30 vs 10 gives 1, and
                // 10 vs 30 gives -1, since the else branch always yields -1 while
                // is_valid_user_ctoken is always true.
                if (xx >= yy)
                {
                    return 1;
                }
                else
                {
                    if (x.is_valid_user_ctoken && !y.is_valid_user_ctoken)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and ranks y above x.
                Logger.e(ex);
                return -1;
            }
        }

        /// <summary>
        /// 兼容老条件(显示计数类)
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public Dictionary<string, PassportActivateKeyInfo> activate_key_infos
        {
            get
            {
                return _activate_key_infos;
            }
            set
            {
                _activate_key_infos = value;
            }
        }

        public Dictionary<string, string[]> activate_key_bundles
        {
            get
            {
                return _activate_key_bundles;
            }
            set
            {
                _activate_key_bundles = value;
            }
        }

        /// <summary>
        /// Adds the key for func or replaces the one there; a null func makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public void SetActivateKey(string func, PassportActivateKeyInfo info)
        {
            if (activate_key_infos.ContainsKey(func))
            {
                activate_key_infos[func] = info;
            }
            else
            {
                activate_key_infos.Add(func, info);
            }
        }

        /// <summary>
        /// Also records which function codes the key covers, so GetActivateKey can find it under
        /// any of those codes.
        /// </summary>
        public void SetActivateKey(string func, PassportActivateKeyInfo info, string[] functionCodes)
        {
            if (activate_key_infos.ContainsKey(func))
            {
                activate_key_infos[func] = info;
            }
            else
            {
                activate_key_infos.Add(func, info);
            }
            if (activate_key_bundles.ContainsKey(func))
            {
                activate_key_bundles[func] = functionCodes;
            }
            else
            {
                activate_key_bundles.Add(func, functionCodes);
            }
        }

        public PassportActivateKeyInfo GetActivateKey(string func)
        {
            //返回对应的功能，若没有则返回一个空
            if (activate_key_infos != null && activate_key_infos.ContainsKey(func))
            {
                return activate_key_infos[func];
            }
            else
            {
                if (activate_key_bundles != null)
                {
                    List<PassportActivateKeyInfo> waiting_keys = new List<PassportActivateKeyInfo>();

                    foreach (var item in activate_key_infos)
                    {
                        var key = item.Key;
                        //是包约的
                        if (activate_key_bundles.ContainsKey(key) && Utils.InArray(func, activate_key_bundles[key]))
                        {
                            waiting_keys.Add(item.Value);
                        }
                    }

                    if (waiting_keys.Count > 0)
                    {
                        // Starting the maximum at 0 with a strict greater-than means a key needs
                        // at least one remaining day to be chosen, and on a tie the first key in
                        // enumeration order wins; e.g. bundle keys with 30 and 90 days give the
                        // 90-day key, while keys with 0 and -5 days give null.
                        int max_remain_day = 0;
                        PassportActivateKeyInfo selected_key = null;
                        foreach (var item in waiting_keys)
                        {
                            if (item.remain_days > max_remain_day) //最大的剩余天数
                            {
                                selected_key = item;
                                max_remain_day = item.remain_days;
                            }
                        }
                        // The chosen object is the same instance stored in activate_key_infos, so
                        // setting function_code changes the stored entry too, and a later lookup
                        // for another function overwrites it again.
                        if (selected_key != null)
                            selected_key.function_code = func;
                        return selected_key;
                    }
                }
                // Also reached when activate_key_bundles is null, so callers have to handle a null
                // result.
                return null;
            }
        }

        public void RemoveActivateInfo(string func)

        {
            // A null or empty func is ignored, and each map is cleaned separately, so a key stored
            // without a bundle is still removed.
            if (!string.IsNullOrEmpty(func) && activate_key_infos != null && activate_key_infos.ContainsKey(func))
            {
                activate_key_infos.Remove(func);
            }
            if (!string.IsNullOrEmpty(func) && activate_key_bundles != null && activate_key_bundles.ContainsKey(func))
            {
                activate_key_bundles.Remove(func);
            }
        }
    }
}
