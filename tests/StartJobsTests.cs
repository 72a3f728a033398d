using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DraraRio.Tests
{
    /// <summary>J1 start, J2 open, J3 take a photo, J4 open from a token, J5 save, J19 lifecycle.</summary>
    public class StartJobsTests
    {
        private static int Red(int x, int y) { return x < 40 ? 0xC02020 : 0x2020C0; }

        [Fact]
        public void StartShowsTheWelcomeTextAndOpenLoadsTheChosenPhotoOrNothingWhenCancelled()
        {
            PhoneRun.NewPhone();
            string photo = PhoneRun.Picture("open.jpg", 80, 60, Red);
            string output;
            global::Phone.Device device = PhoneRun.Run(out output, "show", "choose cancel", "menu open", "show");
            Assert.Contains("text: open or capture a photo to begin", output);
            Assert.Null(device.ShownPicture());

            device = PhoneRun.Run(out output, "choose " + photo, "menu open");
            Assert.Equal(80, device.ShownPicture().PixelWidth);
            Assert.Equal(60, device.ShownPicture().PixelHeight);
        }
    }
}
