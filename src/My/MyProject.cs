using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace Zenvitor.CommUtilities.My
{
    /// <summary>
    /// The My.Application and My.Computer objects that Visual Basic generated for the project.
    /// </summary>
    internal static class MyProject
    {
        private static ApplicationBase m_application;
        private static Computer m_computer;

        internal static ApplicationBase Application
        {
            get
            {
                if (m_application == null)
                {
                    m_application = new ApplicationBase();
                }
                return m_application;
            }
        }

        internal static Computer Computer
        {
            get
            {
                if (m_computer == null)
                {
                    m_computer = new Computer();
                }
                return m_computer;
            }
        }
    }
}
