/*
 * Runs the PDF Generator on batches built from generated photos and checks the file names it
 * returns, the page count of each PDF as PdfSharp reads it back, the highest progress reported and
 * the result on cancellation. The Generate helper hides the ref list and the progress callback, so
 * each case only has to assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ImageMagick;
using MelbeNor.Logic.PDF.Data;
using MelbeNor.Logic.Settings.Data;
using MelbeNor.PDF.Generator;
using PdfSharp.Pdf.IO;
using Xunit;

namespace MelbeNor.Tests
{
    public class GeneratorTests
    {
        private static int PageCount(string pdf)
        {
            using (var document = PdfReader.Open(pdf, PdfDocumentOpenMode.Import))
            {
                return document.PageCount;
            }
        }

        private static bool Generate(Batch batch, string name, out List<string> files, out double progress, CancellationToken token)
        {
            double reached = 0;
            files = null;
            // The callback keeps the highest percentage seen, so a later, lower value cannot lower
            // the reported progress, and it always returns true. files starts as null and is
            // filled through the ref argument.
            bool result = new Generator().Generate(batch, name, ref files, (percentage, key, message) => { reached = Math.Max(reached, percentage); return true; }, token);
            progress = reached;
            return result;
        }

        [Fact]
        public void GenerateRendersJpegPngBmpTiffAndOneBitPhotosIntoOnePdf()
        {
            Output output = new Output();
            // Four 3:2 photos, each in a different file format; the one-bit PNG added below makes
            // five, which the default profile lays two a page, so three pages.
            List<Image> images = TestFiles.LoadPhotos(output, 1800, 1200, "a.jpg", "b.png", "c.bmp", "d.tif");
            // A black-and-white photo stored with 1 bit a sample.
            string bw = Path.Combine(TestFiles.NewFolder(), "bw.png");
            using (MagickImage photo = new MagickImage("gradient:black-white", 1800, 1200))
            {
                // Quantizing to two grey colours leaves only black and white, so the PNG can be
                // stored with one bit a sample.
                photo.Quantize(new QuantizeSettings { Colors = 2, ColorSpace = ColorSpace.Gray });
                photo.Write(bw);
            }
            images.Add(TestFiles.LoadImage(bw, output));
            Batch batch = new Batch(false);
            batch.outputFiles.Add(TestFiles.Prepare(images, output));
            string name = Path.Combine(TestFiles.NewFolder(), "order");

            Assert.True(Generate(batch, name, out List<string> files, out double progress, CancellationToken.None));

            Assert.Equal(new[] { name + ".pdf" }, files);
            Assert.Equal(3, PageCount(files[0]));
            Assert.Equal(100, progress, 6);
        }

        [Fact]
        public void BackSideCaptionsAddASecondPageAndSeveralFilesAreNumbered()
        {
            Output output = new Output();
            output.photoLabelPosition = Output.PhotoLabelPosition.BACK_SIDE;
            Batch batch = new Batch(false);
            batch.outputFiles.Add(TestFiles.Prepare(TestFiles.LoadPhotos(output, 900, 600, "a.jpg", "b.jpg"), output));
            batch.outputFiles.Add(TestFiles.Prepare(TestFiles.LoadPhotos(output, 900, 600, "c.jpg"), output));
            string name = Path.Combine(TestFiles.NewFolder(), "order");

            Assert.True(Generate(batch, name, out List<string> files, out double progress, CancellationToken.None));

            // With more than one output file, each name gets a space and its number. Each file has
            // one page of photos plus one page of back-side captions, so two pages.
            Assert.Equal(new[] { name + " 1.pdf", name + " 2.pdf" }, files);
            Assert.All(files, f => Assert.Equal(2, PageCount(f)));
            Assert.Equal(100, progress, 6);
        }

        [Fact]
        public void CancelledGenerateReturnsFalseAndWritesNoFile()
        {
            Output output = new Output();
            Batch batch = new Batch(false);
            batch.outputFiles.Add(TestFiles.Prepare(TestFiles.LoadPhotos(output, 900, 600, "a.jpg"), output));
            string folder = TestFiles.NewFolder();

            // A token that is already cancelled makes Generate return false, and no PDF is
            // written, so the scratch folder stays empty.
            Assert.False(Generate(batch, Path.Combine(folder, "order"), out List<string> files, out double progress, new CancellationToken(true)));

            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
