/*
 * Keeps the placement of one photo inside a print frame measured in millimetres: a scale in
 * millimetres per source pixel, a quarter-turn rotation index and the image centre relative to the
 * frame. The constructor reads the pixel size and calls pdUpdated, which picks an initial rotation
 * and then fits or fills the frame; doRotate, doZoom and toggleFitFill later change the same
 * state. The derived m properties give the image edges relative to the frame, and the o properties
 * give the part of the frame the image covers. getCropedRotatedImage turns these into a pixel
 * crop, which generateImage and generateThumbnail write out at print or preview size.
 */
using ImageMagick;
using System;
using System.Linq;
using System.Drawing;
using System.IO;

namespace MelbeNor.PDF.ImageTools
{
    public class EditedImage
    {        
        private FileInfo file;
        /// <summary>
        /// Frame size and bleed share the placement's millimetre units. targetDpi, when set, caps
        /// the pixel density of the printed image in generateImage.
        /// </summary>
        private double frameWidth;
        private double frameHeight;
        private double bleedSize;
        private int? targetDpi;

        /// <summary>
        /// Files whose extension is not listed here are written as PNG by generateImage.
        /// </summary>
        private static string[] SafeExtensions = { ".jpg", ".jpeg", ".png", ".bmp" };

        /// <summary>
        /// Výchozí pootočení na šířku.
        /// </summary>
        public int imageWidthPx;
        /// <summary>
        /// Výchozí pootočení na výšku
        /// </summary>
        public int imageHeightPx;

        /// <summary>
        /// oLeft, oTop, oRight and oBottom are the frame margins the image leaves uncovered. A
        /// negative edge offset means the image overhangs that side, so the margin there is 0.
        /// </summary>
        public double oLeft{
            get{
                if (mLeft <= 0 ){
                    return 0;
                }
                return mLeft;
            }
        }
        public double oTop{
            get{
                if (mTop <= 0 ){
                    return 0;
                }
                return mTop;
            }
        }
        public double oRight{
            get{
                if (mRight <= 0 ){
                    return 0;
                }
                return mRight;
            }
        }
        public double oBottom{
            get{
                if (mBottom <= 0 ){
                    return 0;
                }
                return mBottom;
            }
        }
        /// <summary>
        /// The width of the frame area the image actually covers. A 100 mm frame with 5 mm
        /// uncovered on the left and none on the right gives 95.
        /// </summary>
        public double oWidth{ get{ return frameWidth - oLeft - oRight; } }
        public double oHeight{ get{ return frameHeight - oTop - oBottom; } }
        /// <summary>
        /// mScale is millimetres per source pixel, so 25.4 divided by it is pixels per inch; a
        /// scale of 0.1 gives 254.
        /// </summary>
        public double oDpi{ get{
            return 25.4 / mScale;                
        } }
        public double mScale = 1;

        /// <summary>
        /// U svislých snímků se roz a vý sobě prohodí!!
        /// </summary>
        public double mRotatedWidth{
            get{
                if (mRotate == 0 || mRotate == 2)
                {
                    return imageWidthPx * this.mScale;
                }
                else
                {
                    return imageHeightPx * this.mScale;
                }
            }
            // Assigning a rotated width rescales the whole image. mScale becomes the given
            // millimetres divided by the pixel count of whichever side lies horizontally, e.g. 150
            // mm over 3000 px gives 0.05; mRotate is left unchanged.
            set{
                if (mRotate == 0 || mRotate == 2)
                {
                    mScale = value / imageWidthPx;
                }
                else
                {
                    mScale = value / imageHeightPx;
                }
            }
        }
        public double mRotatedHeight{
            get{
                if (mRotate == 0 || mRotate == 2)
                {
                    return imageHeightPx * this.mScale;
                }
                else
                {
                    return imageWidthPx * this.mScale;
                }
            }
            set{
                if (mRotate == 0 || mRotate == 2)
                {
                    mScale = value / imageHeightPx;
                }
                else
                {
                    mScale = value / imageWidthPx;
                }
            }
        }

        /// <summary>
        /// The image centre, measured in millimetres from the frame's top-left corner. Zoom and
        /// rotation keep it; doCenter resets it to the frame centre.
        /// </summary>
        public double mCenterLeft;
        public double mCenterTop;

        /// <summary>
        /// Offsets of the rotated image's edges from the matching frame edges; a negative value
        /// means the image reaches past that frame edge.
        /// </summary>
        private double mRight { get { return frameWidth - (mCenterLeft + mRotatedWidth / 2); } }
        private double mBottom { get { return frameHeight - (mCenterTop + mRotatedHeight / 2); } }
        public double mLeft { get { return mCenterLeft - mRotatedWidth / 2; } }
        public double mTop { get { return mCenterTop - mRotatedHeight / 2; } }

        /// <summary>
        /// These subtract bleedSize from the left and top offsets; mLeftOrigin and mTopOrigin build
        /// on them.
        /// </summary>
        public double mLeftClean { get { return 0 - bleedSize + mLeft; } }
        public double mTopClean { get { return 0 - bleedSize + mTop; } }        
        

        /// <summary>
        /// Unrotated size in millimetres, independent of mRotate; mLeftOrigin and mTopOrigin use it
        /// because a quarter turn swaps which side lies horizontally.
        /// </summary>
        public double mWidth { get { return imageWidthPx * mScale; } }
        public double mHeight { get { return imageHeightPx * mScale; } }

        /// <summary>
        /// 0 - na šířku, 1 - na výšku
        /// </summary>
        public int mRotate;
        public double mRotateDeg { get { return rotateIndexToDeg(mRotate); } }
        /// <summary>
        /// Souřadnice x pro renderování - pokud by obrázek nebyl oříznut na stranu na rámeček
        /// </summary>
        public double mLeftOrigin
        {
            get
            {
                // Gives where the unrotated image's top-left corner lands after the quarter turns.
                // Index 1 moves it to the right edge of the rotated box, whose width is then
                // mHeight. Index 2 moves it to the bottom-right and index 3 to the bottom-left.
                // Any index outside 0 to 3 yields 0.
                switch (this.mRotate)
                {
                    case 0: return this.mLeftClean;
                    case 1: return this.mLeftClean + this.mHeight;
                    case 2: return this.mLeftClean + this.mWidth;
                    case 3: return this.mLeftClean;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// Souřadnice y pro renderování - pokud by obrázek nebyl oříznut na stranu na rámeček
        /// </summary>
        public double mTopOrigin
        {
            get
            {
                switch (this.mRotate)
                {
                    case 0: return this.mTopClean;
                    case 1: return this.mTopClean;
                    case 2: return this.mTopClean + this.mHeight;
                    case 3: return this.mTopClean + this.mWidth;
                    default: return 0;
                }
            }
        }
        public String fullThumbnailPath;
        public bool filFillLastFit;
        /// <summary>
        /// The source is opened here for its pixel size, which pdUpdated needs, and for the
        /// optional preview copy; every later render reopens the file from disk.
        /// </summary>
        public EditedImage(FileInfo file, double frameWidth, double frameHeight, double bleedSize, int? targetDpi, bool fit, bool generateft, String tmpDir)
        {
            this.file = file;
            using (MagickImage i = new MagickImage(file.FullName))
            {
                this.imageWidthPx = (int)i.Width;
                this.imageHeightPx = (int)i.Height;
                this.pdUpdated(frameWidth, frameHeight, bleedSize, targetDpi, fit);
                
                if (generateft)
                {
                    // Writes a JPEG copy at most 400 px wide into tmpDir and keeps its path in
                    // fullThumbnailPath.
                    fullThumbnailPath = generateFullThumbnail(i, tmpDir, 400);
                }
            }            
        }
        public void pdUpdated(double frameWidth, double frameHeight, double bleedSize, int? targetDpi, bool fit)
        {
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;
            this.bleedSize = bleedSize;
            this.targetDpi = targetDpi;
            // Rotation must be settled before fit/fill, because doFitFill measures the rotated
            // sides. Running this again after a frame change re-centres the image and discards any
            // zoom.
            this.doInitRotate();
            this.doFitFill(fit);
        }
        public void generateImage(String path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // The crop is reduced to targetDpi only when it is wider than needed, then written at
            // full quality, replacing any existing file at path.
            using (MagickImage i = this.getCropedRotatedImage())
            {
                if (this.targetDpi.HasValue)
                {
                    this.resampleImageDpi(i, this.targetDpi.Value);
                }
                i.Quality = 100;
                if (!SafeExtensions.Contains(this.file.Extension.ToLower()))
                {
                    i.Format = MagickFormat.Png;
                }
                // A JPEG in CMYK colour space is also switched to PNG before writing.
                if (i.Format == MagickFormat.Jpeg || i.Format == MagickFormat.Jpe)
                {
                    if (i.ColorSpace == ColorSpace.CMYK)
                    {
                        i.Format = MagickFormat.Png;
                    }
                }
                // PDFsharp imports PNGs with 8 bits a sample only, so 1-bit and small palette crops
                // are written as 8-bit RGBA.
                if (i.Format == MagickFormat.Png)
                {
                    i.Format = MagickFormat.Png32;
                }

                i.Write(path);
            }
        }
        public void generateThumbnail(MemoryStream ms, int thumbnailWidth)
        {
            // Renders the same crop as generateImage, scaled to thumbnailWidth pixels with the
            // crop's aspect ratio.
            using (MagickImage i = this.getCropedRotatedImage())
            {
                this.resampleImagePx(i, thumbnailWidth);
                i.Quality = 80;
                if (i.Format != MagickFormat.Jpeg && i.Format != MagickFormat.Jpe)
                {
                    i.Format = MagickFormat.Png;
                }
                
                i.Write(ms);
            }
        }
        public String generateFullThumbnail(MagickImage mi, String tmpFolderPath, int targetWidth)
        {
            
            // Only images wider than targetWidth are shrunk, and the passed MagickImage is changed
            // in place; for example 4000×3000 px becomes 400×300.
            if (imageWidthPx > targetWidth)
            {
                int height = (int)Math.Floor((double)targetWidth / imageWidthPx * imageHeightPx);
                mi.Resize((uint)targetWidth, (uint)height);
            }
            String output = Path.Combine(tmpFolderPath, Guid.NewGuid().ToString("N"));
            // Transparency is flattened onto white because JPEG stores no alpha channel. The
            // output name has no extension, so the format is set explicitly.
            mi.BackgroundColor = MagickColors.White;
            mi.Alpha(AlphaOption.Remove);
            mi.Format = MagickFormat.Jpeg;
            mi.Quality = 80;
            mi.Write(output);
            return output;
        }
        public void doCenter()
        {
            this.mCenterTop = this.frameHeight / 2;
            this.mCenterLeft = this.frameWidth / 2;
        }
        public void doInitRotate()
        {
            // Both flags are true for landscape or square shapes. When frame and photo disagree,
            // the index is set to one quarter turn; otherwise the current rotation is kept as it
            // is.
            bool pdIsLandscape = this.frameWidth >= this.frameHeight;
            bool fileIsLandscape = this.imageWidthPx >= this.imageHeightPx;
            if (pdIsLandscape != fileIsLandscape)
            {
                this.doRotate(1);
            }
        }
        public void doFitFill(bool fit)
        {
            this.doCenter();
            this.filFillLastFit = fit;
            // Each ratio is the scale change that would make one side match the frame. Fill takes
            // the larger ratio so the image covers the frame, and fit takes the smaller so it lies
            // inside. For a 100×150 mm frame and a 200×200 mm image the ratios are 0.5 and 0.75:
            // fill sets the height to 150 mm, giving 150×150, and fit sets the width to 100 mm,
            // giving 100×100. Equal ratios take the height branch.
            double wScale = this.frameWidth / this.mRotatedWidth;
            double hScale = this.frameHeight / this.mRotatedHeight;
            if (wScale > hScale && fit == false || wScale < hScale && fit == true)
            {
                this.mRotatedWidth = this.frameWidth;
            }
            else
            {
                this.mRotatedHeight = this.frameHeight;
            }
        }
        public void toggleFitFill()
        {
            // Flips between fit and fill; doFitFill re-centres, so any zoom and panning are lost.
            doFitFill(!this.filFillLastFit);
        }
        public void doRotate(int index)
        {
            this.mRotate = index;
        }
        public void doRotate(bool right)
        {
            // Steps the index by one quarter turn and wraps it to stay within 0 to 3.
            if (right)
            {
                this.mRotate++;
            }
            else
            {
                this.mRotate--;
            }
            if (this.mRotate < 0)
            {
                this.mRotate = 3;
            }
            if (this.mRotate > 3)
            {
                this.mRotate = 0;
            }
        }


        public void doZoom(bool zoomIn)
        {
            // Each step changes the scale by 5% around the unchanged centre; two zoom-ins give
            // 1.1025 times the size.
            if (zoomIn)
            {
                this.mScale = this.mScale * 1.05;
            }
            else
            {
                this.mScale = this.mScale / 1.05;
            }
        }
        public int mmToPx(double mm)
        {
            // Converts millimetres to source pixels at the current scale, rounding to the nearest
            // pixel.
            return (int)(Math.Round(mm / this.mScale));
        }
        public int rotateIndexToDeg(int rotateIndex)
        {
            switch (rotateIndex)
            {
                case 0: return 0;
                case 1: return 90;
                case 2: return 180;
                case 3: return 270;
                default: return 0;
            }
        }
        public MagickImage getCropedRotatedImage()
        {
            MagickImage i = new MagickImage(this.file.FullName);

            i.Rotate(this.mRotateDeg);
            // The crop rectangle is measured in the rotated image's pixels. Its size is the
            // covered frame area, and its offset is how far the image overhangs the frame's left
            // and top. For example, a 2400×3000 px image at 0.05 mm/px is 120×150 mm; centred in a
            // 100×150 mm frame, mLeft is -10, so the crop is 2000×3000 px starting at x 200.
            Rectangle frame = new Rectangle();
            frame.Width = this.mmToPx(this.oWidth);
            frame.Height = this.mmToPx(this.oHeight);
            if (this.mLeft > 0)
            {
                frame.X = 0;
            }
            else
            {
                frame.X = this.mmToPx(-this.mLeft);               
            }
            if (this.mTop > 0)
            {
                frame.Y = 0;
            }
            else
            {
                frame.Y = this.mmToPx(-this.mTop);   
            }

            // Clamping keeps the rectangle inside the rotated image, so rounding in mmToPx cannot
            // make Crop reach past its edges.
            if (frame.X < 0) { frame.X = 0; }
            if (frame.Y < 0) { frame.Y = 0; }
            if ((frame.Width + frame.X) > i.Width)
            {
                frame.Width = (int)i.Width - frame.X;
            }
            if ((frame.Height + frame.Y) > i.Height)
            {
                frame.Height = (int)i.Height - frame.Y;
            }
            i.Crop(new MagickGeometry(frame.X, frame.Y, (uint)frame.Width, (uint)frame.Height));            
            // The caller owns the returned image and must dispose it; both callers here wrap it in
            // using.
            return i;
        }

        public void resampleImageDpi(MagickImage img, int dpi){
            // Target pixels are the covered millimetres divided by 25.4, times dpi; 100 mm at 300
            // dpi gives 1181. Images already at or below that width are left unscaled.
            int targetWidthPx = (int)Math.Round(this.oWidth / 25.4 * dpi);
            int targetHeightPx = (int)Math.Round(this.oHeight / 25.4 * dpi);
            
            if (img.Width > targetWidthPx)
            {
                img.Resize((uint)targetWidthPx, (uint)targetHeightPx);
            }
        }
        public void resampleImagePx(MagickImage img, int targetWidth)
        {
            // Height follows the current aspect ratio, truncated to whole pixels; scaling
            // 2000×3000 to 200 wide gives 300.
            int targetHeight = (int)((double)img.Height / img.Width * targetWidth);
            img.Resize((uint)targetWidth, (uint)targetHeight);
        }
    }
}
