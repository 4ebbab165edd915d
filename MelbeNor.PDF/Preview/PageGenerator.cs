/*
 * Builds an on-screen preview of one page side as a WPF Canvas. The back side shows only its
 * texts; the front side shows crop marks, front texts and images. Every page coordinate is
 * multiplied by one factor, the canvas width divided by the page width. Crop marks and texts are
 * on the canvas when generate returns. Each image is rendered to a thumbnail on a worker task and
 * inserted later on the UI thread of the passed control, so images appear after the canvas is
 * shown and in no fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelbeNor.PDF.Data;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;

namespace MelbeNor.PDF.Preview
{
    public class PageGenerator
    {
        public PageGenerator()
        {
            
        }
        public Canvas generate(OutputFile.PageSide pageSide, double canvasWidth, double canvasHeight, UserControl uc)
        {
            // Canvas pixels per page unit: a 600 px canvas for a page 200 units wide gives 3.
            // canvasHeight is not used to derive a separate factor, so vertical positions use this
            // same width-based factor.
            var resizeCoef = canvasWidth / pageSide.page.width;
            Canvas c = new Canvas();
            c.Width = canvasWidth; c.Height = canvasHeight;
            c.Children.Clear();
            if (pageSide.backSide)
            {
                addTexts(pageSide.page.placedTexts, c, true, resizeCoef);
            }
            else
            {
                addCropMarks(pageSide.page.placedCropMarks, c, resizeCoef);
                addTexts(pageSide.page.placedTexts, c, false, resizeCoef);
                addImages(pageSide.page.placedImages, c, resizeCoef, uc);
            }
            return c;
        }
        public void addImages(List<OutputFilePage.PlacedImage> images, Canvas c, double coef, UserControl uc)
        {
            for (int index = 0; index < images.Count; index++)
            {
                var img = images[index];
                // img is declared inside the loop body, so each task captures its own image rather
                // than the loop's final one.
                Task.Factory.StartNew(() =>
                {
                    Image i = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The thumbnail is half the displayed width in pixels, rounded down, and
                        // is stretched to full size by the Image element. A frame 50 units wide at
                        // factor 3 gives a 75 px thumbnail.
                        img.editedImage.generateThumbnail(ms, (int)Math.Floor(img.width*coef*0.5));
                        // Invoke blocks until the UI thread has built the bitmap, so the stream is
                        // still open at that point. OnLoad reads the whole stream during EndInit,
                        // which lets the using block dispose it afterwards.
                        uc.Dispatcher.Invoke(new Action(() =>
                        {
                            i = new Image();
                            ms.Position = 0;
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.StreamSource = ms;
                            bi.EndInit();
                            i.Source = bi;
                            double top;
                            double left = img.left * coef;
                            // RotateTransform turns the element about its top-left corner, and -90
                            // degrees swings its width upward. The element is therefore anchored
                            // at the frame's bottom-left, with its sides swapped. For example, a
                            // frame at left 10, top 20, 30 wide and 50 high, at factor 2, gives a
                            // 100×60 element placed at (20, 140). After rotation it covers x 20 to
                            // 80 and y 40 to 140, which is exactly the scaled frame.
                            if (img.rotated90)
                            {
                                RotateTransform rt = new RotateTransform(-90);
                                i.RenderTransform = rt;
                                top = (img.top + img.height) * coef;
                                i.Width = img.height * coef;
                                i.Height = img.width * coef;
                            }
                            else
                            {
                                top = img.top * coef;
                                i.Width = img.width * coef;
                                i.Height = img.height * coef;
                            }
                            
                            c.Children.Add(i);
                            Canvas.SetTop(i, top);
                            Canvas.SetLeft(i, left);
                        }));
                    }
                });
               
            }
        }
        public void addCropMarks(List<OutputFilePage.PlacedCropMark> cropMarks, Canvas c, double coef)
        {
            foreach (var cropMark in cropMarks)
            {
                // Each mark occupies a box, and its two lines run along the box edges that meet at
                // the corner opposite its named position. For TOP_LEFT these are the bottom and
                // right edges. Each line stops spadWidth or spadHeight short of that corner,
                // leaving a gap there.
                switch (cropMark.position)
                {
                    case OutputFilePage.PlacedCropMark.Position.TOP_LEFT:
                        drawLine(c, cropMark.left, cropMark.top + cropMark.height, cropMark.left + cropMark.width - cropMark.spadWidth, cropMark.top + cropMark.height, coef);
                        drawLine(c, cropMark.left + cropMark.width, cropMark.top, cropMark.left + cropMark.width, cropMark.top + cropMark.height - cropMark.spadHeight, coef);
                        break;
                    case OutputFilePage.PlacedCropMark.Position.TOP_RIGHT:
                        drawLine(c, cropMark.left + cropMark.spadWidth, cropMark.top + cropMark.height, cropMark.left + cropMark.width, cropMark.top + cropMark.height, coef);
                        drawLine(c, cropMark.left, cropMark.top, cropMark.left, cropMark.top + cropMark.height - cropMark.spadHeight, coef);
                        break;
                    case OutputFilePage.PlacedCropMark.Position.BOTTOM_RIGHT:
                        drawLine(c, cropMark.left + cropMark.spadWidth, cropMark.top, cropMark.left + cropMark.width, cropMark.top, coef);
                        drawLine(c, cropMark.left, cropMark.top + cropMark.spadHeight, cropMark.left, cropMark.top + cropMark.height, coef);
                        break;
                    case OutputFilePage.PlacedCropMark.Position.BOTTOM_LEFT:
                        drawLine(c, cropMark.left, cropMark.top, cropMark.left + cropMark.width - cropMark.spadWidth, cropMark.top, coef);
                        drawLine(c, cropMark.left + cropMark.width, cropMark.top + cropMark.spadHeight, cropMark.left + cropMark.width, cropMark.top + cropMark.height, coef);
                        break;
                }
            }
        }
        /// <summary>
        /// Coordinates arrive in page units and are scaled here; the stroke thickness scales with
        /// the same factor, so lines keep their thickness relative to the page at any preview size.
        /// </summary>
        private void drawLine(Canvas c, double x1, double y1, double x2, double y2, double coef)
        {
            Line l = new Line();            
            l.X1 = x1 * coef;
            l.Y1 = y1 * coef;
            l.X2 = x2 * coef;
            l.Y2 = y2 * coef;
            l.Stroke = Brushes.Black;
            l.StrokeThickness = 0.35277777777777775*coef;
            c.Children.Add(l);
        }
        public void addTexts(List<OutputFilePage.PlacedText> texts, Canvas c, bool backSide, double coef)
        {            
            // Only texts whose backSide flag matches the requested side are drawn, so each text
            // appears on exactly one side.
            var publishTexts = texts.Where(t => t.backSide == backSide).ToList();
            foreach (var text in publishTexts)
            {
                TextBlock l = new TextBlock();
                // Font size is 3 page units scaled by the factor, for example 9 px at factor 3.
                l.FontSize = 3 * coef;
                l.Text = text.text;
                l.Foreground = Brushes.Black;
                l.TextAlignment = TextAlignment.Center;
                // Rotated texts use the same anchoring and side swap as rotated images. The frame
                // height becomes the line width, so centring runs along the frame's vertical side.
                if (text.rotated90)
                {
                    RotateTransform rt = new RotateTransform(-90);
                    l.RenderTransform = rt;
                    l.Width = text.height * coef;
                    Canvas.SetLeft(l, text.left * coef);
                    Canvas.SetTop(l, (text.top + text.height) * coef);
                }
                else
                {
                    l.Width = text.width * coef;
                    Canvas.SetLeft(l, text.left * coef);
                    Canvas.SetTop(l, text.top * coef);
                }

                
                c.Children.Add(l);
            }            
        }
    }
}
