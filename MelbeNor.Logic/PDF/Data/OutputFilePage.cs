/*
 * Places photos on one page, left to right and then down in rows, and keeps track of what is
 * placed. Each placed photo adds a frame, an image, and optionally a caption and crop marks to the
 * inherited lists. After layout, the page content can be shifted or centred, and crop marks that
 * run into a neighbouring photo are shortened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
namespace MelbeNor.Logic.PDF.Data {
	public class OutputFilePage : MelbeNor.PDF.Data.OutputFilePage {

        public OutputFilePage(int width, int height, double pageBorderSize) : base(width, height, pageBorderSize)
        {
		}

		/// <summary>
		/// Returns false when the frame fits neither at the cursor nor at the start of a new row,
		/// which tells callers the page is full.
		/// </summary>
		public virtual bool AddImage(Image img, bool rotated90) {
			double imageFrameWidth;
			double imageFrameHeight;
			img.calculateFrame(out imageFrameWidth, out imageFrameHeight, rotated90);

			if (!this.CanBePlaced(nextX, nextY, imageFrameWidth, imageFrameHeight)) {
				// The row break moves the cursor below the lowest frame placed so far, so a new
				// row clears the tallest photo in the row above.
				this.moveNextToNewRow();
				if (!this.CanBePlaced(nextX, nextY, imageFrameWidth, imageFrameHeight)) {
					return false;
				}
			}

			double originX = this.nextX, originY = this.nextY;
			// Only the x cursor moves after a placement. nextY changes only on a row break.
			nextX += imageFrameWidth;

			this.AddImageElements(img, rotated90, originX, originY);

			return true;
		}
		public virtual bool CanBePlaced(double originX, double originY, double imageFrameW, double imageFrameH) {
			if (originX + imageFrameW > this.maxX) {
				return false;
			}

			if (originY + imageFrameH > this.maxY) {
				return false;
			}

			return true;
		}
		public virtual void moveNextToNewRow() {
			if (this.placedFrames.Count > 0) {
				// With no frames placed yet, nextY is left where it is.
				this.nextY = this.placedFrames.Max(i => i.top + i.height);
			}
			this.nextX = pageBorderSize;
		}
		public virtual void AddImageElements(Image img, bool rotated90, double originX, double originY) {
			// The frame, image, text and crop marks are all built from the same origin and
			// rotation, so they stay lined up with each other.
			MelbeNor.PDF.Data.OutputFilePage.PlacedFrame placedFrame = img.getPlacedFrame(originX, originY, rotated90);
			placedFrames.Add(placedFrame);

			MelbeNor.PDF.Data.OutputFilePage.PlacedImage placedImage = img.getPlacedImage(originX, originY, rotated90);
			placedImages.Add(placedImage);

			MelbeNor.PDF.Data.OutputFilePage.PlacedText placedText = img.getPlacedText(originX, originY, rotated90, this.width);
			if (placedText != null) {
				placedTexts.Add(placedText);
			}

			List<MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark> placedCropMarks = img.getPlacedCropMarks(originX, originY, rotated90, placedImage);
			if (placedCropMarks != null)
				this.placedCropMarks.AddRange(placedCropMarks);
		}

        public virtual bool isEmpty()
        {
            return this.placedImages.Count == 0;
        }

        public virtual void moveContentToCenter(ref double moveX, ref double moveY)
        {
            // Measures the rightmost and bottommost frame edges and splits the space left before
            // the far border. For example, with width 210, border 5 and rightmost edge 185, moveX
            // = (210−5−185)/2 = 10. Max throws on an empty sequence, so the page needs at least
            // one frame.
            double contentRight = placedFrames.Max(i => i.left + i.width);
            moveX = (this.width - this.pageBorderSize - contentRight) / 2;

            double contentBottom = placedFrames.Max(i => i.top + i.height);
            moveY = (this.height - this.pageBorderSize - contentBottom) / 2;

            // The offset is written back through ref so callers can apply it to other pages.
            moveContent(moveX, moveY);
        }

        public virtual void moveContent(double moveX, double moveY)
        {
            foreach (var placedFrame in placedFrames)
            {
                placedFrame.left += moveX;
                placedFrame.top += moveY;
            }

            foreach (var pI in placedImages)
            {
                pI.left += moveX;
                pI.top += moveY;
            }

            foreach (var pCM in placedCropMarks)
            {
                pCM.left += moveX;
                pCM.top += moveY;
            }

            foreach (var pT in placedTexts)
            {
                if (!pT.backSide)
                {
                    pT.left += moveX;
                    pT.top += moveY;
                }
                else
                {
                    // A back-side caption is mirrored across the page width, so it moves the
                    // other way to stay behind its photo.
                    pT.left -= moveX;
                    pT.top += moveY;
                }
            }
        }

		/// <summary>
		/// Checks every crop mark against every image other than the one it belongs to. Where they
		/// overlap, the mark is cut back from the overlapped end, following its corner position.
		/// </summary>
		public virtual void checkAndFixCropMarks() {
			foreach (var pCM in placedCropMarks) {
				foreach (var pI in this.placedImages) {
					if (Object.ReferenceEquals(pCM.relatedImage, pI)) {
						continue;
					}

					RectangleF pCMrect = pCM.rect;
					RectangleF pIRect = pI.rect;
					if (pIRect.IntersectsWith(pCMrect)) {
						// RectangleF is a struct, so it is a copy and Intersect leaves pIRect
						// unchanged.
						var it = pIRect;
						it.Intersect(pCMrect);

						// Exact equality is used, so a trim happens only when the overlap shares
						// the mark's edge exactly. Example: a TOP_RIGHT mark at top 20 with height
						// 5, overlapped from 20 to 23, becomes top 23 with height 2.
						if (it.Left == pCM.left) {
							if (it.Top == pCM.top) {
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.TOP_RIGHT) {
									pCM.top = it.Top + it.Height;
									pCM.height -= it.Height;
								}
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.BOTTOM_LEFT) {
									pCM.left = it.Left + it.Width;
									pCM.width -= it.Width;
								}
							}
							if (it.Top + it.Height == pCM.top + pCM.height) {
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.BOTTOM_RIGHT) {
									pCM.height -= it.Height;
								}
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.TOP_LEFT) {
									pCM.left = it.Left + it.Width;
									pCM.width -= it.Width;
								}
							}
						}

						// Same as above for overlaps that reach the mark's right edge. Here the
						// width or height is reduced without moving the mark's origin, except for
						// TOP_LEFT.
						if (it.Left + it.Width == pCM.left + pCM.width) {
							if (it.Top == pCM.top) {
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.TOP_LEFT) {
									pCM.top = it.Top + it.Height;
									pCM.height -= it.Height;
								}
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.BOTTOM_RIGHT) {
									pCM.width -= it.Width;
								}
							}
							if (it.Top + it.Height == pCM.top + pCM.height) {
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.TOP_RIGHT) {
									pCM.width -= it.Width;
								}
								if (pCM.position == MelbeNor.PDF.Data.OutputFilePage.PlacedCropMark.Position.BOTTOM_LEFT) {
									pCM.height -= it.Height;
								}
							}
						}
					}
				}
			}
		}


	}
}
