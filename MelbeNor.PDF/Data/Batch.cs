/*
 * Groups output files and flattens their page sides in file order, so every front and back side of
 * the batch can be walked as one list. The list is rebuilt on each read.
 */
using System.Collections.Generic;

namespace MelbeNor.PDF.Data {
    public abstract class Batch {

        public List<OutputFile.PageSide> allPageSides {
            get {
                List<OutputFile.PageSide> list = new List<OutputFile.PageSide>();
                for(int i = 0; i < outputFiles.Count; i++) {
                    list.AddRange(outputFiles[i].totalPageSides);
                }
                return list;
            }
        }

        public List<OutputFile> outputFiles = new List<OutputFile>();
    }
}
