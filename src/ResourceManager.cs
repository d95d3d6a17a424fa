/*
 * Picks between two parallel sets of bitmap resources according to the horizontal DPI scale factor
 * reported by DpiHelper. Both tables implement IResourceTable with the same properties, so callers
 * read images through ResMgr.Table without knowing which set is in use. LargeResourceTable returns
 * the _2x resources and NormalResourceTable the plain ones. Table makes the choice once, on first
 * access, and keeps it in a static field, while GetImage tests the scale factor again on every
 * call for images passed in directly. Both places use a strict 1.5 threshold, so a factor of
 * exactly 1.5 gets the normal images.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities
{
    public class ResMgr
    {
        /// <summary>
        /// Shared by every caller for the rest of the process. It stays null until Table is first
        /// read and is never reset here, so a later change in DpiScaleFactorX does not switch
        /// tables.
        /// </summary>
        private static IResourceTable m_resource_table = null;

        /// <summary>
        /// All useful members are static; an instance carries no state.
        /// </summary>
        public ResMgr()
        {
        }

        /// <summary>
        /// Get the resource table by scale factor.
        /// </summary>
        internal static IResourceTable Table
        {
            get
            {
                // The table is built only on the first read; every later read returns the same
                // instance.
                if (m_resource_table == null)
                {
                    // The test is strictly greater than 1.5: a factor of 1.75 selects the large
                    // table, while 1.5 and 1.25 fall through to the normal one.
                    if (DpiHelper.DpiScaleFactorX > 1.5)
                    {
                        m_resource_table = new LargeResourceTable();
                    }
                    else
                    {
                        // Chosen for any factor of 1.5 or less, including factors below 1.0.
                        m_resource_table = new NormalResourceTable();
                    }
                }
                return m_resource_table;
            }
        }

        /// <summary>
        /// Get Image. If the scale factor is greater than 1.5, return largeImage, else return normalImage.
        /// </summary>
        /// <param name="normalImage"></param>
        /// <param name="largeImage"></param>
        /// <returns></returns>
        internal static Image GetImage(Image normalImage, Image largeImage)
        {
            Image retImage;
            // Uses the same threshold as Table but is evaluated on each call, so the result
            // follows the current DpiScaleFactorX rather than the value in force when the table
            // was cached. Neither argument is checked, so a null passed for the chosen size is
            // returned as null.
            if (DpiHelper.DpiScaleFactorX > 1.5)
            {
                retImage = largeImage;
            }
            else
            {
                retImage = normalImage;
            }
            return retImage;
        }
    }

    /// <summary>
    /// Used when the scale factor is above 1.5. Each property returns the _2x variant of its
    /// resource, except Loading, which returns the same resource as the normal table.
    /// </summary>
    class LargeResourceTable : IResourceTable
    {
        #region Image Public
       
        public System.Drawing.Image ImageUpdate
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.update_2x;
            }
        }
       
        public System.Drawing.Image ImageFeedback
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.feedback_2x;
            }
        }
       
        public System.Drawing.Image ImageStateSuccess
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.stateSuccess_2x;
            }
        }
        #endregion
        #region Image Specific
        #region Passport
       
        /// <summary>
        /// The Passport images come from the account_* resources plus unlimited_logo.
        /// </summary>
        public System.Drawing.Image PassportLimit
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_limit_2x;
            }
        }
       
        public System.Drawing.Image PassportRight
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_right_2x;
            }
        }
       
        /// <summary>
        /// PassportCry is backed by the account_trial image.
        /// </summary>
        public System.Drawing.Image PassportCry
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_trial_2x;
            }
        }
       
        public System.Drawing.Image UnlimitedLogo
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.unlimited_logo_2x;
            }
        }
        #endregion
        #region Control box

       
        /// <summary>
        /// Each caption button has three states, Normal, Down and Hover, mapped to the matching
        /// *_normal_2x, *_down_2x and *_hover_2x resources.
        /// </summary>
        public System.Drawing.Image BtnControlboxCloseNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_normal_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxCloseDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_down_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxCloseHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_hover_2x;
            }
        }

       
        public System.Drawing.Image BtnControlboxMinNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_normal_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxMinDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_down_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxMinHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_hover_2x;
            }
        }

       
        public System.Drawing.Image BtnControlboxMaxNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_normal_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxMaxDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_down_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxMaxHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_hover_2x;
            }
        }

       
        /// <summary>
        /// The Restore button states come from the orig_* resources.
        /// </summary>
        public System.Drawing.Image BtnControlboxRestoreNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_normal_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxRestoreDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_down_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxRestoreHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_hover_2x;
            }
        }

       
        /// <summary>
        /// The normal Back state is goBack_2x with no _normal suffix, unlike the other buttons;
        /// Down and Hover add their suffix.
        /// </summary>
        public System.Drawing.Image BtnControlboxBackNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxBackDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack_down_2x;
            }
        }
       
        public System.Drawing.Image BtnControlboxBackHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack_hover_2x;
            }
        }
        #endregion
        #region Web browser

       
        /// <summary>
        /// No _2x variant is used here, so this image is not scaled with DPI.
        /// </summary>
        public System.Drawing.Image Loading
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.loading_web_page;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Used at scale factors of 1.5 and below. It exposes the same properties as LargeResourceTable
    /// and returns the unsuffixed resource for each. Adding a member to IResourceTable requires
    /// adding it to both classes.
    /// </summary>
    class NormalResourceTable : IResourceTable
    {
        #region Image Public
       
        public System.Drawing.Image ImageUpdate
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.update;
            }
        }
       
        public System.Drawing.Image ImageFeedback
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.feedback;
            }
        }
       
        public System.Drawing.Image ImageStateSuccess
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.stateSuccess;
            }
        }
        #endregion
        #region Image Specific

        #region Passport
       
        public System.Drawing.Image PassportLimit
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_limit;
            }
        }
       
        public System.Drawing.Image PassportRight
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_right;
            }
        }
       
        /// <summary>
        /// As in the large table, PassportCry maps to account_trial.
        /// </summary>
        public System.Drawing.Image PassportCry
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.account_trial;
            }
        }
       
        public System.Drawing.Image UnlimitedLogo
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.unlimited_logo;
            }
        }
        #endregion
        #region Control box

       
        public System.Drawing.Image BtnControlboxCloseNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_normal;
            }
        }

       
        public System.Drawing.Image BtnControlboxCloseDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_down;
            }
        }
       
        public System.Drawing.Image BtnControlboxCloseHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.close_hover;
            }
        }
       
        public System.Drawing.Image BtnControlboxMinNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_normal;
            }
        }
       
        public System.Drawing.Image BtnControlboxMinDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_down;
            }
        }
       
        public System.Drawing.Image BtnControlboxMinHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.min_hover;
            }
        }

       
        public System.Drawing.Image BtnControlboxMaxNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_normal;
            }
        }
       
        public System.Drawing.Image BtnControlboxMaxDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_down;
            }
        }
       
        public System.Drawing.Image BtnControlboxMaxHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.max_hover;
            }
        }

       
        /// <summary>
        /// The Restore states map to orig_normal, orig_down and orig_hover.
        /// </summary>
        public System.Drawing.Image BtnControlboxRestoreNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_normal;
            }
        }
       
        public System.Drawing.Image BtnControlboxRestoreDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_down;
            }
        }
       
        public System.Drawing.Image BtnControlboxRestoreHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.orig_hover;
            }
        }

       
        /// <summary>
        /// The normal Back state is goBack itself; only Down and Hover carry a suffix.
        /// </summary>
        public System.Drawing.Image BtnControlboxBackNormal
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack;
            }
        }
       
        public System.Drawing.Image BtnControlboxBackDown
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack_down;
            }
        }
       
        public System.Drawing.Image BtnControlboxBackHover
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.goBack_hover;
            }
        }
        #endregion
        #region Web browser

       
        /// <summary>
        /// This is the same resource as the large table's Loading.
        /// </summary>
        public System.Drawing.Image Loading
        {
            get
            {
                return Zenvitor.CommUtilities.My.Resources.Resources.loading_web_page;
            }
        }
        #endregion
        #endregion
    }

}
