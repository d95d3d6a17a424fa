/*
 * Keeps one PassportInfo and exposes login state, activation state and user fields from it through
 * internal read-only properties. Each property first checks that the info object and its user_info
 * or license_info part exist, and falls back to false or String.Empty, so callers never null-check
 * the containers. The constructor fills a table of default window sizes keyed by page name and
 * clears the unlimited flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.VisualBasic;
using System.Management;
using Zenvitor.CommUtilities.Passport;

namespace Zenvitor.CommUtilities.Passport
{
    /// <summary>
    /// Obsolete with error set to true turns every reference to this class into a compile error, so
    /// any use elsewhere has to go before the project builds.
    /// </summary>
    [Obsolete("", true)]
    public class Passport
    {
        #region Members
        PassportInfo m_passport_info;
        /// <summary>
        /// Maps a page name to a width and height in pixels; e.g. "account" maps to 690 x 413, and
        /// both "login" and "activate" map to 400 x 500.
        /// </summary>
        System.Collections.Generic.Dictionary<string, System.Drawing.Size> m_default_sizes;
        bool m_use_unlimited_passport_info;
        #endregion


        #region Constructors
        public Passport()
        {
            this.m_passport_info = new PassportInfo();
            this.m_default_sizes = new System.Collections.Generic.Dictionary<string, System.Drawing.Size>
            {
                {"login",new System.Drawing.Size(400,500)},
                {"activate",new System.Drawing.Size(400,500)},
                {"account",new System.Drawing.Size(690,413)},
                {"message",new System.Drawing.Size(690,369)},
                {"purchase",new System.Drawing.Size(600,490)},
                {"usersgroup",new System.Drawing.Size(690,413)}
            };

            this.m_use_unlimited_passport_info = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Being logged in depends only on a non-empty uid; ctoken and the licence are not
        /// consulted, so a user with an expired licence still counts as logged in.
        /// </summary>
        internal bool IsLogged
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return false;
                }
                else
                {
                    return !String.IsNullOrEmpty(m_passport_info.user_info.uid); ;
                }
            }
        }

        /// <summary>
        /// Any non-zero is_activated counts as activated, not just 1.
        /// </summary>
        internal bool IsActivated
        {
            get
            {
                if (m_passport_info == null || m_passport_info.license_info == null)
                {
                    return false;
                }
                else
                {
                    return m_passport_info.license_info.is_activated != 0;
                }
            }
        }

        /// <summary>
        /// Defined as the inverse of IsActivated, so a passport with no license_info reads as
        /// expired rather than unknown.
        /// </summary>
        internal bool IsExpired
        {
            get
            {
                return !IsActivated;
            }
        }

        /// <summary>
        /// The String.Empty fallback covers only a missing user_info; if user_info exists but email
        /// is null, null is returned, and the same holds for the other user and licence properties
        /// below.
        /// </summary>
        internal String UserEmail
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.email;
                }
            }
        }

        internal String UserID
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.uid;
                }
            }
        }

        internal String UserToken
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.ctoken;
                }
            }
        }

        internal String UserSyLoginHash
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.sylogin_hash;
                }
            }
        }

        internal String UserIdentityToken
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.identity_token;
                }
            }
        }

        internal string UserNickName
        {
            get
            {
                if (m_passport_info == null || m_passport_info.user_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.user_info.nickname;
                }
            }
        }

        /// <summary>
        /// Returns the raw string from license_info; it is not converted to the
        /// PassportInfo.PassportLicenseType enum.
        /// </summary>
        internal string PassportLicenseType
        {
            get
            {
                if (m_passport_info == null || m_passport_info.license_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.license_info.passport_license_type;
                }
            }
        }

        internal string ProductLicenseType
        {
            get
            {
                if (m_passport_info == null || m_passport_info.license_info == null)
                {
                    return String.Empty;
                }
                else
                {
                    return m_passport_info.license_info.product_license_type;
                }
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Subscribers receive the sender and a string payload through the nested delegate type
        /// declared below.
        /// </summary>
        public event OnPassportActivatedStatusChangedEventHandler OnPassportActivatedStatusChanged;
        public delegate void OnPassportActivatedStatusChangedEventHandler(object sender, string e);
        #endregion
    }
}
