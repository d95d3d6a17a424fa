using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.CommUtilities;

namespace TitleBarDemo
{
    /// <summary>
    /// A product window with the library's title bar: its buttons close, minimise and maximise the
    /// form, and the body shows a common text and a catalogue entry.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            CommInfo.AppInfo = new CommAppInfo() { Language = "German" };
            CommProduct.CommProductInfo product = CommProduct.GetProductInfo(CommProduct.enumProductID.VideoEditorPro, "German", "");

            Form form = new Form() { Size = new Size(520, 260), StartPosition = FormStartPosition.CenterScreen };
            XContainer titleBar = new XContainer()
            {
                ContainerForm = form,
                Text = product.Name,
                ControlboxCloseButtonEnabled = true,
                ControlboxMaximumButtonEnabled = true,
                ControlboxMinimumButtonEnabled = true
            };
            titleBar.OnButtonClicked += (button, e) =>
            {
                if (button == XContainer.ButtonType.Close)
                    form.Close();
                else if (button == XContainer.ButtonType.Minimum)
                    form.WindowState = FormWindowState.Minimized;
                else if (button == XContainer.ButtonType.Maximum)
                    form.WindowState = form.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            };
            titleBar.Controls.Add(new Label()
            {
                Dock = DockStyle.Fill,
                ForeColor = Color.Gainsboro,
                Padding = new Padding(10),
                Text = string.Format("{0}\n{1}\n{2}\n\n[{3}]", product.Name, product.HomeUrl, product.CopyRight, Lang.GetComm("Close"))
            });
            form.Controls.Add(titleBar);
            Application.Run(form);
        }
    }
}
