/*
 * Holds one output profile: photo size, placement, DPI limits, labels, paper, imposition,
 * grouping, bleed, crop marks and spacing, with the defaults a new profile starts from.
 * doesPhotoFormatFit asks FrameCalculator for the whole frame a photo needs and tests it against
 * the printable page, first as it is and then turned. isSettingsOk combines that test with layout
 * rule checks and licence limits read from StaticStorage, and reports each failure through its own
 * ref flag.
 */
using MelbeNor.Logic.ImageTools;
using MelbeNor.Logic.Models;
using MelbeNor.Logic.Settings.Data.CustomizableValues;

namespace MelbeNor.Logic.Settings.Data
{
    public class Output
    {
        public enum Imposition
        {
            CUT_N_STACK, N_UP
        }
        public enum ImpositionPosition
        {
            TOPLEFT, CENTER
        }
        public enum PhotoGrouping
        {
            TOGETHER_IN_GRID, PAGE, PDF
        }
        public enum PhotoPlacement
        {
            FIT, FILL
        }
        public enum PhotoLabel
        {
            NONE, ORDER, FOLDER_ORDER, NAME, ORDER_NAME, FOLDER_NAME, FOLDER_ORDER_NAME
        }
        public enum PhotoLabelPosition
        {
            UNDER, BACK_SIDE
        }

        private string _name;
        public virtual string name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        private bool _homepage = true;
        public virtual bool homepage
        {
            get
            {
                return _homepage;
            }
            set
            {
                _homepage = value;
            }
        }

        //Image settings
        public Dimensions.Item photoFormat = new Dimensions.Item(false, "10x15cm", 150, 100);
        public PhotoPlacement photoPlacement = PhotoPlacement.FILL;
        public int? photoMinDpi = 150;
        public int? photoTargetDpi = 300;
        public PhotoLabel photoLabel = PhotoLabel.FOLDER_ORDER_NAME;
        //Paper settings
        public Dimensions.Item paperFormat = new Dimensions.Item(false, "A4", 297, 210);
        public Imposition imposition = Imposition.N_UP;
        public ImpositionPosition impositionPosition = ImpositionPosition.CENTER;
        public PhotoGrouping photoGrouping = PhotoGrouping.PAGE;

        //Image Staff
        public bool bleed = true;
        /// <summary>
        /// These sizes use the same units as the paper and photo sizes (297 by 210 for A4), since
        /// the page border is subtracted from the paper size directly and isSettingsOk compares
        /// twice the bleed with the fixed spacing.
        /// </summary>
        public double bleedSize = 3;
        public bool cropMarks = true;
        public double cropMarksSize = 3;
        public PhotoLabelPosition photoLabelPosition = PhotoLabelPosition.UNDER;
        //Paper staff
        public double pageBorderSize = 0;
        public bool fixedPhotoDistance = false;
        public double fixedPhotoDistanceX = 6;
        public double fixedPhotoDistanceY = 6;

        /// <summary>
        /// The border is taken off both sides of the paper, so A4 (297 by 210) with pageBorderSize
        /// 5 leaves 287 by 200. The frame comes from FrameCalculator with this profile's bleed,
        /// crop marks and spacing, and for the height also the label settings. If the straight
        /// frame is too big in either direction, it is recomputed with the last argument true and
        /// checked with page width against frame height and page height against frame width; true
        /// comes only from a pass in one of the two orientations.
        /// </summary>
        public virtual bool doesPhotoFormatFit(Dimensions.Item photoFormat)
        {
            double pageWidth = paperFormat.width - 2 * pageBorderSize;
            double pageHeight = paperFormat.height - 2 * pageBorderSize;
            double photoWidth = FrameCalculator.getOuterFrameW(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, false);
            double photoHeight = FrameCalculator.getOuterFrameH(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, photoLabel, photoLabelPosition, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, false);
            if (pageWidth >= photoWidth && pageHeight >= photoHeight)
            {
                return true;
            }
            else
            {
                photoWidth = FrameCalculator.getOuterFrameW(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, true);
                photoHeight = FrameCalculator.getOuterFrameH(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, photoLabel, photoLabelPosition, fixedPhotoDistance, fixedPhotoDistanceX, fixedPhotoDistanceY, true);
                if (pageWidth >= photoHeight && pageHeight >= photoWidth)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when all five flags are false; the format, cut-and-stack and spacing
        /// flags are rewritten on every call.
        /// </summary>
        public virtual bool isSettingsOk(ref bool wrongFormat, ref bool wrongCutnStack, ref bool wrongFixedPhotoDistance, ref bool wrongPaperOffice, ref bool wrongPaperTest)
        {
            wrongFormat = !doesPhotoFormatFit(photoFormat);
            // Cut-and-stack is accepted only together with one-PDF-per-size grouping; any other
            // grouping raises this flag.
            wrongCutnStack = imposition == Imposition.CUT_N_STACK && photoGrouping != PhotoGrouping.PDF;
            // With bleed and fixed spacing both on, each gap must hold two bleeds: bleedSize 3
            // needs a spacing of at least 6, so 6 passes and 5 raises the flag.
            wrongFixedPhotoDistance = bleed && fixedPhotoDistance && ((bleedSize * 2 > fixedPhotoDistanceX) || (bleedSize * 2 > fixedPhotoDistanceY));

            // With neither licence valid, the paper is compared with the A4 item from the paper
            // settings; the flag is raised when both its width and its height differ from that
            // item.
            if (!StaticStorage.loggedUser.license.licenseValid && !StaticStorage.loggedUser.license.officeLicenseValid)
            {
                if (paperFormat.width != StaticStorage.settings.paperDimensions.tvItem.width && paperFormat.height != StaticStorage.settings.paperDimensions.tvItem.height)
                {
                    wrongPaperTest = true;
                }
            }
            else
            {
                // Any valid licence, full or office, clears the test flag.
                wrongPaperTest = false;
            }

            // With only an office licence, paper larger than A3 in both orientations raises the
            // office flag, for example SRA3 at 450 by 320.
            if (!StaticStorage.loggedUser.license.licenseValid && StaticStorage.loggedUser.license.officeLicenseValid)
            {
                if (StaticStorage.settings.paperDimensions.isBiggerThanMaxOffice(paperFormat))
                {
                    wrongPaperOffice = true;
                }
            }
            else
            {
                // A full licence, or no office licence, clears the office flag.
                wrongPaperOffice = false;
            }

            return !wrongFormat && !wrongCutnStack && !wrongFixedPhotoDistance && !wrongPaperTest && !wrongPaperOffice;
        }
    }
}
