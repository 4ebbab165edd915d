/*
 * Models one customer photo on a print page: it checks the file type, the resolution and how well
 * the chosen print size matches the photo's aspect ratio, and it returns frame, image, caption and
 * crop-mark rectangles for a given page origin. All frame sizes are worked out again on every read
 * from the current fields, including rotatedOnPaper. Because of that, the placement methods store
 * the rotation before they read a frame value, and getPlacedImage depends on the rotation left by
 * an earlier call. Changing a size or a print setting pushes the new inner frame to editedImage so
 * the cropped picture stays in step.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using CustomizableValues = MelbeNor.Logic.Settings.Data.CustomizableValues;
using static MelbeNor.Logic.Settings.Data.Output;
using MelbeNor.PDF.ImageTools;
using static MelbeNor.PDF.Data.OutputFilePage;
using MelbeNor.Logic.ImageTools;

namespace MelbeNor.Logic.PDF.Data
{
    public class Image
    {
        /// <summary>
        /// Compared with the lower-cased file extension, so ".JPG" matches too; keep this list in
        /// step with the dialog filter below.
        /// </summary>
        private static String[] SupportedExtensions = { ".jpg", ".jpeg", ".png", ".tif", ".bmp", ".jpf" };
        /// <summary>
        /// File-dialog filter: the part before "|" is the shown text and the part after it holds
        /// the matching wildcard patterns.
        /// </summary>
        public static String SupportedExtensionsFilter = "jpg, jpeg, png, tif, bmp, jpf|*.jpg;*.jpeg;*.png;*.tif;*.bmp;*.jpf";

        public CustomizableValues.Dimensions.Item photoFormat;
        /// <summary>
        /// Once set, isFormatOk returns true straight away, so a photo the user moved to the
        /// recommended size is no longer flagged.
        /// </summary>
        public bool usingRecomendedFormat;
        public PhotoPlacement photoPlacement;
        public PhotoLabel photoLabel;
        public PhotoLabelPosition photoLabelPosition;
        public int? minDpi;
        public int? targetDpi;

        public bool bleed;
        public double bleedSize;
        public bool cropMarks;
        public double cropMarksSize;

        public bool fixedPhotoDistance;
        public double fixedPhotoDistanceX;
        public double fixedPhotoDistanceY;

        public bool rotatedOnPaper;

        /// <summary>
        /// Number of copies; defaults to one.
        /// </summary>
        public uint amount = 1;
        /// <summary>
        /// Used as the order number in caption text.
        /// </summary>
        public int imageNumber;
        public FileInfo file;
        public EditedImage editedImage;

        /// <summary>
        /// Each frame property calls FrameCalculator with the current fields, so setting
        /// photoFormat, the bleed or crop-mark settings, the spacing or rotatedOnPaper changes the
        /// next result.
        /// </summary>
        public virtual double innerFrameX
        {
            get { return FrameCalculator.getInnerFrameX(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double innerFrameY
        {
            get { return FrameCalculator.getInnerFrameY(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double innerFrameW
        {
            get { return FrameCalculator.getInnerFrameW(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double innerFrameH
        {
            get { return FrameCalculator.getInnerFrameH(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double outerFrameW
        {
            get { return FrameCalculator.getOuterFrameW(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double outerFrameH
        {
            get { return FrameCalculator.getOuterFrameH(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, photoLabel, photoLabelPosition, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double cleanX
        {
            get { return FrameCalculator.cleanX(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        public virtual double cleanY
        {
            get { return FrameCalculator.cleanY(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, rotatedOnPaper); }
        }

        /// <summary>
        /// Null means loading worked; it also stays null for unsupported files, which never build
        /// an editedImage.
        /// </summary>
        public string loadError = null;
        #region Constructors
        public Image(String pathToFile, CustomizableValues.Dimensions.Item defaultPhotoFormat, PhotoPlacement defaultPhotoPlacement,
                     PhotoLabel photoLabel, PhotoLabelPosition photoLabelPosition, int? minDpi, int? targetDpi,
                     bool bleed, double bleedSize, bool cropMarks, double cropMarksSize,
                     bool fixedPhotoDistance, double fixedPhotoDistanceX, double fixedPhotoDistanceY,
                     bool generateFullThumbnail, String tmpDir)
        {
            // Format and placement are set before updateParameters because the inner frame size
            // passed to EditedImage depends on them; editedImage is still null here, so
            // updateParameters skips pdUpdated.
            this.file = new FileInfo(pathToFile);
            this.photoFormat = defaultPhotoFormat;
            this.photoPlacement = defaultPhotoPlacement;
            this.updateParameters(photoLabel, photoLabelPosition, minDpi, targetDpi, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY);

            if (this.isFileSupported())
            {
                try
                {
                // Bleed goes in only when enabled, and FIT placement is passed as a flag; any
                // exception is kept as loadError instead of being thrown, leaving editedImage
                // null.
                this.editedImage = new EditedImage(this.file, this.innerFrameW, this.innerFrameH, bleed ? bleedSize : 0, this.targetDpi, this.photoPlacement == PhotoPlacement.FIT, generateFullThumbnail, tmpDir);
                }
                catch (Exception ex)
                {
                    this.loadError = ex.Message;
                }
            }
        }
        #endregion Constructors

        #region Public Methods
        public virtual void updateParameters(PhotoLabel photoLabel, PhotoLabelPosition photoLabelPosition, int? minDpi, int? targetDpi, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedPhotoDistance, double fixedPhotoDistanceX, double fixedPhotoDistanceY)
        {
            this.photoLabel = photoLabel;
            this.photoLabelPosition = photoLabelPosition;
            this.minDpi = minDpi;
            this.targetDpi = targetDpi;

            this.bleed = bleed;
            this.bleedSize = bleedSize;
            this.cropMarks = cropMarks;
            this.cropMarksSize = cropMarksSize;

            this.fixedPhotoDistance = fixedPhotoDistance;
            this.fixedPhotoDistanceX = fixedPhotoDistanceX;
            this.fixedPhotoDistanceY = fixedPhotoDistanceY;

            // Tells the already loaded image about the new inner frame and settings so its crop
            // and size are recalculated.
            if (this.editedImage != null)
                this.editedImage.pdUpdated(this.innerFrameW, this.innerFrameH, bleed ? bleedSize : 0, targetDpi, this.photoPlacement == PhotoPlacement.FIT);
        }

        public virtual void updateDimensions(CustomizableValues.Dimensions.Item i)
        {
            // The recommendation is worked out against the old photoFormat before it is replaced,
            // so choosing exactly the proposed size sets usingRecomendedFormat.
            CustomizableValues.Dimensions.Item recommendedFormat = null;
            if (!this.isFormatOk(ref recommendedFormat) && i.width == recommendedFormat.width && i.height == recommendedFormat.height)
                this.usingRecomendedFormat = true;

            this.photoFormat = i;
            // Keeps the fit or fill mode the image already holds instead of reading photoPlacement
            // again. A file that was not loaded has no editedImage to update.
            if (this.editedImage != null)
                this.editedImage.pdUpdated(this.innerFrameW, this.innerFrameH, bleed ? bleedSize : 0, targetDpi, this.editedImage.filFillLastFit);
        }

        public virtual bool isFileSupported()
        {
            return Image.SupportedExtensions.Contains(this.file.Extension.ToLower());
        }

        public virtual bool isDpiOk()
        {
            // Each early return treats a case that cannot be judged as acceptable: no minimum set,
            // a failed load or an unsupported file.
            if (!this.minDpi.HasValue)
                return true;

            if (!this.successfulyLoaded())
                return true;

            if (!this.isFileSupported())
                return true;

            // With a minimum set, a photo whose effective DPI is below it fails; the comparison is
            // made on nullable ints.
            return this.editedImage.oDpi >= this.minDpi;
        }

        public virtual bool isFormatOk()
        {
            CustomizableValues.Dimensions.Item bestFits = null;
            return isFormatOk(ref bestFits);
        }

        /// <summary>
        /// Starts from the current format's ratio gap, taking the better of its two orientations,
        /// and then lets isFormatBetter replace the best fit with any configured size that beats
        /// it. Returns true only when the winner has the current width and height. Example: a
        /// 3000x2000 px photo has a ratio of 1.5; a 10x10 format gives a gap of 0.5, and a 9x13
        /// size (area 117, within half of 100) flipped to 13/9 = 1.444 gives a gap of 0.056, so
        /// 9x13 is recommended and the result is false.
        /// </summary>
        public virtual bool isFormatOk(ref CustomizableValues.Dimensions.Item bestFit)
        {
            bestFit = this.photoFormat;

            if (this.usingRecomendedFormat)
                return true;

            // As in isDpiOk, a file that failed to load or isn't supported has no editedImage to
            // judge, so it passes.
            if (!this.successfulyLoaded())
                return true;

            if (!this.isFileSupported())
                return true;

            // Every candidate's area is compared with this original area, not with the best fit
            // found so far.
            double originalDimensionsArea = photoFormat.width * photoFormat.height;
            double photoSidesRatio = (double)this.editedImage.imageWidthPx / this.editedImage.imageHeightPx;
            double bestDiffSoFar = Math.Abs((double)this.photoFormat.width / this.photoFormat.height - photoSidesRatio), temp = Math.Abs((double)this.photoFormat.height / this.photoFormat.width - photoSidesRatio);
            bestDiffSoFar = (bestDiffSoFar < temp) ? bestDiffSoFar : temp;

            foreach (var newFormat in Models.StaticStorage.settings.photoDimensions.GetAllItems())
            {
                if (this.isFormatBetter(photoSidesRatio, originalDimensionsArea, ref bestDiffSoFar, newFormat))
                    bestFit = newFormat;
            }

            return (bestFit.width == this.photoFormat.width && bestFit.height == this.photoFormat.height);
        }

        /// <summary>
        /// A candidate counts only if its area is within half of the original area and one of its
        /// orientations improves the ratio gap by more than 0.1. For an original area of 100, a
        /// 10x15 size (area 150, a difference of 50) is rejected because the test is strictly less
        /// than 50. On success bestDiffSoFar is tightened, so later candidates must beat the new
        /// gap by another 0.1.
        /// </summary>
        public virtual bool isFormatBetter(double photoSidesRatio, double originalDimensionsArea, ref double bestDiffSoFar, CustomizableValues.Dimensions.Item newFormat)
        {
            //Is newFormat closer to the photo format than an exisiting recomendation?
            double ratio = (double)newFormat.width / newFormat.height;
            double inversedRatio = (double)newFormat.height / newFormat.width;
            double diff1 = Math.Abs(ratio - photoSidesRatio), diff2 = Math.Abs(inversedRatio - photoSidesRatio);

            //If so, mark it as the preferred one
            if ((Math.Abs(newFormat.width * newFormat.height - originalDimensionsArea) < originalDimensionsArea / 2))
            {
                if (diff1 < bestDiffSoFar - 0.1)
                {
                    bestDiffSoFar = diff1;
                    return true;
                }
                else if (diff2 < bestDiffSoFar - 0.1)
                {
                    bestDiffSoFar = diff2;
                    return true;
                }
            }

            return false;
        }

        public virtual bool successfulyLoaded()
        {
            return this.loadError == null;
        }

        /// <summary>
        /// rotatedOnPaper is stored first because the outer frame values depend on it; the returned
        /// width and height are then swapped to page orientation.
        /// </summary>
        public virtual void calculateFrame(out double width, out double height, bool rotated90)
        {
            this.rotatedOnPaper = rotated90;
            width = this.outerFrameW;
            height = this.outerFrameH;

            if (rotated90)
            {
                double temp;
                temp = width;
                width = height;
                height = temp;
            }
        }

        /// <summary>
        /// Returns the outer frame at the given origin, with its sides swapped when the photo lies
        /// rotated.
        /// </summary>
        public virtual PlacedFrame getPlacedFrame(double originX, double originY, bool rotated90)
        {
            this.rotatedOnPaper = rotated90;
            PlacedFrame pf = new PlacedFrame();
            pf.top = originY;
            pf.left = originX;

            if (!rotated90)
            {
                pf.width = this.outerFrameW;
                pf.height = this.outerFrameH;
            }
            else
            {
                pf.width = this.outerFrameH;
                pf.height = this.outerFrameW;
            }

            return pf;
        }

        /// <summary>
        /// Reads the inner frame using the rotation left by the previous call, so call
        /// getPlacedFrame or calculateFrame with the same rotation first. When rotated, the X and Y
        /// offsets and the width and height trade places, and the picture, drawn turned a quarter
        /// counter-clockwise, takes its right margin as its top offset.
        /// </summary>
        public virtual PlacedImage getPlacedImage(double originX, double originY, bool rotated90)
        {
            PlacedImage pi = new PlacedImage();
            pi.rotated90 = rotated90;
            pi.editedImage = this.editedImage;

            if (!rotated90)
            {
                pi.top = originY + this.innerFrameY + this.editedImage.oTop;
                pi.left = originX + this.innerFrameX + this.editedImage.oLeft;
                pi.width = this.editedImage.oWidth;
                pi.height = this.editedImage.oHeight;
            }
            else
            {
                pi.top = originY + this.innerFrameX + this.editedImage.oRight;
                pi.left = originX + this.innerFrameY + this.editedImage.oTop;
                pi.width = this.editedImage.oHeight;
                pi.height = this.editedImage.oWidth;
            }

            return pi;
        }

        public virtual PlacedText getPlacedText(double originX, double originY, bool rotated90, double pageWidth)
        {
            this.rotatedOnPaper = rotated90;
            // No caption returns null, so callers must allow for a missing text.
            if (this.photoLabel == PhotoLabel.NONE)
                return null;

            // Only the name of the photo's own folder is used, for example "Holiday" in a caption
            // such as "Holiday, 3, IMG_01.jpg" for FOLDER_ORDER_NAME with image number 3.
            String directoryName = new DirectoryInfo(Path.GetDirectoryName(this.file.FullName)).Name;
            PlacedText pt = new PlacedText();
            pt.rotated90 = rotated90;
            pt.backSide = this.photoLabelPosition == PhotoLabelPosition.BACK_SIDE;

            switch (this.photoLabel)
            {
                case PhotoLabel.FOLDER_NAME:
                    pt.text = directoryName + ", " + this.file.Name;
                    break;
                case PhotoLabel.FOLDER_ORDER:
                    pt.text = directoryName + ", " + this.imageNumber;
                    break;
                case PhotoLabel.FOLDER_ORDER_NAME:
                    pt.text = directoryName + ", " + this.imageNumber + ", " + this.file.Name;
                    break;
                case PhotoLabel.NAME:
                    pt.text = this.file.Name;
                    break;
                case PhotoLabel.ORDER:
                    pt.text = this.imageNumber.ToString();
                    break;
                case PhotoLabel.ORDER_NAME:
                    pt.text = this.imageNumber + ", " + this.file.Name;
                    break;
            }

            // The caption is a strip 5 units deep just below the inner frame, as wide as the print
            // format; when rotated it becomes a 5-unit-wide strip beside the frame.
            if (!rotated90)
            {
                pt.width = this.photoFormat.width;
                pt.height = PlacedText.heightInMm;
                pt.left = originX + this.cleanX;
                pt.top = originY + this.innerFrameY + this.innerFrameH;                
            }
            else
            {
                pt.width = PlacedText.heightInMm;
                pt.height = this.photoFormat.width;
                pt.top = originY + this.cleanY;
                pt.left = originX + this.innerFrameY + this.innerFrameH;
            }

            // For the back side the strip moves to the middle of the frame (down, or across when
            // turned) and is mirrored across the page width so it lands behind the photo once the
            // sheet is turned over: with a page width of 210, a left of 20 and a width of 100, the
            // new left is 90.
            if (this.photoLabelPosition == PhotoLabelPosition.BACK_SIDE)
            {
                if (!rotated90)
                {
                    pt.top = originY + this.outerFrameH / 2;
                    pt.left = pageWidth - pt.left - pt.width;
                }
                else
                {
                    pt.left = originX + this.outerFrameH / 2;
                    pt.left = pageWidth - pt.left - pt.width;
                }
            }

            return pt;
        }

        public virtual List<PlacedCropMark> getPlacedCropMarks(double originX, double originY, bool rotated90, PlacedImage pi)
        {
            this.rotatedOnPaper = rotated90;
            if (!this.cropMarks)
                return null;

            double bleedAddSize = 0;
            if (this.bleed)
                bleedAddSize = this.bleedSize;
            
            // Marks are pushed out by the bleed as well, so they sit outside the printed bleed
            // area and their spad sides carry the bleed width.
            double size = this.cropMarksSize + bleedAddSize;
            double tlx, tly, blx, bly, trx, tryy;
            
            // Corners are measured from the clean print edge. Example: cleanX 5, cleanY 5, a mark
            // size of 3 and a bleed of 2 give size 5, so the top-left mark starts at origin plus
            // (0,0). For a 100x150 format the right marks start at X 105 and the bottom marks at Y
            // 155.
            if (!rotated90)
            {
                tlx = originX + this.cleanX - size;
                blx = originX + this.cleanX - size;
                bly = originY + this.cleanY + this.photoFormat.height;
                trx = originX + this.cleanX + this.photoFormat.width;
                tly = originY + this.cleanY - size;
                tryy = originY + this.cleanY - size;                
            }
            else
            {
                // When rotated, the clean offsets and the format's width and height trade axes.
                tlx = originX + this.cleanY - size;
                blx = originX + this.cleanY - size;
                bly = originY + this.cleanX + this.photoFormat.width;
                trx = originX + this.cleanY + this.photoFormat.height;
                tly = originY + this.cleanX - size;
                tryy = originY + this.cleanX - size;                
            }

            // The four corners are added in clockwise order from top-left, and each is linked to
            // the placed image it frames.
            List<PlacedCropMark> placedCropMarks = new List<PlacedCropMark>();

            PlacedCropMark pcm;
            pcm = new PlacedCropMark();
            pcm.position = PlacedCropMark.Position.TOP_LEFT;
            pcm.top = tly;
            pcm.left = tlx;
            pcm.width = size;
            pcm.height = size;
            pcm.spadHeight = bleedAddSize;
            pcm.spadWidth = bleedAddSize;
            pcm.relatedImage = pi;
            placedCropMarks.Add(pcm);

            pcm = new PlacedCropMark();
            pcm.position = PlacedCropMark.Position.TOP_RIGHT;
            pcm.top = tryy;
            pcm.left = trx;
            pcm.width = size;
            pcm.height = size;
            pcm.spadHeight = bleedAddSize;
            pcm.spadWidth = bleedAddSize;
            pcm.relatedImage = pi;
            placedCropMarks.Add(pcm);

            pcm = new PlacedCropMark();
            pcm.position = PlacedCropMark.Position.BOTTOM_RIGHT;
            pcm.top = bly;
            pcm.left = trx;
            pcm.width = size;
            pcm.height = size;
            pcm.spadHeight = bleedAddSize;
            pcm.spadWidth = bleedAddSize;
            pcm.relatedImage = pi;
            placedCropMarks.Add(pcm);

            pcm = new PlacedCropMark();
            pcm.position = PlacedCropMark.Position.BOTTOM_LEFT;
            pcm.top = bly;
            pcm.left = blx;
            pcm.width = size;
            pcm.height = size;
            pcm.spadHeight = bleedAddSize;
            pcm.spadWidth = bleedAddSize;
            pcm.relatedImage = pi;
            placedCropMarks.Add(pcm);
            
            return placedCropMarks;
        }
        #endregion Public Methods
    }
}
