/*
 * Detects a running copy of the application through a named mutex keyed by the entry assembly's
 * full name; ReleaseMutex closes the stored handle.
 */
using System;
using System.Threading;
using System.Reflection;

namespace Zenvitor.CommUtilities
{
    public class SingleInstance
    {
        #region Property
        private static Mutex _Mutex = null;
        public static Mutex Mutex
        {
            get { return _Mutex; }
            set { _Mutex = value; }
        }
        #endregion 

        #region Public methods
        public static bool CreateMutex()
        {
            bool instanceExisted = false;
            try
            {
                // The out value is true when this call created the mutex. The method therefore
                // returns true for the first instance and false when the name already exists or
                // construction throws.
                Mutex = new Mutex(true, Assembly.GetEntryAssembly().FullName, out instanceExisted);
            }
            catch (Exception)
            {
            }

            return instanceExisted;
        }

        public static void ReleaseMutex()
        {
            try
            {

                if (Mutex != null)
                {
                    Mutex.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion 
    }
}
