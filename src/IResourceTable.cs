using System.Drawing;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// The images that callers read through ResMgr.Table, at the current DPI.
    /// </summary>
    internal interface IResourceTable
    {
        Image BtnControlboxCloseNormal { get; }
        Image BtnControlboxCloseDown { get; }
        Image BtnControlboxCloseHover { get; }
        Image BtnControlboxMinNormal { get; }
        Image BtnControlboxMaxNormal { get; }
        Image BtnControlboxRestoreNormal { get; }
        Image BtnControlboxBackNormal { get; }
    }
}
