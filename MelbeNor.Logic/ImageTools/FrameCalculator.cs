/*
 * Computes where each photo's frame sits on a print sheet, in the photo format's units. It gives
 * the inner frame (photo plus bleed) and its offset, the outer frame (inner frame plus crop-mark
 * margin, or photo plus fixed spacing), and the clean corner where the trimmed photo begins. Every
 * method takes the same options. Fixed-distance mode overrides bleed and crop marks for offsets
 * and outer size, and rotatedOnPaper swaps which of fixedDistanceX and fixedDistanceY applies to
 * each axis.
 */
using static MelbeNor.Logic.Settings.Data.CustomizableValues.Dimensions;
using static MelbeNor.Logic.Settings.Data.Output;
using static MelbeNor.PDF.Data.OutputFilePage;

namespace MelbeNor.Logic.ImageTools
{
    static class FrameCalculator
    {
        public static double getInnerFrameX
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            // Half the spacing lies on each side of the photo and the bleed reaches into it, so
            // the inner frame starts bleedSize before that half. Example: not rotated,
            // fixedDistanceY 6 and bleed 2 give 6 / 2 - 2 = 1.
            if (fixedDistance)
            {
                var bleedIfEnabled = 0.0;
                if (bleed)
                {
                    bleedIfEnabled = bleedSize;
                }

                if (rotatedOnPaper)
                {
                    return (fixedDistanceX / 2) - bleedIfEnabled;
                }
                else
                {
                    return (fixedDistanceY / 2) - bleedIfEnabled;
                }
            }
            else if (cropMarks)
            {
                // Without fixed spacing the inner frame sits just inside the crop-mark margin;
                // with neither option it starts at 0.
                return cropMarksSize;
            }
            return 0;
        }

        public static double getInnerFrameY
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            if (fixedDistance)
            {
                var bleedIfEnabled = 0.0;
                if (bleed)
                {
                    bleedIfEnabled = bleedSize;
                }

                // The axes mirror getInnerFrameX: an unrotated photo uses fixedDistanceX
                // vertically, matching getOuterFrameH and cleanY.
                if (rotatedOnPaper)
                {
                    return (fixedDistanceY / 2) - bleedIfEnabled;
                }
                else
                {
                    return (fixedDistanceX / 2) - bleedIfEnabled;
                }
            }
            else if (cropMarks)
            {
                return cropMarksSize;
            }
            return 0;
        }

        public static double getInnerFrameW
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            // Bleed is added on both sides, so width 100 with bleed 3 gives 106. Crop marks and
            // spacing never change the inner size.
            if (bleed)
            {
                return photoFormat.width + 2 * bleedSize;
            }
            return photoFormat.width;
        }

        public static double getInnerFrameH
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            if (bleed)
            {
                return photoFormat.height + 2 * bleedSize;
            }
            return photoFormat.height;
        }

        public static double getOuterFrameW
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            // Fixed spacing replaces bleed and crop marks in the outer size: an unrotated width of
            // 100 with fixedDistanceY 6 gives 106.
            if (fixedDistance)
            {
                if (rotatedOnPaper)
                {
                    return photoFormat.width + fixedDistanceX;
                }
                else
                {
                    return photoFormat.width + fixedDistanceY;
                }
            }

            var w = getInnerFrameW(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedDistance, fixedDistanceX, fixedDistanceY, rotatedOnPaper);
            // Crop marks add a margin on both sides: width 100, bleed 3 and crop marks 5 give 106
            // + 10 = 116.
            if (cropMarks)
            {
                return w + 2 * cropMarksSize;
            }
            return w;
        }

        public static double getOuterFrameH
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, PhotoLabel photoLabel, PhotoLabelPosition photoLabelPosition, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            // This early return also skips the label space reserved further down.
            if (fixedDistance)
            {
                if (rotatedOnPaper)
                {
                    return photoFormat.height + fixedDistanceY;
                }
                else
                {
                    return photoFormat.height + fixedDistanceX;
                }
            }

            var h = getInnerFrameH(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedDistance, fixedDistanceX, fixedDistanceY, rotatedOnPaper);
            var cms = 0.0;
            if (cropMarks)
            {
                cms = cropMarksSize;
            }
            var frameh = h + 2 * cms;
            // A label printed below needs a bottom margin of at least 5, so a smaller crop-mark
            // margin is topped up. Example: height 100, no bleed and crop marks 2 give 104 + 3 =
            // 107; with crop marks off, the full 5 is added.
            if (photoLabel != PhotoLabel.NONE && photoLabelPosition == PhotoLabelPosition.UNDER && cms < PlacedText.heightInMm)
            {
                frameh += (PlacedText.heightInMm - cms);
            }
            return frameh;
        }

        /// <summary>
        /// Souřadnice rohu pro oříznutí. (cílový formát, ne velikost celého PDF, tedy oříznuto paternem, bleedem atd.)
        /// </summary>
        public static double cleanX
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            // In fixed mode the clean corner is just half the spacing, because the bleed
            // subtracted in getInnerFrameX is added back. Otherwise it is the inner offset plus
            // the bleed.
            if (fixedDistance)
            {
                if (rotatedOnPaper)
                {
                    return fixedDistanceX / 2;
                }
                else
                {
                    return fixedDistanceY / 2;
                }
            }

            var x = getInnerFrameX(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedDistance, fixedDistanceX, fixedDistanceY, rotatedOnPaper);
            // Example: crop marks 5 and bleed 3 give 5 + 3 = 8, the point where the trimmed photo
            // begins.
            if (bleed)
            {
                x += bleedSize;
            }
            return x;
        }

        /// <summary>
        /// Souřadnice rohu pro oříznutí. (cílový formát, ne velikost celého PDF, tedy oříznuto paternem, bleedem atd.)
        /// </summary>
        public static double cleanY
            (Item photoFormat, bool bleed, double bleedSize, bool cropMarks, double cropMarksSize, bool fixedDistance, double fixedDistanceX, double fixedDistanceY, bool rotatedOnPaper)
        {
            if (fixedDistance)
            {
                if (rotatedOnPaper)
                {
                    return fixedDistanceY / 2;
                }
                else
                {
                    return fixedDistanceX / 2;
                }
            }

            var y = getInnerFrameY(photoFormat, bleed, bleedSize, cropMarks, cropMarksSize, fixedDistance, fixedDistanceX, fixedDistanceY, rotatedOnPaper);
            if (bleed)
            {
                y += bleedSize;
            }
            return y;
        }

    }
}
