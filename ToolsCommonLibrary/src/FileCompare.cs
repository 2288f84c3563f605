/*
 * Compares a benchmark text file with a modified one line by line and records each mismatch as a
 * DiffInfo. The constructor checks both paths and runs the comparison at once, so Diffs is filled
 * as soon as construction returns. Lines are paired by position rather than aligned, and while
 * whitespace is ignored, blank lines are skipped and line ends are trimmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ToolsCommonLibrary
{
    /// <summary>
    /// One mismatch: ExpectedRawText comes from the benchmark and ActualRawText from the modified
    /// file, and either is null when that file had already ended. With whitespace ignored, both
    /// hold trimmed text.
    /// </summary>
    public class DiffInfo
    {
        public String DiffText;
        public String ExpectedRawText;
        public String ActualRawText;

        public override string ToString()
        {
            return DiffText;
        }
    }

    public class FileCompare
    {
        private string m_benchFilePath;
        private string m_modFilePath;
        private List<DiffInfo> m_diffs;
        /// <summary>
        /// The property has no setter, so every comparison runs with trimming and blank-line
        /// skipping.
        /// </summary>
        private bool m_IGNORE_WHITE_SPACES = true;

        public FileCompare(string benchmarkFilePath, string modifiedFilePath)
        {
            if (!File.Exists(benchmarkFilePath))
                throw new FileNotFoundException("Benchmark file " + benchmarkFilePath + " could not be found.");
            if (!File.Exists(modifiedFilePath))
                throw new FileNotFoundException("Modified file " + modifiedFilePath + " could not be found.");

            m_benchFilePath = benchmarkFilePath;
            m_modFilePath = modifiedFilePath;
            FindDiffs();
        }

        public bool IgnoreWhiteSpaces { get { return m_IGNORE_WHITE_SPACES; } }

        public string BenchFilePath { get { return m_benchFilePath; } }
        public string ModifiedFilePath { get { return m_modFilePath; } }
        /// <summary>
        /// Each read builds a new array, so callers cannot change the stored list.
        /// </summary>
        public DiffInfo[] Diffs { get { return m_diffs.ToArray(); } }

        private void FindDiffs()
        {
            m_diffs = new List<DiffInfo>();
            // FileShare.ReadWrite lets either file be read while another process has it open for
            // writing.
            using (FileStream s1 = new FileStream(m_benchFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r1 = new StreamReader(s1))
            using (FileStream s2 = new FileStream(m_modFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r2 = new StreamReader(s2))
            {
                while (!r1.EndOfStream || !r2.EndOfStream)
                {
                    String line1;
                    if (m_IGNORE_WHITE_SPACES)
                    {
                        // Reading goes on until a non-blank line or the end of the file. Null
                        // means this file has no more content, and trailing blank lines also end
                        // as null, so they never produce a diff.
                        do
                        {
                            line1 = (!r1.EndOfStream) ? r1.ReadLine().Trim() : null;
                        } while (line1 == String.Empty);
                    }
                    else
                        line1 = (!r1.EndOfStream) ? r1.ReadLine() : null;

                    String line2;
                    if (m_IGNORE_WHITE_SPACES)
                    {
                        do
                        {
                            line2 = (!r2.EndOfStream) ? r2.ReadLine().Trim() : null;
                        } while (line2 == String.Empty);
                    }
                    else
                        line2 = (!r2.EndOfStream) ? r2.ReadLine() : null;


                    // Pairing is by position only. Benchmark a,b,c against modified a,x,b,c gives
                    // "<< b >> x", "<< c >> b" and ">> c", because one inserted line shifts every
                    // later pair. When both lines are null, nothing is recorded.
                    if (line1 == null && line2 != null)
                    {
                        DiffInfo di = new DiffInfo();
                        di.ActualRawText = line2;
                        di.ExpectedRawText = line1;
                        di.DiffText = ">> " + di.ActualRawText;
                        m_diffs.Add(di);
                    }
                    else if (line1 != null && line2 == null)
                    {
                        DiffInfo di = new DiffInfo();
                        di.ActualRawText = line2;
                        di.ExpectedRawText = line1;
                        di.DiffText = "<< " + di.ExpectedRawText;
                        m_diffs.Add(di);
                    }
                    else if (line1 != line2)
                    {
                        DiffInfo di = new DiffInfo();
                        di.ActualRawText = line2;
                        di.ExpectedRawText = line1;
                        //must have a difference - since we've checked to see if line1 or line2 were null at this point
                        di.DiffText = "<< " + di.ExpectedRawText + " >> " + di.ActualRawText;
                        m_diffs.Add(di);
                    }
                }

                r1.Close();
                r2.Close();
            }


            // Each diff's DiffText is echoed to the console after both files are closed.
            foreach(DiffInfo di in m_diffs)
                 Console.WriteLine(di);

            return;
        }

    }
}
