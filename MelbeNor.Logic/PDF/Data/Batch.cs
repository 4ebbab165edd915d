/*
 * Collects the images of one print batch and turns them into output files. loadOutputSettings must
 * run first: it stores the profile, may force the paper for tv or office use, pushes profile
 * values into images already loaded and lays them out again. LoadFiles builds an image for each
 * path from the profile's values and then lays everything out again. PrepareData rebuilds the
 * output file list from images that are supported and loaded, sorted by file name. Optional full
 * thumbnails go to a temporary directory that clearTemp empties.
 */
using MelbeNor.Logic.Settings.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelbeNor.Logic.PDF.Data
{
    public class Batch : MelbeNor.PDF.Data.Batch
    {
        private bool generateFullThumbnails;
        private MelbeNor.PDF.TempDir fullThumbnailsTmpDir;
        private Output _outputSettings;
        /// <summary>
        /// When set, the paper is forced to A4 and PrepareData produces at most one output file.
        /// </summary>
        private bool tv;

        public virtual Output outputSettings
        {
            get
            {
                return _outputSettings;
            }
        }
        public List<Image> allFiles = new List<Image>();

        public virtual List<Image> allPassedImages
        {
            get
            {
                // Recomputed on every access, so images that fail support or loading checks are
                // left out of every layout, though they stay in allFiles.
                return allFiles.Where(f => f.isFileSupported() && f.successfulyLoaded()).OrderBy(f => f.file.Name).ToList();
            }
        }

        public Batch(bool generateFullThumbnails)
        {
            this.generateFullThumbnails = generateFullThumbnails;
            if (generateFullThumbnails)
            {
                fullThumbnailsTmpDir = new MelbeNor.PDF.TempDir();
            }
        }

        /// <summary>
        /// Needs outputSettings set by loadOutputSettings first. The progress text reads (3/10) for
        /// the third of ten paths. A cancellation returns null before anything reaches allFiles, so
        /// the batch is left unchanged; otherwise all new images are added in one step, the layout
        /// is rebuilt, and every new image is returned, including ones that failed to load.
        /// </summary>
        public virtual List<Image> LoadFiles(string[] files, Func<string, bool> reportChange, CancellationToken token)
        {
            List<Image> newFiles = new List<Image>();
            int index = 0;
            foreach (string file in files)
            {
                //Chech for cancellation
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                index++;
                reportChange.Invoke("(" + index + "/" + files.Length + ")" );
                Image img = new Image(file,
                outputSettings.photoFormat, outputSettings.photoPlacement, outputSettings.photoLabel, outputSettings.photoLabelPosition, outputSettings.photoMinDpi, outputSettings.photoTargetDpi,
                outputSettings.bleed, outputSettings.bleedSize, outputSettings.cropMarks, outputSettings.cropMarksSize,
                outputSettings.fixedPhotoDistance, outputSettings.fixedPhotoDistanceX, outputSettings.fixedPhotoDistanceY,
                generateFullThumbnails, fullThumbnailsTmpDir != null ? fullThumbnailsTmpDir.path : null);
                newFiles.Add(img);
            }
            allFiles.AddRange(newFiles);

            PrepareData();
            return newFiles;
        }

        /// <summary>
        /// The passed profile object itself is changed: tv replaces its paper with A4, and office
        /// replaces paper larger than A3 with A3, so every holder of that Output sees the new
        /// paper. A null profile is stored, and nothing else happens.
        /// </summary>
        public virtual void loadOutputSettings(Output outputSettings, bool tv, bool office)
        {
            this.tv = tv;
            this._outputSettings = outputSettings;
            if (outputSettings != null)
            {
                if (tv)
                {
                    outputSettings.paperFormat = new Settings.Data.CustomizableValues.PaperDimensions().tvItem;
                }

                if (office)
                {
                    Settings.Data.CustomizableValues.PaperDimensions paper = new Settings.Data.CustomizableValues.PaperDimensions();
                    if (paper.isBiggerThanMaxOffice(outputSettings.paperFormat))
                    {
                        outputSettings.paperFormat = paper.maxOfficeItem;
                    }                    
                }
                

                foreach (Image f in allPassedImages)
                {
                    f.updateParameters(
                    outputSettings.photoLabel, outputSettings.photoLabelPosition, outputSettings.photoMinDpi, outputSettings.photoTargetDpi,
                    outputSettings.bleed, outputSettings.bleedSize, outputSettings.cropMarks, outputSettings.cropMarksSize,

                    outputSettings.fixedPhotoDistance, outputSettings.fixedPhotoDistanceX, outputSettings.fixedPhotoDistanceY);
                }
                PrepareData();
            }
        }

        /// <summary>
        /// Any exception is shown in a message box with its message and not rethrown, so
        /// outputFiles can be left partly built.
        /// </summary>
        public virtual void PrepareData()
        {
            try
            {
                int startOrderNumber = 1;
                outputFiles.Clear();

                // One output file for each distinct photo width and height. Groups follow the name
                // order of their first image, and numbering runs on across them: groups of 4 and 3
                // images start at 1 and at 5.
                if (outputSettings.photoGrouping == Output.PhotoGrouping.PDF)
                {
                    foreach (var group in allPassedImages.GroupBy(img => Tuple.Create(img.photoFormat.width, img.photoFormat.height)).Select(g => Tuple.Create(g.Key, g.OrderBy(i => i.file.Name).ToList())))
                    {
                        
                        // In tv mode only the first group becomes an output file; the other sizes
                        // are left out.
                        if (!tv || outputFiles.Count == 0)
                        {
                            PDF.Data.OutputFile outputFile = new PDF.Data.OutputFile(group.Item2, outputSettings, startOrderNumber, tv);
                            outputFiles.Add(outputFile);
                            startOrderNumber += group.Item2.Count;  
                        } 
                    }
                }
                else
                {
                    // A batch with no passed images leaves the list empty.
                    if (allPassedImages.Count > 0)
                    {
                        PDF.Data.OutputFile outputFile = new PDF.Data.OutputFile(allPassedImages, outputSettings, startOrderNumber, tv);
                        outputFiles.Add(outputFile);
                    }   
                }
                // Each file's own layout runs only after the whole list is built.
                foreach (PDF.Data.OutputFile outputFile in outputFiles)
                {
                    outputFile.prepareData();
                }
            }
            catch (Exception e)
            {

                System.Windows.MessageBox.Show(e.Message, "Nepodařilo se vyskládat fotografie");

            }
        }

        public virtual void clearTemp()
        {
            // The directory exists only when full thumbnails were requested in the constructor.
            if (this.fullThumbnailsTmpDir != null)
            {
                this.fullThumbnailsTmpDir.clearTmpDir();
            }
        }
    }
}
