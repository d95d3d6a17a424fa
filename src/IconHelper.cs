/*
 * Extracts the first icon embedded in an executable and saves it as a PNG image. SaveIcon calls
 * PrivateExtractIcons twice. The first call passes null buffers and zero sizes to learn how many
 * icons the file holds. The second call passes arrays of that length to receive the handles at
 * 256x256. Only the first handle is turned into a bitmap, and the finally block passes every slot
 * of the handle array to DestroyIcon even if saving throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace Zenvitor.CommUtilities
{
    public class IconHelper
    {
        public IconHelper()
        {

        }

        /// <summary>
        /// PrivateExtractIcons ，用来取得图标个数以及获取IconHandle
        /// </summary>
        /// <param name="lpszFile">exe文件的路径</param>
        /// <param name="nIconIndex">提取第几个图标，为第一个</param>
        /// <param name="cxIcon">参数为获取（大尺寸，小尺寸）再或者为（XY,XY）？</param>
        /// <param name="cyIcon"></param>
        /// <param name="phicon">方法执行成功之后返回找到的图标数组指针</param>
        /// <param name="piconid">返回找到的图标编号</param>
        /// <param name="nIcons">想要获取的图标数量</param>
        /// <param name="flags">此方法必须填写的参数填写为0</param>
        /// <returns>返回exe所找到的图标数量</returns>
        [DllImport("User32.dll")]
        public static extern int PrivateExtractIcons(string lpszFile, int nIconIndex, int cxIcon, int cyIcon, IntPtr[] phicon, int[] piconid, int nIcons, int flags);

        /// <summary>
        /// DestroyIcon，用来释放掉DNA所创建的Icon使用的内存
        /// </summary>
        /// <param name="hIcon">需要释放的IconHandle</param>
        /// <returns>bool</returns>
        [DllImport("User32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// 从EXE获取ICON
        /// </summary>
        /// <param name="exePath"></param>
        /// <param name="iconPath"></param>
        public static void SaveIcon(string exePath, string iconPath)
        {
            // 获取总共的图标数量
            int iconCount = PrivateExtractIcons(exePath, 0, 0, 0, null, null, 0, 0);
            // A count of zero or less means the file has no icons or could not be read, so nothing
            // is written.
            if (iconCount <= 0)
            {
                return;
            }
            // Both arrays are sized from the first call's count, which is also passed as nIcons in
            // the second call.
            IntPtr[] Hicons = new IntPtr[iconCount];
            int[] iconIds = new int[iconCount];
            // 获取所有的图标句柄
            PrivateExtractIcons(exePath, 0, 256, 256, Hicons, iconIds, iconCount, 0);
            
            // 提取第一个图标的信息(通常表达exe的图标，exe右键属性看到的那个图标)
            try
            {
                // Disposing the managed Icon here is separate from releasing the native handles,
                // which the finally block below does.
                using (System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(Hicons[0]))
                {
                    using (Bitmap bmp = icon.ToBitmap())
                    {
                        // The output is always PNG data, whatever extension iconPath has.
                        bmp.Save(iconPath, ImageFormat.Png);
                    }
                }
            }
            finally
            {
                foreach (IntPtr hicon in Hicons)
                {
                    DestroyIcon(hicon);
                }
            }
        }
    }
}
