/*
 * Checks FrameworkCom_Class's image resizing and machine information against what the runtime
 * itself reports. The image test writes a JPEG, sets its stated resolution to 72 DPI, and expects
 * ResizeImage to save it again as a JPEG at another density. It then expects ResizeImage to return
 * false for a path that does not exist.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace FrameworkCom.Tests
{
    public class SystemTests
    {
        private readonly FrameworkCom_Class objCom = new FrameworkCom_Class();

        [Fact]
        public void ResizeImageSavesA72DpiJpegAgainAndFailsOnAMissingFile()
        {
            string strPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            using (Bitmap bmp = new Bitmap(40, 30))
            {
                bmp.Save(strPath, ImageFormat.Jpeg);
            }
            // mark it 72 DPI in its JFIF header: units 1 (dots per inch), X and Y density 72
            byte[] bJpeg = File.ReadAllBytes(strPath);
            // Finds the first ASCII "JFIF" identifier, and throws if there is none. After it come
            // a null byte and two version bytes, so offset 7 is the units byte and offsets 9 and
            // 11 are the low bytes of the big-endian X and Y densities.
            int iJfif = Enumerable.Range(0, bJpeg.Length - 4).First(i => bJpeg[i] == 'J' && bJpeg[i + 1] == 'F' && bJpeg[i + 2] == 'I' && bJpeg[i + 3] == 'F');
            bJpeg[iJfif + 7] = 1;
            bJpeg[iJfif + 9] = 72;
            bJpeg[iJfif + 11] = 72;
            File.WriteAllBytes(strPath, bJpeg);
            // Reading the file back confirms that the patched header is honoured before
            // ResizeImage runs.
            using (Image img = Image.FromFile(strPath))
                Assert.Equal(72, img.HorizontalResolution);

            Assert.True(objCom.ResizeImage(strPath));

            using (Image img = Image.FromFile(strPath))
            {
                Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
                // Windows' GDI+ writes the 96 DPI; Mono's libgdiplus writes no density at all
                Assert.Contains(img.HorizontalResolution, new float[] { 96, 0 });
            }
            Assert.False(objCom.ResizeImage(strPath + ".missing"));
        }

        [Fact]
        public void SystemInformationIsThisMachines()
        {
            Assert.Equal(Environment.MachineName, objCom.GetMachineName());
            // GetIPAddress is expected to return only the host's IPv4 addresses, comma-separated
            // and in the same order.
            Assert.Equal(Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                .Select(ip => ip.ToString()), objCom.GetIPAddress().Split(','));
            // Expects twelve uppercase hex digits with no separators.
            Assert.Matches("^[0-9A-F]{12}$", objCom.GetMacAddress());
            Assert.Equal(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName, objCom.GetDomainName());
        }
    }
}
