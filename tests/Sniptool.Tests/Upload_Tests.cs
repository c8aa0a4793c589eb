using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Sniptool;
using Sniptool.Properties;
using Stand_In;
using Xunit;

namespace Sniptool.Tests
{
    /// <summary>
    /// The upload of a capture to the image host (here the stand-in) and its history.
    /// </summary>
    public class Upload_Tests : IDisposable
    {
        private readonly string home = Path.Combine(Path.GetTempPath(), "sniptool_tests_" + Guid.NewGuid().ToString("N"));
        private readonly string image = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
        private readonly Stand_In_Server server;

        public Upload_Tests()
        {
            // The user's data folder lies in the documents folder of the home folder.
            Environment.SetEnvironmentVariable("HOME", home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4, 5 });
            // Binding port 0 lets the system pick a free port; the probe stops at once so the
            // server can bind that number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new Stand_In_Server(port, "test-client", null);
            server.Start();
            Settings.Default.Upload_Url = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            server.Stop();
            File.Delete(image);
            if (Directory.Exists(home))
            {
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void Upload_returns_a_link_to_the_same_bytes_and_keeps_it_in_the_history()
        {
            Settings.Default.Upload_Client_ID = "test-client";

            ImGur_Upload_File result = ImgGur_Helper.PostToImgur(image);

            Assert.True(result.success);
            using (HttpClient client = new HttpClient())
            {
                // Downloading the returned link must give back exactly the bytes that were
                // uploaded.
                Assert.Equal(File.ReadAllBytes(image), client.GetByteArrayAsync(result.data.link).Result);
            }
            // The history path must follow the HOME variable set in the constructor, so these
            // tests write only inside the temporary folder.
            Assert.StartsWith(home, ImgGur_Helper.History_File);
            ImGur_Image kept = Assert.Single(ImgGur_Helper.Load_History());
            Assert.Equal(result.data.link, kept.link);
            Assert.Equal(result.data.deletehash, kept.deletehash);
        }

        [Fact]
        public void A_refused_client_id_throws_and_adds_nothing_to_the_history()
        {
            Settings.Default.Upload_Client_ID = "wrong-client";

            Assert.ThrowsAny<Exception>(() => ImgGur_Helper.PostToImgur(image));
            // A failed upload must leave the history empty rather than record an entry.
            Assert.Empty(ImgGur_Helper.Load_History());
        }

        [Fact]
        public void Uploads_are_appended_to_the_history_and_an_unreadable_history_starts_anew()
        {
            Settings.Default.Upload_Client_ID = "test-client";
            Directory.CreateDirectory(Path.GetDirectoryName(ImgGur_Helper.History_File));
            // Garbage content makes the history unreadable; the first upload is expected to
            // replace it instead of failing.
            File.WriteAllText(ImgGur_Helper.History_File, "not a history");

            ImGur_Upload_File first = ImgGur_Helper.PostToImgur(image);
            ImGur_Upload_File second = ImgGur_Helper.PostToImgur(image);

            // Order matters: the history lists the first upload before the second, and nothing
            // from the garbage text remains.
            Assert.Equal(new[] { first.data.link, second.data.link }, ImgGur_Helper.Load_History().ConvertAll(i => i.link));
        }
    }
}
