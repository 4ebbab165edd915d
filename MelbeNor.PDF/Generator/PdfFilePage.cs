/*
 * Renders one OutputFilePage into a PDF file at a given path with PDFsharp. generate builds a
 * front page sized from the sheet's millimetre dimensions. It draws crop marks, then pictures,
 * then front-side captions, in that order, and adds a second page holding only back-side captions
 * when any exist. The CancellationToken given to generate is kept in a field that addImages checks
 * before each picture; if cancellation is seen by the end, nothing is saved and null is returned.
 * All positions in the data are millimetres and are converted to points with XUnit.FromMillimeter
 * only at the moment of drawing.
 */
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using MelbeNor.PDF.Data;

namespace MelbeNor.PDF.Generator {
    class PdfFilePage {

        /// <summary>
        /// Token of the current generate call; addImages reads it from here instead of taking it as
        /// a parameter.
        /// </summary>
        CancellationToken ct;

        /// <summary>
        /// Returns the saved file, or null when cancellation was requested. tmpPageFileName is both
        /// the PDF's output path and the stem for each picture's temporary file.
        /// </summary>
        public FileInfo generate(OutputFilePage ofPage, string tmpPageFileName, CancellationToken token) {
            ct = token;

            using(PdfDocument document = new PdfDocument()) {

                PdfPage frontSide = document.AddPage();
                // Sheet size in the data is whole millimetres, so 210 becomes about 595.3 points.
                frontSide.Width = XUnit.FromMillimeter(ofPage.width);
                frontSide.Height = XUnit.FromMillimeter(ofPage.height);
                XGraphics gfx = XGraphics.FromPdfPage(frontSide);

                // Later drawing paints over earlier drawing, so pictures cover crop marks where
                // they overlap and captions lie on top of pictures.
                addCropMarks(ofPage.placedCropMarks, gfx);
                addImages(ofPage.placedImages, gfx, tmpPageFileName);
                addTexts(ofPage.placedTexts, gfx, false);

                // The back page repeats the front's size and receives only captions flagged
                // backSide, because true is passed to addTexts.
                if(ofPage.hasBackSide) {
                    PdfPage backSide = document.AddPage();
                    backSide.Width = XUnit.FromMillimeter(ofPage.width);
                    backSide.Height = XUnit.FromMillimeter(ofPage.height);
                    XGraphics gfx2 = XGraphics.FromPdfPage(backSide);

                    addTexts(ofPage.placedTexts, gfx2, true);
                }

                // Checked only after all drawing. A cancelled run gives back null without writing
                // a file, and the using block still disposes the document.
                if(ct.IsCancellationRequested) {
                    return null;
                }

                document.Save(tmpPageFileName);
            }

            return new FileInfo(tmpPageFileName);
        }

        /// <summary>
        /// Static, so every PdfFilePage in the process shares this one lock; addTexts holds it
        /// while it creates the font and draws every caption of a page side.
        /// </summary>
        public static object _pdfSharpFontLock = new object();


        public void addImages(List<OutputFilePage.PlacedImage> images, XGraphics gfx, string tmpPageFileName) {

            for(int i = 0; i < images.Count; i++) {

                // Stops before the next picture. Pictures already drawn stay on the page, but
                // generate will then see the same token and skip saving.
                if(ct.IsCancellationRequested) {
                    return;
                }

                OutputFilePage.PlacedImage image = images[i];

                // The index suffix keeps temporary files distinct within one page, for example
                // page.pdf_img_0 and page.pdf_img_1.
                string tmpFileNameTodelete = tmpPageFileName + "_img_" + i;

                // The edited picture is written to that path first and then loaded back as an
                // XImage for drawing.
                image.editedImage.generateImage(tmpFileNameTodelete);
                using (XImage xImage = XImage.FromFile(tmpFileNameTodelete))
                {
                    if (image.rotated90) {

                        double finalLeft = (double)XUnit.FromMillimeter(image.left);
                        double finalTop = (double)XUnit.FromMillimeter(image.top);

                        XGraphicsState oldState = gfx.Save();

                        // After the translation to the box's top-left corner and a -90 degree
                        // turn, a local point (x, y) lands at page offset (y, -x). For a box 100
                        // mm wide and 150 mm tall, the picture is drawn locally from x = -150 to 0
                        // and y = 0 to 100. That maps to offsets 0..100 across and 0..150 down,
                        // which fills exactly the placed box, with the bitmap turned a quarter
                        // counter-clockwise.
                        gfx.TranslateTransform(finalLeft, finalTop);
                        gfx.RotateTransform(-90);

                        double imageWidth = (double)XUnit.FromMillimeter(image.height);
                        double imageHeight = (double)XUnit.FromMillimeter(image.width);

                        gfx.DrawImage(xImage, -imageWidth, 0, imageWidth, imageHeight);

                        // Restoring the saved state keeps the translation and rotation from
                        // affecting the pictures and marks drawn after this one.
                        gfx.Restore(oldState);
                    } else {

                        double imageTop = (double)XUnit.FromMillimeter(image.top);
                        double imageLeft = (double)XUnit.FromMillimeter(image.left);

                        double imageWidth = (double)XUnit.FromMillimeter(image.width);
                        double imageHeight = (double)XUnit.FromMillimeter(image.height);

                        gfx.DrawImage(xImage, imageLeft, imageTop, imageWidth, imageHeight);
                    }
                }
                // The temporary file is deleted only after the using block has disposed the XImage
                // loaded from it.
                File.Delete(tmpFileNameTodelete);
            }
        }
        public void addCropMarks(List<OutputFilePage.PlacedCropMark> cropMarks, XGraphics gfx) {
            // One black pen, 1 point wide, is shared by every mark on the sheet.
            XPen linePen = new XPen(XColors.Black, 1);

            for(int i = 0; i < cropMarks.Count; i++) {

                OutputFilePage.PlacedCropMark cropMark = cropMarks[i];

                switch(cropMark.position) {
                    // Draws lines along the box's bottom edge and right edge, each stopping short
                    // of the bottom-right corner. With left 10, top 10, width 5, height 5 and both
                    // spad values 1, it draws y=15 from x=10 to 14 and x=15 from y=10 to 14,
                    // leaving the corner at (15, 15) open.
                    case OutputFilePage.PlacedCropMark.Position.TOP_LEFT: {

                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width - cropMark.spadWidth), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height));
                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height - cropMark.spadHeight));
                    }
                    break;

                    // Draws along the bottom edge and the left edge, leaving a gap of spadWidth
                    // and spadHeight at the bottom-left corner.
                    case OutputFilePage.PlacedCropMark.Position.TOP_RIGHT: {

                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left + cropMark.spadWidth), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height));
                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top),
                            (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height - cropMark.spadHeight));
                    }
                    break;

                    // Draws along the top edge and the left edge, leaving the gap at the top-left
                    // corner.
                    case OutputFilePage.PlacedCropMark.Position.BOTTOM_RIGHT: {

                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left + cropMark.spadWidth), (double)XUnit.FromMillimeter(cropMark.top),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top));
                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top + cropMark.spadHeight),
                            (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height));
                    }
                    break;
                    // Draws along the top edge and the right edge, leaving the gap at the
                    // top-right corner.
                    case OutputFilePage.PlacedCropMark.Position.BOTTOM_LEFT: {

                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left), (double)XUnit.FromMillimeter(cropMark.top),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width - cropMark.spadWidth), (double)XUnit.FromMillimeter(cropMark.top));
                        gfx.DrawLine(linePen, (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top + cropMark.spadHeight),
                            (double)XUnit.FromMillimeter(cropMark.left + cropMark.width), (double)XUnit.FromMillimeter(cropMark.top + cropMark.height));
                    }
                    break;
                }
            }
        }
        public void addTexts(List<OutputFilePage.PlacedText> texts, XGraphics gfx, bool backSide) {

            lock(_pdfSharpFontLock) {

                // The font size is 3 mm expressed in points, about 8.5, and is the same for every
                // caption.
                XFont textFont = new XFont("Arial", (double)XUnit.FromMillimeter(3));

                // Only captions for the requested side are drawn; if none match, nothing is drawn
                // on this page.
                List<OutputFilePage.PlacedText> actuallTexts = texts.Where(t => {return t.backSide == backSide;}).ToList();
                for(int i = 0; i < actuallTexts.Count; i++) {
                    OutputFilePage.PlacedText placedText = actuallTexts[i];

                    if(placedText.rotated90) {

                        double finalLeft = (double)XUnit.FromMillimeter(placedText.left);
                        // The origin moves to the box's left edge at half its height. After the
                        // -90 degree turn, local x runs up the page and local y runs right.
                        // TopCenter at the origin therefore centres the text on the box's middle
                        // height, reading bottom to top, with the tops of the glyphs against the
                        // left edge.
                        double finalTop = (double)XUnit.FromMillimeter(placedText.top + placedText.height / 2);

                        XGraphicsState oldState = gfx.Save();

                        gfx.TranslateTransform(finalLeft, finalTop);
                        gfx.RotateTransform(-90);

                        gfx.DrawString(placedText.text, textFont, XBrushes.Black, 0, 0, XStringFormats.TopCenter);

                        gfx.Restore(oldState);
                    } else {
                        // An unrotated caption is centred on the box's horizontal middle, with its
                        // top aligned to the box's top edge.
                        gfx.DrawString(placedText.text, textFont, XBrushes.Black, (double)XUnit.FromMillimeter(placedText.left + placedText.width / 2), (double)XUnit.FromMillimeter(placedText.top), XStringFormats.TopCenter);
                    }
                }
            }
        }
    }
}
