/*
 * Describes one print sheet in whole millimetres and the elements placed on it: frames, pictures,
 * captions and crop marks. Each element is a rectangle measured in millimetres from the sheet's
 * top-left corner. pageBorderSize insets a printable area given by minX, maxX, minY and maxY, and
 * nextX and nextY start at that area's top-left corner. hasBackSide is worked out from the
 * captions rather than stored, so adding a back-side caption is what gives a sheet its second
 * side. PdfFilePage reads these lists to draw the PDF.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MelbeNor.PDF.ImageTools;

namespace MelbeNor.PDF.Data {
    public abstract class OutputFilePage {

        public int width;
        public int height;
        public double pageBorderSize;

        /// <summary>
        /// The constructor sets both to the inner top-left corner; nothing in this class moves them
        /// afterwards.
        /// </summary>
        public double nextX;
        public double nextY;

        public bool hasBackSide{
            get {
                // Scans all captions on every call; with no captions, or none flagged backSide, it
                // gives false.
                return placedTexts.Where(t => {return t.backSide;}).Count() > 0;
            }
        }

        public double minX {
            get {
                return pageBorderSize;
            }
        }

        /// <summary>
        /// For example, width 210 with border 5 gives an x range from 5 to 205.
        /// </summary>
        public double maxX {
            get {
                return width - pageBorderSize;
            }
        }

        public double minY {
            get {
                return pageBorderSize;
            }
        }

        public double maxY {
            get {
                return height - pageBorderSize;
            }
        }

        public abstract class PlacedElement {
            public double top;
            public double left;
            public double width;
            public double height;

            /// <summary>
            /// Converts the millimetre doubles to float for System.Drawing geometry.
            /// </summary>
            public RectangleF rect {
                get {
                    return new RectangleF((float)left, (float)top, (float)width, (float)height);
                }
            }
        }
        public class PlacedFrame : PlacedElement {

        }
        public class PlacedImage : PlacedElement {

            public bool rotated90;

            public EditedImage editedImage;
        }

        public class PlacedText : PlacedElement {
            public const int heightInMm = 5;

            public string text;
            public bool backSide;
            public bool rotated90;
        }

        public class PlacedCropMark : PlacedElement {

            public enum Position { TOP_LEFT, TOP_RIGHT, BOTTOM_RIGHT, BOTTOM_LEFT }
            public Position position;

            /// <summary>
            /// Lengths by which the two lines of a crop mark stop short of one corner of the mark's
            /// box, as drawn in PdfFilePage.addCropMarks.
            /// </summary>
            public double spadWidth;
            public double spadHeight;

            public PlacedImage relatedImage;
        }

        public List<PlacedFrame> placedFrames = new List<PlacedFrame>();
        public List<PlacedImage> placedImages = new List<PlacedImage>();
        public List<PlacedText> placedTexts = new List<PlacedText>();
        public List<PlacedCropMark> placedCropMarks = new List<PlacedCropMark>();

        public OutputFilePage(int width, int height, double pageBorderSize) {
            this.width = width;
            this.height = height;
            this.pageBorderSize = pageBorderSize;
            nextX = pageBorderSize;
            nextY = pageBorderSize;
        }
    }
}
