using System.Drawing;

namespace Zenvitor.CommUtilities.My.Resources
{
    /// <summary>
    /// The library's images, each read from its embedded PNG (Resources folder).
    /// </summary>
    internal static class Resources
    {
        private static Image GetImage(string name)
        {
            return Image.FromStream(Utils.GetResource("Resources." + name + ".png"));
        }

        internal static Image account_limit
        {
            get { return GetImage("account_limit"); }
        }

        internal static Image account_limit_2x
        {
            get { return GetImage("account_limit_2x"); }
        }

        internal static Image account_right
        {
            get { return GetImage("account_right"); }
        }

        internal static Image account_right_2x
        {
            get { return GetImage("account_right_2x"); }
        }

        internal static Image account_trial
        {
            get { return GetImage("account_trial"); }
        }

        internal static Image account_trial_2x
        {
            get { return GetImage("account_trial_2x"); }
        }

        internal static Image close_down
        {
            get { return GetImage("close_down"); }
        }

        internal static Image close_down_2x
        {
            get { return GetImage("close_down_2x"); }
        }

        internal static Image close_hover
        {
            get { return GetImage("close_hover"); }
        }

        internal static Image close_hover_2x
        {
            get { return GetImage("close_hover_2x"); }
        }

        internal static Image close_normal
        {
            get { return GetImage("close_normal"); }
        }

        internal static Image close_normal_2x
        {
            get { return GetImage("close_normal_2x"); }
        }

        internal static Image feedback
        {
            get { return GetImage("feedback"); }
        }

        internal static Image feedback_2x
        {
            get { return GetImage("feedback_2x"); }
        }

        internal static Image goBack
        {
            get { return GetImage("goBack"); }
        }

        internal static Image goBack_2x
        {
            get { return GetImage("goBack_2x"); }
        }

        internal static Image goBack_down
        {
            get { return GetImage("goBack_down"); }
        }

        internal static Image goBack_down_2x
        {
            get { return GetImage("goBack_down_2x"); }
        }

        internal static Image goBack_hover
        {
            get { return GetImage("goBack_hover"); }
        }

        internal static Image goBack_hover_2x
        {
            get { return GetImage("goBack_hover_2x"); }
        }

        internal static Image max_down
        {
            get { return GetImage("max_down"); }
        }

        internal static Image max_down_2x
        {
            get { return GetImage("max_down_2x"); }
        }

        internal static Image max_hover
        {
            get { return GetImage("max_hover"); }
        }

        internal static Image max_hover_2x
        {
            get { return GetImage("max_hover_2x"); }
        }

        internal static Image max_normal
        {
            get { return GetImage("max_normal"); }
        }

        internal static Image max_normal_2x
        {
            get { return GetImage("max_normal_2x"); }
        }

        internal static Image min_down
        {
            get { return GetImage("min_down"); }
        }

        internal static Image min_down_2x
        {
            get { return GetImage("min_down_2x"); }
        }

        internal static Image min_hover
        {
            get { return GetImage("min_hover"); }
        }

        internal static Image min_hover_2x
        {
            get { return GetImage("min_hover_2x"); }
        }

        internal static Image min_normal
        {
            get { return GetImage("min_normal"); }
        }

        internal static Image min_normal_2x
        {
            get { return GetImage("min_normal_2x"); }
        }

        internal static Image orig_down
        {
            get { return GetImage("orig_down"); }
        }

        internal static Image orig_down_2x
        {
            get { return GetImage("orig_down_2x"); }
        }

        internal static Image orig_hover
        {
            get { return GetImage("orig_hover"); }
        }

        internal static Image orig_hover_2x
        {
            get { return GetImage("orig_hover_2x"); }
        }

        internal static Image orig_normal
        {
            get { return GetImage("orig_normal"); }
        }

        internal static Image orig_normal_2x
        {
            get { return GetImage("orig_normal_2x"); }
        }

        internal static Image stateSuccess
        {
            get { return GetImage("stateSuccess"); }
        }

        internal static Image stateSuccess_2x
        {
            get { return GetImage("stateSuccess_2x"); }
        }

        internal static Image unlimited_logo
        {
            get { return GetImage("unlimited_logo"); }
        }

        internal static Image unlimited_logo_2x
        {
            get { return GetImage("unlimited_logo_2x"); }
        }

        internal static Image update
        {
            get { return GetImage("update"); }
        }

        internal static Image update_2x
        {
            get { return GetImage("update_2x"); }
        }

        internal static Image loading_web_page
        {
            get { return GetImage("loading_web_page"); }
        }
    }
}
