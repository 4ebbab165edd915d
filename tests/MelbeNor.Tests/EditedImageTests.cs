/*
 * Builds EditedImage objects from generated gradient photos and checks how a picture is sized and
 * placed in a frame measured in millimetres, how fit, fill and zoom change that, and what pixel
 * sizes the written crop and thumbnail get. Each case writes a fresh photo into its own scratch
 * folder through TestFiles.
 */
using System.IO;
using ImageMagick;
using MelbeNor.PDF.ImageTools;
using Xunit;

namespace MelbeNor.Tests
{
    public class EditedImageTests
    {
        private static EditedImage Edit(int widthPx, int heightPx, double frameWidth, double frameHeight, int? targetDpi, bool fit)
        {
            string path = TestFiles.WritePhoto(TestFiles.NewFolder(), "photo.jpg", widthPx, heightPx);
            return new EditedImage(new FileInfo(path), frameWidth, frameHeight, 0, targetDpi, fit, false, null);
        }

        [Fact]
        public void FillCoversTheFrameFitLiesInsideAndZoomScalesByFivePercent()
        {
            // Fill scales the 3:2 photo until its short side meets the 100 mm frame: 2000 px
            // become 100 mm, so 3000 px become 150 mm, and the frame stays 100 x 100.
            EditedImage image = Edit(3000, 2000, 100, 100, null, false);
            Assert.Equal(0, image.mRotate);
            Assert.Equal(150, image.mRotatedWidth, 6);
            Assert.Equal(100, image.mRotatedHeight, 6);
            Assert.Equal(100, image.oWidth, 6);
            Assert.Equal(100, image.oHeight, 6);

            image.mCenterLeft = 10;
            // Fit scales the long side to the frame instead: 150 becomes 100 and 100 becomes
            // 66.67, centred with (100 - 66.67) / 2 = 16.67 mm above. The earlier mCenterLeft of
            // 10 leaves no offset, because mLeft is 0.
            image.toggleFitFill();
            Assert.True(image.filFillLastFit);
            Assert.Equal(100, image.mRotatedWidth, 6);
            Assert.Equal(100 * 2.0 / 3, image.mRotatedHeight, 6);
            Assert.Equal(0, image.mLeft, 6);
            Assert.Equal(100 / 6.0, image.oTop, 6);

            double scale = image.mScale;
            // Each zoom step multiplies the scale by 1.05, so two steps in give 1.05 x 1.05 =
            // 1.1025, and one step out divides back to 1.05.
            image.doZoom(true);
            image.doZoom(true);
            Assert.Equal(scale * 1.1025, image.mScale, 9);
            image.doZoom(false);
            Assert.Equal(scale * 1.05, image.mScale, 9);
        }

        [Fact]
        public void PortraitPhotoInLandscapeFrameStartsTurnedAQuarter()
        {
            // The 2:3 portrait photo is turned a quarter so its long side lies along the 150 mm
            // side, where it fills the 3:2 frame exactly.
            EditedImage image = Edit(2000, 3000, 150, 100, null, false);
            Assert.Equal(1, image.mRotate);
            Assert.Equal(150, image.mRotatedWidth, 6);
            Assert.Equal(100, image.mRotatedHeight, 6);
        }

        [Fact]
        public void GeneratedImageIsTheCoveredCropAtTargetDpiAndThumbnailHasTheAskedWidth()
        {
            // Fill makes the photo 100 x 66.7 mm, so the 100 x 50 mm frame covers 3000 x 1500 px,
            // which 100 dpi brings down to 394 x 197 px.
            EditedImage image = Edit(3000, 2000, 100, 50, 100, false);
            string path = Path.Combine(TestFiles.NewFolder(), "crop.jpg");

            image.generateImage(path);
            MagickImageInfo written = new MagickImageInfo(path);
            Assert.Equal(394u, written.Width);
            Assert.Equal(197u, written.Height);

            using (MemoryStream thumbnail = new MemoryStream())
            {
                image.generateThumbnail(thumbnail, 120);
                thumbnail.Position = 0;
                MagickImageInfo info = new MagickImageInfo(thumbnail);
                // The thumbnail keeps the crop's 2:1 shape, so 120 px wide gives 60 px high.
                Assert.Equal(120u, info.Width);
                Assert.Equal(60u, info.Height);
            }
        }
    }
}
