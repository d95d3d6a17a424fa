/*
 * Runs the screenshot uploader against a local ImageShareServer stub. It checks the multipart form
 * that gets posted, the progress and completion events, error reporting and cancellation, plus a
 * live screen capture. xUnit builds a new instance for each test, so the constructor writes a
 * fresh image and a config that points the upload URL at the stub. Dispose removes both files and
 * stops the stub.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenvitor.CommUtilities.Screenshot;
using Zenvitor.CommUtilities.Stubs;

namespace Zenvitor.CommUtilities.Tests
{
    public class ScreenshotTests : IDisposable
    {
        private readonly ImageShareServer m_share = new ImageShareServer();
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "zv-shot-" + Guid.NewGuid().ToString("N") + ".png");

        public ScreenshotTests()
        {
            // Values 0 to 4999 cast to byte wrap every 256, and a trailing 10 is added, giving
            // 5001 bytes of varied data to compare after the round trip.
            File.WriteAllBytes(m_file, Enumerable.Range(0, 5000).Select(i => (byte)i).Concat(new byte[] { 10 }).ToArray());
            File.WriteAllText(Config.AppConfigFile, "[Server]\nImageShareUploadUrl=" + m_share.UploadUrl + "\n");
        }

        public void Dispose()
        {
            File.Delete(Config.AppConfigFile);
            File.Delete(m_file);
            m_share.Dispose();
        }

        /// <summary>
        /// Handlers are attached before StartUpload so no event is missed. The completed handler
        /// stores its args and releases the wait, and the test fails if that takes longer than 10
        /// seconds.
        /// </summary>
        private static ScreenshotUploadCompletedEventArgs Upload(ScreenshotUploader uploader, ScreenshotPassportInfo passport, Action<ScreenshotUploadProgressChangedEventArgs> progress = null)
        {
            ScreenshotUploadCompletedEventArgs completed = null;
            ManualResetEvent done = new ManualResetEvent(false);
            uploader.OnUploadProgressChanged += (s, e) => progress?.Invoke(e);
            uploader.OnUploadFileCompleted += (s, e) => { completed = e; done.Set(); };
            uploader.StartUpload(passport);
            Assert.True(done.WaitOne(10000));
            return completed;
        }

        [Fact]
        public void UploadSharesTheImage()
        {
            ImageInfo info = new ImageInfo() { FileName = m_file, Title = "My shot", Language = "German", ExpireDuration = 3600, Password = "pw" };
            ScreenshotPassportInfo passport = new ScreenshotPassportInfo() { UserId = "u1", UserEmail = "u1@zenvitor.example", UserNickName = "Nick", UserToken = "tok" };
            int last = -1;
            ScreenshotUploadCompletedEventArgs completed = Upload(new ScreenshotUploader(info), passport, e => last = e.ProgressPercentage);

            Assert.Null(completed.Error);
            // The last progress report is expected to be exactly 100 percent.
            Assert.Equal(100, last);
            // Downloading the returned URL must give back the file bytes unchanged.
            Assert.Equal(File.ReadAllBytes(m_file), new WebClient().DownloadData(completed.Url));
            Assert.Contains(Uri.EscapeDataString(completed.Url), completed.ShareTwitterUrl);
            Assert.NotEmpty(completed.ShareGoogleUrl + completed.ShareFacebookUrl + completed.SharePinterestUrl);

            // The stub keeps each received form under the URL it handed out, so every posted field
            // can be read back.
            MultipartForm form = m_share.Upload(completed.Url);
            // uid, email and author are sent encoded and decoded here; the token goes as is under
            // sylogin_hash.
            Assert.Equal("u1", Utils.DESDecode(form.Field("uid"), ""));
            Assert.Equal("u1@zenvitor.example", Utils.DESDecode(form.Field("email"), ""));
            Assert.Equal("Nick", Utils.DESDecode(form.Field("author"), ""));
            Assert.Equal("tok", form.Field("sylogin_hash"));
            Assert.Equal("My shot", form.Field("title"));
            Assert.Equal("German", form.Field("app_lang"));
            Assert.Equal("3600", form.Field("expire"));
            Assert.Equal("pw", form.Field("password"));
            Assert.NotNull(form.Field("app_name"));
            Assert.NotEmpty(form.Field("app_version"));
        }

        [Fact]
        public void UploadErrorsAndCancel()
        {
            ScreenshotUploadCompletedEventArgs anonymous = Upload(new ScreenshotUploader(new ImageInfo() { FileName = m_file }), new ScreenshotPassportInfo() { UserId = "u1" });
            // A passport with only a UserId sends no uid field at all.
            Assert.Null(m_share.Upload(anonymous.Url).Field("uid"));

            ScreenshotUploadCompletedEventArgs noNickName = Upload(new ScreenshotUploader(new ImageInfo() { FileName = m_file }), new ScreenshotPassportInfo() { UserId = "u2", UserEmail = "u2@zenvitor.example" });
            // With an email but no nickname, author is still sent and decodes to an empty string.
            Assert.Equal("", Utils.DESDecode(m_share.Upload(noNickName.Url).Field("author"), ""));

            ScreenshotUploadCompletedEventArgs missing = Upload(new ScreenshotUploader(new ImageInfo() { FileName = m_file + ".gone" }), null);
            // A missing file is reported through the completed event's Error as a
            // FileNotFoundException, not thrown. A null passport is accepted.
            Assert.IsType<FileNotFoundException>(missing.Error);

            File.WriteAllBytes(m_file, new byte[0]);
            ScreenshotUploadCompletedEventArgs empty = Upload(new ScreenshotUploader(new ImageInfo() { FileName = m_file }), null);
            Assert.Equal("No image was uploaded.", empty.Error.Message);

            File.WriteAllBytes(m_file, new byte[300000]);
            ScreenshotUploader uploader = new ScreenshotUploader(new ImageInfo() { FileName = m_file });
            // 300,000 bytes keep the upload running long enough to raise progress events.
            // Cancelling from inside the progress handler ends with Cancelled set.
            ScreenshotUploadCompletedEventArgs cancelled = Upload(uploader, null, e => uploader.CancelUpload());
            Assert.True(cancelled.Cancelled);
        }

        [Fact]
        public void CaptureScreenShowsWhatIsOnIt()
        {
            using (Form form = new Form() { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(120, 90), BackColor = Color.FromArgb(255, 0, 0), TopMost = true })
            {
                form.Show();
                // Twenty rounds of message pumping with 25 ms sleeps give the form about half a
                // second to appear and paint before the capture.
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(25);
                }
                using (Bitmap shot = (Bitmap)ScreenCapture.CaptureScreen())
                {
                    Assert.Equal(Screen.PrimaryScreen.Bounds.Size, shot.Size);
                    // 60,45 is the centre of the 120 by 90 red form placed at the screen origin.
                    // The pixel near the bottom-right corner is expected to show something else.
                    Color pixel = shot.GetPixel(60, 45);
                    Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), pixel.ToArgb());
                    Assert.NotEqual(pixel.ToArgb(), shot.GetPixel(shot.Width - 5, shot.Height - 5).ToArgb());
                }
            }
        }
    }
}
