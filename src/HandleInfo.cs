/*
 * Pairs an IntPtr handle with a class-name string, starting as a zero handle and empty name.
 */
using System;

namespace Zenvitor.CommUtilities
{
    public class HandleInfo
    {
        private IntPtr _Handle;
        private string _ClassName;

        public HandleInfo()
        {
            Handle = IntPtr.Zero;
            ClassName = string.Empty;
        }

        public IntPtr Handle
        {
            get { return _Handle; }
            set { _Handle = value; }
        }

        public string ClassName
        {
            get { return _ClassName; }
            set { _ClassName = value; }
        }

        public override string ToString()
        {
            // For example, handle 1234 with class "Button" gives "1234: Button".
            return string.Format("{0}: {1}", Handle, ClassName);
        }
    }

}
