/*
 * Checks that saveAsFile.Write appends each message as its own time-stamped line to a per-day text
 * file under filePath, inside a temporary directory that is deleted afterwards.
 */
using System;
using System.IO;
using WelvoRo.LIB;
using Xunit;

namespace WelvoRo.Tests
{
    public class SaveAsFileTests
    {
        [Fact]
        public void WriteAppendsStampedLinesToTheDatedFile()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            saveAsFile.filePath = Path.Combine(dir, "POPLog");
            try
            {
                saveAsFile.Write("$10001120261214083015000001200000#");
                saveAsFile.Write("$020#");

                // The code joins with backslashes; on Linux they stay in the names.
                DateTime now = DateTime.Now;
                // For 5 March 2026 this gives POPLog\2026\03\2026-03-05.txt under the temporary
                // directory.
                string file = saveAsFile.filePath + @"\" + now.ToString("yyyy") + @"\" + now.ToString("MM") + @"\" + now.ToString("yyyy-MM-dd") + ".txt";
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(2, lines.Length);
                // Each line is "[HH:mm:ss] " followed by the unchanged message; the brackets and $
                // are escaped in the pattern.
                Assert.Matches(@"^\[\d\d:\d\d:\d\d\] \$10001120261214083015000001200000#$", lines[0]);
                Assert.Matches(@"^\[\d\d:\d\d:\d\d\] \$020#$", lines[1]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
