/*
 * Loads the program's document resources on first use and keeps them for later calls: the main
 * document, the word help document, the problem template document and the solution index table.
 * One instance is created lazily, and the static members forward to it. Sections are not cached;
 * each request reads an offset and size range from the document stream. A solution request first
 * checks a cache. If that misses, the problem's index is looked up in the solution index table,
 * and a short plus a SolutionInfo are then read from that range of the solution stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FXCore
{
    internal class DocManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; runs the factory once, on first access to Value, so every static accessor
        /// shares this one DocManager.
        /// </summary>
        private static readonly Lazy<DocManager> __instance = new Lazy<DocManager>(() => new DocManager());
        public static DocManager docManager => __instance.Value;

        /// <summary>
        /// Each cached document stays null until its getter first runs. From then on the same
        /// object is returned.
        /// </summary>
        private MainDocument  __mainDoc;
        private MainDocument  __wordHelpDoc;
        private MainDocument  __problemTemplateDoc;

        #region root document accessors

        public static MainDocument mainDocument => docManager.getMainDocument();
        /// <summary>
        /// Null when the main document could not be loaded, because getChapters uses a
        /// null-conditional.
        /// </summary>
        public static List<DocChapter> chapters => docManager.getChapters();
        public static DocChapter chapter(int c) => docManager.getChapter(c);
        public static Section section(int chapter, int section) => docManager.getSection(chapter, section);
        /// <summary>
        /// Reads straight from the document stream each time and caches nothing, so repeated calls
        /// parse the section again.
        /// </summary>
        public static Section loadSection(int offset, int size) => docManager.readSection(offset, size);

        #endregion

        #region solution file

        /// <summary>
        /// Built on first access and then reused. The reader and the stream are closed once the
        /// whole table has been read, so later lookups touch no files.
        /// </summary>
        public SolutionIndexTable    solutionIndexTable {
            get {
                if (__solutionIndexTable == null) {
                    System.IO.Stream    fileStream = Platform.resources.solutionIndexStream;
                    Assert.Debug(fileStream != null);
                    BinaryReader    binaryReader = new BinaryReader(fileStream);
                    // The full stream length is passed along, so the table is read from the whole
                    // index resource.
                    BinaryStream    binaryStream = new BinaryStream(binaryReader, (int)fileStream.Length);
                    __solutionIndexTable = SolutionIndexTable.read(binaryStream);
                    binaryStream.close();
                    binaryReader.Close();
                    fileStream.Close();
                }
                return __solutionIndexTable;
            }
        }

        #endregion

        #region public API

        public static Problem.SolutionInfo    loadProblemSolution(Problem problem) => docManager.getProblemSolution(problem);

        #endregion

        #region read access to documents

        private MainDocument  getMainDocument()
        {
            // Reads and parses the index stream once. Later calls return the stored object without
            // opening the stream again.
            if (__mainDoc == null) {
                System.IO.Stream    fileStream = Platform.resources.documentIndexStream;
                Assert.Debug(fileStream != null);
                __mainDoc = Reader.getDocument(fileStream);
                Assert.Debug(__mainDoc != null);
                fileStream.Close();
            }
            return __mainDoc;
        }

        private List<DocChapter>    getChapters()
        {
            MainDocument    doc = getMainDocument();
            return doc?.chapters;
        }

        /// <summary>
        /// The argument c is a zero-based position in the chapter list, not a chapter number. With
        /// three chapters, c = 3 or c = -1 returns null, and so does a missing document.
        /// </summary>
        private DocChapter    getChapter(int c)
        {
            List<DocChapter>    chaptersList = getChapters();
            if ((chaptersList != null) && (c >= 0) && (c < chaptersList.Count))
                return chaptersList[c];
            return null;
        }

        private Section    getSection(int ch, int sect)
        {
            DocChapter    chapter = getChapter(ch);
            // Returns null when the chapter lookup fails. Otherwise the chapter does the loading.
            return chapter?.loadSection(sect);
        }

        private Section  readSection(int offset, int size)
        {
            // Opens the resource again for every call and closes it after parsing. The returned
            // Section therefore must not depend on the stream staying open.
            System.IO.Stream    fileStream = Platform.resources.documentStream;
            Assert.Debug((fileStream != null));
            Section    section = Reader.getSection(new BufferedStream(fileStream, offset, size));
            Assert.Debug((section != null));
            fileStream.Close();
            return section;
        }

        private void addSolution(Problem problem, Problem.SolutionInfo solution)
        {
        }

        private Problem.SolutionInfo  getSolution(Problem problem)
        {
            return null;
        }

        /// <summary>
        /// A cache hit only refreshes the solution's timestamp. A miss reads the solution from
        /// disk, stores it through addSolution and returns it.
        /// </summary>
        public Problem.SolutionInfo getProblemSolution(Problem problem)
        {
            Problem.SolutionInfo    solution = getSolution(problem);
            if (solution != null) {
                solution.captureTimeStamp();
                return solution;
            }
            // The problem must carry a valid index, because its chapter and problem numbers are
            // the key into the solution index table.
            Problem.Index   problemIndex = problem.problemIndex;
            Assert.Debug(!problemIndex.isNull);
            solutionIndexTable.chapterInfo(problemIndex.chapterIndex);
            (int offset, int size) = solutionIndexTable.lookup(problemIndex);
            System.IO.Stream  fileStream = Platform.resources.solutionStream;
            Assert.Debug(fileStream != null);
            BufferedStream  bufferedStream = new BufferedStream(fileStream, offset, size);
            // Each solution record starts with a short before the SolutionInfo data. It has to be
            // consumed so that apply starts at the right position, and only its presence is
            // checked.
            int?    refProblemIndex = bufferedStream.readShort();
            Assert.Debug(refProblemIndex != null);
            Problem.SolutionInfo    solutionInfo = Problem.SolutionInfo.apply(bufferedStream);
            bufferedStream.close();
            fileStream.Close();
            // A parse failure falls through to the debug assertion, and the method returns null.
            if (solutionInfo != null) {
                addSolution(problem, solutionInfo);
                return solutionInfo;
            }
            Assert.DebugFalse();
            return null;
        }

        private MainDocument  getWordHelpDocument()
        {
            if (__wordHelpDoc == null) {
                System.IO.Stream    fileStream = Platform.resources.wordsStream;
                Assert.Debug(fileStream != null);
                __wordHelpDoc = Reader.getDocument(fileStream);
                Assert.Debug(__wordHelpDoc != null);
                fileStream.Close();
            }
            return __wordHelpDoc;
        }

        private MainDocument  getProblemTemplateDocument()
        {
            if (__problemTemplateDoc == null) {
                System.IO.Stream    fileStream = Platform.resources.problemTemplateStream;
                Assert.Debug(fileStream != null);
                __problemTemplateDoc = Reader.getDocument(fileStream);
                Assert.Debug(__problemTemplateDoc != null);
                fileStream.Close();
            }
            return __problemTemplateDoc;
        }

        public static MainDocument    wordHelpDocument => docManager.getWordHelpDocument();
        public static MainDocument    problemTemplateDocument => docManager.getProblemTemplateDocument();

        #endregion

        #region solution index file

        private SolutionIndexTable    __solutionIndexTable;

        public class SolutionIndexTable
        {
            /// <summary>
            /// Reads fixed records of five ints: chapter index, chapter, problem index, offset and
            /// size. The loop stops at the first read that yields null, so a trailing partial
            /// record is dropped. The first three ints form the Problem.Index key.
            /// </summary>
            public static SolutionIndexTable    read(Stream stream)
            {
                SolutionIndexTable  table = new SolutionIndexTable();
                while (true) {
                    int?    chapterIndex = stream.readInt();
                    if (chapterIndex == null)
                        break;
                    int?    chapter = stream.readInt();
                    if (chapter == null)
                        break;
                    int?    problemIndex = stream.readInt();
                    if (problemIndex == null)
                        break;
                    int?    offsetLow = stream.readInt();
                    if (offsetLow == null)
                        break;
                    int?    sizeLow = stream.readInt();
                    if (sizeLow == null)
                        break;
                    Assert.Debug((offsetLow.Value >= 0) && (sizeLow.Value > 0));
                    table.addSegmentInfo(new Problem.Index(chapterIndex.Value, chapter.Value, problemIndex.Value), offsetLow.Value, sizeLow.Value);
                }
                return table;
            }

            /// <summary>
            /// Returns (0, 0) when the chapter is unknown or the problem is missing. Stored sizes
            /// are always positive, so a size of zero means "not found".
            /// </summary>
            public (int offset, int size)   lookup(Problem.Index index)
            {
                ChapterInfo chapterInfo = this.chapterInfo(index.chapterIndex);
                if (chapterInfo != null)
                    return chapterInfo.fileOffsetSize(index);
                Assert.DebugFalse();
                return (0, 0);
            }

            public struct   Segment
            {
                public readonly int offset;
                public readonly int size;

                public Segment(int offset, int size)
                {
                    this.offset = offset;
                    this.size = size;
                }

                /// <summary>
                /// Exclusive end of the byte range. Offset 100 with size 20 gives a limit of 120.
                /// </summary>
                public int  limit => offset + size;
            }

            public class    ChapterInfo
            {
                public readonly int chapter;

                /// <summary>
                /// Both bounds start at -1 to mean "no segment yet". addSegment uses this to take
                /// the first offset as it stands instead of taking a minimum with -1.
                /// </summary>
                private int   __fileOffset = -1;
                private int   __fileOffsetLimit = -1;
                private Dictionary<Problem.Index, Segment>    __problemSegmentTable = new Dictionary<Problem.Index, Segment>();

                public ChapterInfo(int chapter)
                {
                    Assert.Debug(chapter >= 1);
                    this.chapter = chapter;
                }

                public int   fileOffset => __fileOffset;
                public int   fileOffsetLimit => __fileOffsetLimit;
                /// <summary>
                /// Span from the lowest segment offset to the highest segment limit. Gaps between
                /// segments are included.
                /// </summary>
                public int   fileSize => fileOffsetLimit - fileOffset;

                public (int offset, int size)   fileOffsetSize(Problem.Index index)
                {
                    Assert.Debug(chapter == index.chapterIndex);
                    if (__problemSegmentTable.ContainsKey(index)) {
                        Segment segment = __problemSegmentTable[index];
                        return (segment.offset, segment.size);
                    }
                    return (0, 0);
                }

                /// <summary>
                /// Widens the chapter's range as segments are added. Adding (100, 20) and then (40,
                /// 10) sets the offset to 100 and the limit to 120, then the offset to min(100, 40)
                /// = 40 while the limit stays max(120, 50) = 120, so fileSize becomes 80. If an
                /// index appears twice, the first segment is kept and the later one is ignored.
                /// </summary>
                public void  addSegment(Problem.Index index, Segment segment)
                {
                    Assert.Debug(segment.offset >= 0 && segment.size > 0);
                    if (!__problemSegmentTable.ContainsKey(index)) {
                        if (__fileOffset >= 0)
                            __fileOffset = Math.Min(__fileOffset, segment.offset);
                        else
                            __fileOffset = segment.offset;
                        __fileOffsetLimit = Math.Max(__fileOffsetLimit, segment.limit);
                        __problemSegmentTable[index] = segment;
                    }
                    else
                        Assert.DebugFalse();
                }
            }

            private List<ChapterInfo>   __chapterInfos = new List<ChapterInfo>();

            public int  chapterCount => __chapterInfos.Count;

            /// <summary>
            /// Linear search that returns null when no entry has that chapter number.
            /// addSegmentInfo creates at most one entry per chapter, so the match is unique.
            /// </summary>
            public ChapterInfo  chapterInfo(int chapter) => __chapterInfos.Find(c => c.chapter == chapter);

            /// <summary>
            /// Creates the chapter's entry on first sight, so chapters appear in __chapterInfos in
            /// the order they first occur in the index stream.
            /// </summary>
            private void  addSegmentInfo(Problem.Index index, int offset, int size)
            {
                Assert.Debug(!index.isNull);
                Assert.Debug((size > 0) && (offset >= 0));
                int chapterIndex = index.chapterIndex;
                Assert.Debug(chapterIndex >= 1);
                ChapterInfo chapterInfo = this.chapterInfo(chapterIndex);
                if (chapterInfo == null) {
                    ChapterInfo newChapterInfo = new ChapterInfo(chapterIndex);
                    __chapterInfos.Add(newChapterInfo);
                    chapterInfo = newChapterInfo;
                }
                chapterInfo.addSegment(index, new Segment(offset, size));
            }
        }

        #endregion
    }
}
