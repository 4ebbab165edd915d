/*
 * Lays photos out on pages through OutputFile.prepareData and checks the result in millimetres:
 * the page count and photos per page, turned frames, centring offsets, where back-side captions
 * and crop marks fall, grouping of copies and print sizes, numbering, and the exception for a
 * photo too big for the paper. Profile picks a print size by name for an otherwise default Output.
 * Lefts lists a page's frame left edges in placing order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.PDF.Data;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.PDF.Data;
using Xunit;
using static MelbeNor.PDF.Data.OutputFilePage;
using OutputFile = MelbeNor.Logic.PDF.Data.OutputFile;

namespace MelbeNor.Tests
{
    public class LayoutTests
    {
        public LayoutTests()
        {
            StaticStorage.Init();
        }

        private static Output Profile(string photoFormat)
        {
            Output output = new Output();
            output.photoFormat = new Logic.Settings.Data.CustomizableValues.PhotoDimensions().GetItemByName(photoFormat);
            return output;
        }

        private static double[] Lefts(MelbeNor.PDF.Data.OutputFilePage page)
        {
            return page.placedFrames.Select(f => f.left).ToArray();
        }

        [Fact]
        public void DefaultProfileLaysPhotosTurnedTwoAPageNumberedInNameOrder()
        {
            Output output = new Output();
            List<Image> images = TestFiles.LoadPhotos(output, 1800, 1200, "a.jpg", "b.jpg", "c.jpg");

            // The third argument is the first image number, so the three photos are numbered 5, 6
            // and 7.
            OutputFile file = new OutputFile(images, output, 5, false);
            file.prepareData();

            Assert.Equal(2, file.pages.Count);
            Assert.Equal(new[] { 2, 1 }, file.pages.Select(p => p.placedImages.Count));
            Assert.All(file.pages.SelectMany(p => p.placedImages), i => Assert.True(i.rotated90));
            Assert.Equal(new[] { 5, 6, 7 }, images.Select(i => i.imageNumber));
            Assert.EndsWith(", 5, a.jpg", file.pages[0].placedTexts[0].text);
            // Turned frames are 114 x 162 mm: two take 228 of A4's 297 mm, centred 34.5 mm in.
            Assert.Equal(new[] { 34.5, 148.5 }, Lefts(file.pages[0]));
            // A4 lies 210 mm high here, so a 162 mm turned frame is centred (210 - 162) / 2 = 24
            // mm down.
            Assert.Equal(24, file.pages[0].placedFrames[0].top);
        }

        [Fact]
        public void CentringMovesBackSideCaptionsTheOtherWayToStayBehindTheirPhotos()
        {
            Output output = new Output();
            output.photoLabelPosition = Output.PhotoLabelPosition.BACK_SIDE;
            output.impositionPosition = Output.ImpositionPosition.TOPLEFT;
            PlacedText topLeft = TestFiles.Prepare(TestFiles.LoadPhotos(output, 900, 600, "a.jpg"), output).pages[0].placedTexts[0];
            output.impositionPosition = Output.ImpositionPosition.CENTER;
            MelbeNor.PDF.Data.OutputFilePage centred = TestFiles.Prepare(TestFiles.LoadPhotos(output, 900, 600, "a.jpg"), output).pages[0];

            // With TOPLEFT placement the frame's left edge is taken as 0, so the centred frame's
            // left is the whole centring shift.
            double moveX = centred.placedFrames[0].left;
            Assert.True(moveX > 0);
            Assert.True(centred.placedTexts[0].backSide);
            // Back-side captions print on the reverse, where left and right swap, so the same
            // shift moves the caption left by moveX.
            Assert.Equal(topLeft.left - moveX, centred.placedTexts[0].left, 6);
        }

        [Fact]
        public void TurnedFramePutsTheBackSideCaptionBehindItsPictureAndAMovedPictureOnItsSide()
        {
            Output output = new Output();
            output.photoLabelPosition = Output.PhotoLabelPosition.BACK_SIDE;
            output.photoPlacement = Output.PhotoPlacement.FIT;
            List<Image> images = TestFiles.LoadPhotos(output, 1000, 1000, "a.jpg");
            // The 106 x 106 mm picture moved to the left edge of the 156 mm wide inner frame.
            images[0].editedImage.mCenterLeft = 53;

            MelbeNor.PDF.Data.OutputFilePage page = TestFiles.Prepare(images, output).pages[0];

            PlacedImage picture = page.placedImages.Single();
            PlacedText caption = page.placedTexts.Single();
            // A FIT picture in a turned frame is turned with it.
            Assert.True(picture.rotated90);
            // Turned a quarter counter-clockwise, the picture's free 50 mm lie above it.
            Assert.Equal(3 + 50, picture.top - page.placedFrames[0].top, 6);
            // Mirrored for the back side, the picture's right edge becomes the lower bound for the
            // caption's left, and the caption must end inside the mirrored span.
            double backLeft = page.width - picture.left - picture.width;
            Assert.InRange(caption.left, backLeft, backLeft + picture.width - caption.width);
        }

        [Fact]
        public void CutAndStackCountsTurnedFramesWithTheirOwnUnequalSpacing()
        {
            // 9x13 frames are 160 x 96 mm unturned, two a page, and 120 x 136 mm turned, also two.
            Output output = Profile("9x13cm");
            output.imposition = Output.Imposition.CUT_N_STACK;
            output.fixedPhotoDistance = true;
            output.fixedPhotoDistanceY = 30;
            List<Image> images = TestFiles.LoadPhotos(output, 1300, 900, "a.jpg");
            images[0].amount = 3;

            OutputFile file = TestFiles.Prepare(images, output);

            // Both orientations hold two frames a page, so the three copies fill pages of two and
            // one and no frame is turned.
            Assert.Equal(new[] { 2, 1 }, file.pages.Select(p => p.placedImages.Count));
            Assert.All(file.pages.SelectMany(p => p.placedImages), i => Assert.False(i.rotated90));
        }

        [Fact]
        public void NupWithMixedSizesFillsRowsAndOpensANewPageWhenFull()
        {
            Output output = Profile("10x10cm");
            output.photoGrouping = Output.PhotoGrouping.TOGETHER_IN_GRID;
            output.impositionPosition = Output.ImpositionPosition.TOPLEFT;
            List<Image> images = TestFiles.LoadPhotos(output, 1200, 1200, "a.jpg", "b.jpg");
            images[1].updateDimensions(new Logic.Settings.Data.CustomizableValues.PhotoDimensions().GetItemByName("9x13cm"));
            // The second photo is given 9x13 and three copies, so four frames are placed: one
            // 10x10 and three 9x13.
            images[1].amount = 3;

            OutputFile file = TestFiles.Prepare(images, output);

            // 10x10 frames are 112 x 114 mm and 9x13 frames 142 x 104 mm: the second 9x13 copy
            // fits neither beside the first two nor in a row below them.
            Assert.Equal(2, file.pages.Count);
            // The 10x10 frame starts at 0 and the first 9x13 starts beside it at 112. Another
            // frame would reach 112 + 142 + 142 = 396 mm across, and a second row would reach 114
            // + 104 = 218 mm down, both beyond A4.
            Assert.Equal(new[] { 0.0, 112 }, Lefts(file.pages[0]));
            // The two remaining 9x13 frames share the second page side by side, 2 x 142 = 284 mm.
            Assert.Equal(new[] { 0.0, 142 }, Lefts(file.pages[1]));
            Assert.All(file.pages.SelectMany(p => p.placedImages), i => Assert.False(i.rotated90));
        }

        [Fact]
        public void PhotoTooBigForThePaperThrowsTheLayoutMessage()
        {
            Output output = Profile("30x45cm");
            List<Image> images = TestFiles.LoadPhotos(output, 900, 600, "big.jpg");

            // The error is a plain Exception whose message is a fixed layout text followed by the
            // file name.
            Exception e = Assert.Throws<Exception>(() => TestFiles.Prepare(images, output));
            Assert.Equal("Fotografie se nevejde na stránku. big.jpg", e.Message);
        }

        [Fact]
        public void CutAndStackDealsCopiesRoundRobinAndCentresEveryPageByTheFirstPagesOffset()
        {
            Output output = Profile("9x13cm");
            output.imposition = Output.Imposition.CUT_N_STACK;
            List<Image> images = TestFiles.LoadPhotos(output, 1300, 900, "a.jpg", "b.jpg");
            images[0].amount = 6;
            images[1].amount = 4;

            OutputFile file = TestFiles.Prepare(images, output);

            // Ten copies at four a page give pages of 4, 3 and 3.
            Assert.Equal(new[] { 4, 3, 3 }, file.pages.Select(p => p.placedImages.Count));
            // The first page takes two copies of the first photo, then two of the second.
            Assert.Equal(new[] { images[0].editedImage, images[0].editedImage, images[1].editedImage, images[1].editedImage },
                file.pages[0].placedImages.Select(i => i.editedImage));
            // Four 142 x 104 mm frames take 284 x 208 mm of A4, leaving 6.5 and 1 mm each side.
            Assert.All(file.pages, p => Assert.Equal(6.5, p.placedFrames.Min(f => f.left)));
            // The later pages hold only three frames, yet they keep the same 6.5 and 1 mm offsets
            // as the full first page.
            Assert.All(file.pages, p => Assert.Equal(1, p.placedFrames.Min(f => f.top)));
        }

        [Fact]
        public void PageGroupingKeepsSizesApartAndTvKeepsTheFirstPagePlusADemoPage()
        {
            Output output = new Output();
            List<Image> images = TestFiles.LoadPhotos(output, 1800, 1200, "a.jpg", "b.jpg", "c.jpg");
            // Giving the second photo 9x13 moves it to a page of its own, so the first page holds
            // the two 10x15 photos.
            images[1].updateDimensions(new Logic.Settings.Data.CustomizableValues.PhotoDimensions().GetItemByName("9x13cm"));

            OutputFile file = TestFiles.Prepare(images, output);

            Assert.Equal(2, file.pages.Count);
            Assert.Equal(new[] { images[0].editedImage, images[2].editedImage }, file.pages[0].placedImages.Select(i => i.editedImage));
            // Numbers follow placing order, so the second photo, placed last, gets 3.
            Assert.Equal(new[] { 1, 3, 2 }, images.Select(i => i.imageNumber));

            // In tv mode the layout keeps only the first page and adds a page with no photos and a
            // single line of text.
            OutputFile tv = TestFiles.Prepare(images, output, true);

            Assert.Equal(2, tv.pages.Count);
            Assert.Equal(2, tv.pages[0].placedImages.Count);
            Assert.Empty(tv.pages[1].placedImages);
            Assert.Equal("EVMEVO DEMO (www.demo-prints.example)", tv.pages[1].placedTexts.Single().text);
        }

        [Fact]
        public void CropMarkOverlappingANeighboursPictureIsShortened()
        {
            // With a fixed 6 mm spacing, 3 mm bleed and 3 mm crop marks, a mark reaches 3 mm into
            // the neighbouring frame, whose picture fills it to the edge.
            Output output = Profile("9x13cm");
            output.fixedPhotoDistance = true;
            output.photoLabel = Output.PhotoLabel.NONE;
            output.impositionPosition = Output.ImpositionPosition.TOPLEFT;

            MelbeNor.PDF.Data.OutputFilePage page = TestFiles.Prepare(TestFiles.LoadPhotos(output, 1300, 900, "a.jpg", "b.jpg"), output).pages[0];

            PlacedImage first = page.placedImages[0], second = page.placedImages[1];
            PlacedCropMark firstTopRight = page.placedCropMarks.Single(m => m.relatedImage == first && m.position == PlacedCropMark.Position.TOP_RIGHT);
            PlacedCropMark secondTopLeft = page.placedCropMarks.Single(m => m.relatedImage == second && m.position == PlacedCropMark.Position.TOP_LEFT);
            // The second picture's left edge lies at 136 mm.
            Assert.Equal(136, second.left);
            // The first photo's top-right mark is cut to 3 mm and ends at 136, where the second
            // picture begins, so the mark stays off it.
            Assert.Equal(133, firstTopRight.left);
            Assert.Equal(3, firstTopRight.width);
            // The second photo's own top-left mark is 3 mm wide and also starts at 136.
            Assert.Equal(136, secondTopLeft.left);
            Assert.Equal(3, secondTopLeft.width);
        }
    }
}
