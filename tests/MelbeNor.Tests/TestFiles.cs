using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ImageMagick;
using MelbeNor.Logic.PDF.Data;
using MelbeNor.Logic.Settings.Data;
using Xunit;

// The tests share StaticStorage and the stored user and settings, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeNor.Tests
{
    /// <summary>
    /// Scratch folders, photos written with ImageMagick, and images and output files built from an
    /// output profile the way Batch.LoadFiles and Batch.PrepareData build them.
    /// </summary>
    static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MelbeNorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WritePhoto(string folder, string name, int width, int height)
        {
            string path = Path.Combine(folder, name);
            using (MagickImage photo = new MagickImage("gradient:steelblue-orange", (uint)width, (uint)height))
            {
                photo.Write(path);
            }
            return path;
        }

        public static Image LoadImage(string path, Output o)
        {
            return new Image(path, o.photoFormat, o.photoPlacement, o.photoLabel, o.photoLabelPosition, o.photoMinDpi, o.photoTargetDpi,
                o.bleed, o.bleedSize, o.cropMarks, o.cropMarksSize, o.fixedPhotoDistance, o.fixedPhotoDistanceX, o.fixedPhotoDistanceY, false, null);
        }

        public static List<Image> LoadPhotos(Output o, int width, int height, params string[] names)
        {
            string folder = NewFolder();
            return names.Select(n => LoadImage(WritePhoto(folder, n, width, height), o)).ToList();
        }

        public static OutputFile Prepare(List<Image> images, Output o, bool tv = false)
        {
            OutputFile file = new OutputFile(images, o, 1, tv);
            file.prepareData();
            return file;
        }
    }
}
