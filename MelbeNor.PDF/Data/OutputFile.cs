/*
 * Holds an output file's pages and lists its printable sides. Each page yields a front side,
 * followed by a back side only when that page has back-side captions; for example, two pages where
 * only the second has one give three sides.
 */
using System.Collections.Generic;

namespace MelbeNor.PDF.Data {
    public abstract class OutputFile {

        public List<PageSide> totalPageSides {
            get {
                List<PageSide> list = new List<PageSide>();
                foreach(OutputFilePage page in pages){
                    list.Add(new PageSide(false, page));

                    if(page.hasBackSide){
                        list.Add(new PageSide(true, page));
                    }
                }
                return list;
            }
        }

        public class PageSide {
            public bool backSide;
            public OutputFilePage page;
            public PageSide(bool bs, OutputFilePage p) {
                backSide = bs;
                page = p;
            }
        }

        public List<OutputFilePage> pages = new List<OutputFilePage>();
    }
}
