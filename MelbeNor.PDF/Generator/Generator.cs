/*
 * Turns a batch into PDF files. Generator walks the batch's output files, and for each one a
 * PdfFile renders every page to its own PDF in a shared scratch folder, several pages at once,
 * then imports those pages into one or more final PDFs. Progress flows from PdfFile through
 * generatorReportChange, which adds up units of work and passes a percentage to the caller's
 * callback. A cancelled or failed run returns null up the chain and false to the caller, and the
 * scratch folder is removed in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using PdfSharp.Pdf;
using System.Threading;
using MelbeNor.PDF.Data;
using PdfSharp.Fonts;
using System.Threading.Tasks;


namespace MelbeNor.PDF.Generator
{
    public class Generator
    {
        /// <summary>
        /// Progress counters shared across the files of one Generate call; each finished page and
        /// each finished merge add one unit.
        /// </summary>
        private int totalChangesToReport;
        private int reportedChanges;
        private Func<double, PdfFile.ReportableMessage, string, bool> outputChangeReport;

        /// <summary>
        /// Gives PDFsharp its font once, before any page is drawn, unless the application has set
        /// one.
        /// </summary>
        static Generator()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new ArialFontResolver();
            }
        }

        public bool Generate(Batch batch, String outputFilesName, ref List<String> realOutputFiles, Func<double, PdfFile.ReportableMessage, String, bool> reportChange, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return false;
            }
            List<String> realFiles = new List<string>();
            TempDir td = new TempDir();
            
            this.outputChangeReport = reportChange;
            // One unit per page plus one for each file's merge step. For a single file of 10
            // pages the total is 11, and after 10 page reports and the merge report the
            // percentage reaches 100.
            totalChangesToReport = batch.outputFiles.Sum(f => f.pages.Count) + batch.outputFiles.Count;
            
            try
            {
                
                for (int i = 0; i < batch.outputFiles.Count ; i++)
                {
                    OutputFile bFile = batch.outputFiles[i];

                    String realOutputFileName;
                    // When there are several output files, each name gets a space and a 1-based
                    // number, e.g. "Order 1", "Order 2"; PdfFile appends the .pdf extension
                    // itself.
                    if (batch.outputFiles.Count > 1)
                    {
                        realOutputFileName = outputFilesName + " " + (i + 1);
                    }else{
                        realOutputFileName = outputFilesName;
                    }
                    PdfFile p = new PdfFile();
                    // Each output file renders into its own OutputFile_i subfolder, so page files
                    // of different output files never overwrite each other. A null result means
                    // the run was cancelled.
                    List<String> newGeneratedRealFiles = p.generate(bFile, realOutputFileName, Path.Combine(td.path, "OutputFile_" + i), generatorReportChange, token);
                    if (newGeneratedRealFiles == null)
                    {
                        return false;
                    }
                    realFiles.AddRange(newGeneratedRealFiles);
                }
                
            }
            catch (Exception e)
            {
                // A failure caused by cancellation ends silently; any other error is shown
                // together with its inner message.
                if (token.IsCancellationRequested == false)
                {
                    String message = e.Message;
                    if (e.InnerException != null)
                    {
                        message = message + "\r\n\r\n" + e.InnerException.Message;
                    }
                    System.Windows.Forms.MessageBox.Show(message, "Dávku nelze zpracovat. Nastala chyba.");
                }
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns, so the page
                // files are removed once merging is done or abandoned.
                td.clearTmpDir();
            }
            // realOutputFiles is replaced only on success; otherwise it keeps its previous
            // content.
            realOutputFiles = realFiles;
            return true;
        }
        private bool generatorReportChange(PdfFile.ReportableMessage msgKey, String message, int numberOfChanges)
        {
            // Pages report from several pool threads at once, so the sum is added atomically.
            int reported = Interlocked.Add(ref reportedChanges, numberOfChanges);
            outputChangeReport((double)reported / totalChangesToReport * 100, msgKey, message);
            return true;
        }
    }
    public class PdfFile
    {
        /// <summary>
        /// Message kinds sent to the progress callback: page rendering, with a count text, and the
        /// merge.
        /// </summary>
        public enum ReportableMessage { GENERATING_PDF, GENERATING_PAGES };
        private String outputFileName;
        private int generatedPagesSuccessfuly;
        private int totalPagesToGenerate;
        private Func<PdfFile.ReportableMessage, String, int, bool> outputReportProgress;
        private CancellationToken ct;
        public List<String> generate(OutputFile batchFile, String outputFileName, String tmpDir, Func<PdfFile.ReportableMessage, String, int, bool> reportProgress, CancellationToken token)
        {
            this.outputFileName = outputFileName;
            this.outputReportProgress = reportProgress;
            this.ct = token;
            // All page files must exist before merging. The merge is reported as 0 and then 1 unit
            // around the call, so only its completion moves the progress.
            List<FileInfo> pageFiles = generatePages(batchFile.pages, tmpDir);
            reportProgress(ReportableMessage.GENERATING_PDF, null, 0);
            List<string> realFiles = mergePages(pageFiles, outputFileName);
            reportProgress(ReportableMessage.GENERATING_PDF, null, 1);
            return realFiles;
        }
        public List<System.IO.FileInfo> generatePages(List<OutputFilePage> ofPages, String tmpDir)
        {
            generatedPagesSuccessfuly = 0;
            totalPagesToGenerate = ofPages.Count;
            outputReportProgress(PdfFile.ReportableMessage.GENERATING_PAGES, " (0/" + totalPagesToGenerate + ")", 0);
            Directory.CreateDirectory(tmpDir);
            Task<FileInfo>[] createdPageTasks = new Task<FileInfo>[ofPages.Count];
            // Rendering is throttled to 4 pages at a time in a 32-bit process and 16 in a 64-bit
            // one, judged by pointer size.
            int threadLimit = 4;
            if (IntPtr.Size == 8){
                threadLimit = 16;
            }

            int howManyFinished = 0;
            int nextStartIndex = 0;

            try
            {


                // Every 500 ms the loop counts finished tasks into howManyFinished and starts
                // enough new ones, in page order, to refill the limit. It ends when every page has
                // finished. With a limit of 4 and 10 pages, the first round starts pages 0 to 3;
                // once two of them have finished, the next round starts pages 4 and 5.
                while (howManyFinished < createdPageTasks.Length)
                {
                    howManyFinished = createdPageTasks.Where(t => t != null && t.IsCompleted).Count();
                    int runningNow = createdPageTasks.Where(t => t != null && t.IsCompleted == false).Count();
                    int howManyToRun = threadLimit - runningNow;

                    int startIndex = nextStartIndex;
                    int endIndex = nextStartIndex + howManyToRun - 1;
                    if (endIndex > (createdPageTasks.Length - 1))
                    {
                        endIndex = createdPageTasks.Length - 1;
                    }
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        if (ct.IsCancellationRequested)
                        {
                            return null;
                        }
                        createdPageTasks[i] = generatePage(ofPages[i], tmpDir, i);
                        nextStartIndex = i + 1;
                    }                                        

                    System.Threading.Thread.Sleep(500);
                }
            }
            catch (System.AggregateException)
            {
                threadLimit--;
                if (threadLimit < 1)
                {
                    threadLimit = 1;
                }
            }
            // Any page that faulted, was cancelled or never started is rendered again one at a
            // time, waiting for each, so every Result read below is available.
            for (int i = 0; i < createdPageTasks.Length; i++ )
            {
                if (createdPageTasks[i].Status != TaskStatus.RanToCompletion)
                {
                    if (ct.IsCancellationRequested)
                    {
                        return null;
                    }
                    createdPageTasks[i] = generatePage(ofPages[i], tmpDir, i);
                    createdPageTasks[i].Wait();
                }
            }
            if (ct.IsCancellationRequested)
            {
                return null;
            }
            List<System.IO.FileInfo> pages = new List<FileInfo>();
            // Results are collected by index, so the list keeps page order whatever order the
            // tasks finished in.
            for (int i = 0; i < createdPageTasks.Length; i++)
            {
                pages.Add(createdPageTasks[i].Result);
            }            
            return pages;
        }
        public Task<System.IO.FileInfo> generatePage(OutputFilePage page, String tmpDir, int pageIndex)
        {
            String outputFilePath = Path.Combine(tmpDir, "page_" + pageIndex);
            // The continuation reports progress only after the page has been generated. Reading
            // x.Result first rethrows a page failure, so a failed page is not counted and the
            // returned task faults as well.
            return Task<FileInfo>.Factory.StartNew(() =>
            {
                return (new PdfFilePage()).generate(page, outputFilePath, ct);
            }, ct).ContinueWith((x) => { FileInfo generated = x.Result; reportPageGenerated(); return generated; }, ct);
        }
        private void reportPageGenerated()
        {
            // Pages finish on several pool threads at once, so the count goes up atomically.
            int generated = Interlocked.Increment(ref generatedPagesSuccessfuly);
            // Sends a count text such as " (3/10)" plus one unit of progress.
            outputReportProgress(PdfFile.ReportableMessage.GENERATING_PAGES, " (" + generated + "/" + totalPagesToGenerate + ")", 1);
        }
        public List<String> mergePages(List<FileInfo> pages, String outputFileName)
        {
            if (ct.IsCancellationRequested)
            {
                return null;
            }
            List<String> outputFiles = new List<string>();

            // insertPagesInNextRun stays null until a merge runs out of memory; from then on it
            // limits every later batch. createdFiles counts finished parts for naming.
            int currentPagesIndex = 0;
            int? insertPagesInNextRun = null;
            int createdFiles = 0;
            while (currentPagesIndex < pages.Count)
            {
                if (ct.IsCancellationRequested)
                {
                    return null;
                }
                // A null return means the batch ran out of memory and currentPagesIndex did not
                // move, so the same pages are retried in a smaller batch.
                String realOutputFile = mergePagesBatch(pages, ref currentPagesIndex, ref insertPagesInNextRun, outputFileName, ref createdFiles);
                if (realOutputFile != null)
                {
                    outputFiles.Add(realOutputFile);
                }
            }
            return outputFiles;
        }
        /// <summary>
        /// Vrací null v případě překročení paměti
        /// </summary>
        public String mergePagesBatch(List<FileInfo> pages, ref int startIndex, ref int? insertPagesInNextRun, String outputFileName, ref int createdFiles)
        {
            String realFile = outputFileName;
            // Once batching has begun, each part is numbered, e.g. name.1.pdf and name.2.pdf;
            // without batching the whole file is name.pdf.
            if (insertPagesInNextRun.HasValue)
            {
                realFile = realFile + "." + (createdFiles + 1);
            }
            
            realFile = realFile + ".pdf";

            int currentPagesIndex = 0;
            //Pokud je nevalidní číslo nebo větší než max počet stránek
            int maxPagesIndex = pages.Count - 1;
            // A batch covers startIndex through startIndex plus the limit, capped at the last
            // page; a limit of 4 therefore merges five pages.
            if (insertPagesInNextRun.HasValue)
            {
                maxPagesIndex = startIndex + insertPagesInNextRun.Value;
                if (maxPagesIndex > (pages.Count - 1))
                {
                    maxPagesIndex = (pages.Count - 1);
                }
            }
            
            try
            {
                using (PdfDocument outputDocument = new PdfDocument())
                {
                    currentPagesIndex = startIndex;
                    for (; currentPagesIndex <= maxPagesIndex; currentPagesIndex++)
                    {                        
                        // Each page file is opened in import mode, which PDFsharp requires before
                        // its pages can be added to another document.
                        using (PdfDocument inputDocument = PdfSharp.Pdf.IO.PdfReader.Open(pages[currentPagesIndex].FullName, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                        {
                            foreach (var page in inputDocument.Pages)
                            {
                                outputDocument.AddPage(page);
                            }
                        }
                    }
                    outputDocument.Save(realFile);
                    outputDocument.Close();
                }
            }catch(OutOfMemoryException)
            {
                // Later batches take 70% of the pages reached before the failure, rounded down. A
                // run starting at 0 that fails at page 6 gives 4, so of 10 pages the parts hold
                // pages 0 to 4, then 5 to 9. A failure on the first page gives 0, meaning one page
                // per part.
                insertPagesInNextRun = (int)Math.Floor((currentPagesIndex - startIndex) * 0.7);
                return null;
            }
            // After success currentPagesIndex is one past the last merged page, and it becomes the
            // next batch's start.
            startIndex = currentPagesIndex;
            createdFiles++;
            return realFile;
        }
    }    
}
