/*
 * Checks the tests an Image runs on itself after loading: the minimum dpi, whether the photo's
 * shape suits the chosen print size and which size is recommended instead, and how unsupported or
 * unreadable files answer these checks. Photos are loaded through TestFiles with a default or
 * adjusted Output profile.
 */
using System.IO;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.PDF.Data;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.Logic.Settings.Data.CustomizableValues;
using Xunit;

namespace MelbeNor.Tests
{
    public class ImageTests
    {
        public ImageTests()
        {
            // xUnit creates a new instance for each test, so StaticStorage is initialised again
            // before every case.
            StaticStorage.Init();
        }

        [Fact]
        public void DpiBelowTheMinimumFails()
        {
            Output output = new Output();
            // The 156 x 106 mm inner frame filled from 600 x 400 px gives about 98 dpi; from
            // 1800 x 1200 px about 287 dpi, above the 150 dpi minimum.
            string folder = TestFiles.NewFolder();
            Assert.False(TestFiles.LoadImage(TestFiles.WritePhoto(folder, "small.jpg", 600, 400), output).isDpiOk());
            Assert.True(TestFiles.LoadImage(TestFiles.WritePhoto(folder, "large.jpg", 1800, 1200), output).isDpiOk());
        }

        [Fact]
        public void ThreeToTwoPhotoInA10x10FormatIsRecommended9x13AndTakingItClearsTheFlag()
        {
            Output output = new Output();
            output.photoFormat = new PhotoDimensions().GetItemByName("10x10cm");
            Image image = TestFiles.LoadPhotos(output, 1500, 1000, "a.jpg")[0];

            Dimensions.Item recommended = null;
            // A 3:2 photo does not suit the square 10x10 format, so the check fails and hands back
            // 9x13 through the ref argument.
            Assert.False(image.isFormatOk(ref recommended));
            Assert.Equal("9x13cm", recommended.name);

            // Taking the recommended size marks the image as using it, and the format check then
            // passes.
            image.updateDimensions(recommended);
            Assert.True(image.usingRecomendedFormat);
            Assert.True(image.isFormatOk());
        }

        [Fact]
        public void UnsupportedFileIsFlaggedAsUnsupportedOnlyAndADamagedPhotoAsNotLoadedOnlyAndBothTakeANewPrintSize()
        {
            Output output = new Output();
            string folder = TestFiles.NewFolder();
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "left in a hot folder");
            File.WriteAllText(Path.Combine(folder, "damaged.jpg"), "not a photo");

            Image unsupported = TestFiles.LoadImage(Path.Combine(folder, "notes.txt"), output);
            // A text file is not a supported type but counts as loaded. A file named as a JPEG but
            // holding text is supported but fails to load. Both pass the dpi and format checks, so
            // only their own flag reports the problem.
            Assert.False(unsupported.isFileSupported());
            Assert.True(unsupported.successfulyLoaded());
            Assert.True(unsupported.isDpiOk());
            Assert.True(unsupported.isFormatOk());

            Image damaged = TestFiles.LoadImage(Path.Combine(folder, "damaged.jpg"), output);
            Assert.True(damaged.isFileSupported());
            Assert.False(damaged.successfulyLoaded());
            Assert.True(damaged.isDpiOk());
            Assert.True(damaged.isFormatOk());

            Dimensions.Item format = new PhotoDimensions().GetItemByName("9x13cm");
            unsupported.updateDimensions(format);
            damaged.updateDimensions(format);
            // Each keeps the very same size object it was given.
            Assert.Same(format, unsupported.photoFormat);
            Assert.Same(format, damaged.photoFormat);
        }
    }
}
