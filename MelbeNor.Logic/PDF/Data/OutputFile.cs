/*
 * Splits a list of photos into printable pages, one layout pass per group of photos. prepareData
 * numbers the images and picks the groups, either one group per print size or one sorted group.
 * Each group goes to preparePagesForImageGroup, which chooses cut-and-stack or row filling and
 * appends the new pages to the shared inherited pages list. checkIfImagesShouldBeRotated decides
 * orientation from how many frames fit the printable area. After layout, demo mode cuts the list
 * to its first page and appends a text page, and then every page trims its crop marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MelbeNor.Logic.Settings.Data;

namespace MelbeNor.Logic.PDF.Data
{
    public class OutputFile : MelbeNor.PDF.Data.OutputFile
    {
        public string name;
        public Output outputSettings;
        /// <summary>
        /// When true, cut-and-stack is never used, and prepareData keeps only the first page and
        /// appends a text page.
        /// </summary>
        public bool tv;
        /// <summary>
        /// Number given to the first image. Later images count up from it, one per image, not one
        /// per printed copy.
        /// </summary>
        int firstImageNumber = 0;
        public List<Image> allImages = new List<Image>();

        public OutputFile(List<Image> allImages, Output outputSettings, int firstImageNumber, bool tv)
        {
            this.tv = tv;
            this.allImages = allImages;
            this.outputSettings = outputSettings;
            this.firstImageNumber = firstImageNumber;
        }

        public virtual void prepareData()
        {
            int imageNumber = firstImageNumber;

            // With PAGE grouping, each print size gets its own layout call, and every call starts
            // fresh pages, so two sizes never share a page.
            if (outputSettings.photoGrouping == Output.PhotoGrouping.PAGE)
            {
                var photosGroupedBySize = from img in allImages
                                          group img by new
                                          {
                                              width = img.photoFormat.width,
                                              height = img.photoFormat.height
                                          }
                                              into u
                                              select new
                                              {
                                                  Key = u.Key,
                                                  images = u.ToList()
                                              };
                foreach (var photosSameSize in photosGroupedBySize)
                {
                    this.preparePagesForImageGroup(photosSameSize.images, imageNumber);
                    // Numbering carries on across groups. For example, groups of 3 and 2 images
                    // starting at 1 are numbered 1–3 and then 4–5.
                    imageNumber += photosSameSize.images.Count();
                }
            }
            else
            {
                // Otherwise all photos go into one layout call. If sizes are mixed, that call
                // falls back to row filling. Sorting by size and then by file name keeps same-size
                // photos next to each other on the pages.
                List<Image> photosSorted = allImages.OrderBy(i => i.photoFormat.width).ThenBy(i => i.photoFormat.height).ThenBy(i => i.file.Name).ToList();
                this.preparePagesForImageGroup(photosSorted, imageNumber);
            }

            if (tv)
            {
                // Keeps only the first page. This runs after all groups are laid out, so it also
                // drops pages from later size groups.
                pages.RemoveRange(1, pages.Count - 1);

                OutputFilePage lastPage = new OutputFilePage(outputSettings.paperFormat.width, outputSettings.paperFormat.height, outputSettings.pageBorderSize);
                MelbeNor.PDF.Data.OutputFilePage.PlacedText backInfo = new MelbeNor.PDF.Data.OutputFilePage.PlacedText();
                // The text band sits at half the paper height, spans the full paper width and is 5
                // units tall.
                backInfo.top = outputSettings.paperFormat.height/2;
                backInfo.left = 0;
                backInfo.height = MelbeNor.PDF.Data.OutputFilePage.PlacedText.heightInMm;
                backInfo.width = outputSettings.paperFormat.width;
                backInfo.text = "EVMEVO DEMO (www.demo-prints.example)";
                lastPage.placedTexts.Add(backInfo);
                pages.Add(lastPage);
            }

            // Trimming runs last, so it sees the final positions after centring and after demo
            // pages are removed.
            pages.ForEach((p) => ((OutputFilePage)p).checkAndFixCropMarks());
        }

        public virtual void preparePagesForImageGroup(List<Image> images, int firstImageNumber)
        {
            for (int i = 0; i < images.Count; i++)
            {
                // Each image gets one number, however many copies (amount) it has.
                images[i].imageNumber = firstImageNumber + i;
            }

            var imagesSizeCount = images.GroupBy(i => new { width = i.photoFormat.width, height = i.photoFormat.height }).Count();

            // Cut-and-stack needs every photo to have the same frame, so the rotation and per-page
            // count worked out from the first image hold for all of them.
            if (imagesSizeCount == 1 && outputSettings.imposition == Output.Imposition.CUT_N_STACK && !tv)
            {
                this.addImagesToPagesCutnStack(images);
            }
            else
            {
                this.addImagesToPagesNup(images);
            }
        }

        public virtual void addImagesToPagesCutnStack(List<Image> images)
        {
            bool rotated90;
            int photosCountPerPage;
            // The first image stands for the whole group, and its rotation is used for every copy.
            rotated90 = this.checkIfImagesShouldBeRotated(images[0], out photosCountPerPage);

            if (photosCountPerPage == 0)
            {
                throw new Exception("Fotografie se nevejde na stránku.");
            }

            // Copies are summed across all images. For example, 10 copies at 4 per page gives
            // Ceiling(2.5) = 3 pages.
            int pagesCount = (int)Math.Ceiling((double)images.Sum(i => i.amount) / photosCountPerPage);
            List<OutputFilePage> pagesForThePackage = new List<OutputFilePage>();

            for (int i = 0; i < pagesCount; i++)
            {
                OutputFilePage page = new OutputFilePage(outputSettings.paperFormat.width, outputSettings.paperFormat.height, outputSettings.pageBorderSize);
                this.pages.Add(page);
                pagesForThePackage.Add(page);
            }

            int currentPageNumber = 0;
            // Copies are dealt round-robin across the pages. With 10 copies on 3 pages, the order
            // is pages 0,1,2,0,1,2,0,1,2,0, so page 0 holds 4 and pages 1 and 2 hold 3 each.
            // Stacking the printed pages and cutting through them then gives the photos in order.
            for (int i = 0; i < images.Count; i++)
            {
                for (int j = 0; j < images[i].amount; j++)
                {
                    if (pagesForThePackage[currentPageNumber].AddImage(images[i], rotated90))
                    {
                        currentPageNumber++;
                        if (currentPageNumber >= pagesCount)
                        {
                            currentPageNumber = 0;
                        }
                    }
                    else
                    {
                        throw new Exception("fotka se nevešla na určenou stranu. Máme Cut&Stack a tohle se stát nemělo. " + images[i].file.Name);
                    }
                }
            }

            if (outputSettings.impositionPosition == Output.ImpositionPosition.CENTER)
            {
                double moveX = 0, moveY = 0;
                // The offset is worked out on the first page, which is the fullest, and reused so
                // every page shifts by the same amount and the cut lines stay aligned through the
                // stack.
                for (int i = 0; i < pagesForThePackage.Count; i++)
                {
                    if (i == 0)
                    {
                        pagesForThePackage[i].moveContentToCenter(ref moveX, ref moveY);
                    }
                    else
                    {
                        pagesForThePackage[i].moveContent(moveX, moveY);
                    }
                }
            }
        }

        /// <summary>
        /// Fills pages in rows, opening a new page when the current one is full.
        /// </summary>
        public virtual void addImagesToPagesNup(List<Image> images)
        {
            bool rotated90 = false;
            bool fillByRow = false;
            var imagesSizeCount = images.GroupBy(i => new { width = i.photoFormat.width, height = i.photoFormat.height }).Count();
            // Rotation is only worked out when all photos share one size. With mixed sizes,
            // placement starts unrotated.
            if (imagesSizeCount == 1)
            {
                fillByRow = true;

                int photosCountPerPage;
                rotated90 = this.checkIfImagesShouldBeRotated(images[0], out photosCountPerPage);
            }

            List<OutputFilePage> pagesForThePackage = new List<OutputFilePage>();

            OutputFilePage newPage = new OutputFilePage(outputSettings.paperFormat.width, outputSettings.paperFormat.height, outputSettings.pageBorderSize);
            pagesForThePackage.Add(newPage);

            for (int i = 0; i < images.Count; i++)
            {
                for (int j = 0; j < images[i].amount; j++)
                {
                    if (!newPage.AddImage(images[i], rotated90))
                    {
                        // A photo that does not fit on an empty page will not fit on a new page
                        // either, so the other orientation is tried here before giving up.
                        if (newPage.isEmpty())
                        {
                            if (!newPage.AddImage(images[i], !rotated90))
                            {
                                throw new Exception("Fotografie se nevejde na stránku. " + images[i].file.Name);
                            }
                        }
                        else
                        {
                            newPage = new OutputFilePage(outputSettings.paperFormat.width, outputSettings.paperFormat.height, outputSettings.pageBorderSize);
                            pagesForThePackage.Add(newPage);
                            // Steps the copy counter back so the same copy is tried again on the
                            // new page.
                            j--;
                        }
                    }
                }
            }

            pages.AddRange(pagesForThePackage);

            if (outputSettings.impositionPosition == Output.ImpositionPosition.CENTER)
            {
                double moveX = 0, moveY = 0;
                for (int i = 0; i < pagesForThePackage.Count; i++)
                {
                    // With one size, the layouts match, so the first page's offset is reused. With
                    // mixed sizes, each page is centred on its own.
                    if (i == 0 || !fillByRow)
                    {
                        pagesForThePackage[i].moveContentToCenter(ref moveX, ref moveY);
                    }
                    else
                    {
                        pagesForThePackage[i].moveContent(moveX, moveY);
                    }
                }
            }
        }

        /// <summary>
        /// Compares grid counts for the unrotated frame and for the frame turned 90 degrees, whose
        /// fixed spacing may differ, inside the area left after the page border on both sides.
        /// Example: with an area of 200×287 and a frame of 100×150, unrotated gives 2×1 = 2 and
        /// rotated gives 1×2 = 2.
        /// </summary>
        public virtual bool checkIfImagesShouldBeRotated(Image sampleImage, out int photosCountPerPage)
        {
            double pageMaxW = outputSettings.paperFormat.width - (2 * outputSettings.pageBorderSize);
            double pageMaxH = outputSettings.paperFormat.height - (2 * outputSettings.pageBorderSize);

            double straightW, straightH, turnedW, turnedH;
            sampleImage.calculateFrame(out straightW, out straightH, false);
            sampleImage.calculateFrame(out turnedW, out turnedH, true);

            int photosPerRow1 = (int)(pageMaxW / straightW);
            int photosPerRow2 = (int)(pageMaxW / turnedW);
            int photosPerCol1 = (int)(pageMaxH / straightH);
            int photosPerCol2 = (int)(pageMaxH / turnedH);
            int photosCountPerPage1 = photosPerRow1 * photosPerCol1;
            int photosCountPerPage2 = photosPerRow2 * photosPerCol2;

            // Rotation wins only on a strict gain, so a tie keeps the unrotated layout. If neither
            // way fits, the count is 0.
            bool rotated90 = photosCountPerPage2 > photosCountPerPage1;
            photosCountPerPage = rotated90 ? photosCountPerPage2 : photosCountPerPage1;
            return rotated90;
        }
    }
}
