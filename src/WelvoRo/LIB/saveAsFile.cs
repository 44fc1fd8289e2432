/*
 * Appends one time-stamped line to a per-day text file under filePath. The layout is year folder,
 * then month folder, then yyyy-MM-dd.txt, and the root, year and month folders are created when
 * missing.
 */
using System;
using System.IO;

namespace WelvoRo.LIB
{
    public static class saveAsFile
    {
        /// <summary>
        /// Public and writable, so changing it redirects every later Write call.
        /// </summary>
        public static string filePath = @"C:\POPLog";
        public static void Write(string log)
        {
            //저장할 폴더가 있는지 확인
            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            //날짜별로 폴더 생성
            {
                // Now is read once, so the folders and the file name always take the same date.
                DateTime now = DateTime.Now;
                // If the year folder is missing, the month folder inside it must be missing too,
                // so both are created together; otherwise only the month folder is checked.
                if (!Directory.Exists(filePath + @"\" + now.ToString("yyyy")))
                {
                    Directory.CreateDirectory(filePath + @"\" + now.ToString("yyyy"));
                    Directory.CreateDirectory(filePath + @"\" + now.ToString("yyyy") + @"\" + now.ToString("MM"));
                }
                else
                {
                    if (!Directory.Exists(filePath + @"\" + now.ToString("yyyy") + @"\" + now.ToString("MM")))
                        Directory.CreateDirectory(filePath + @"\" + now.ToString("yyyy") + @"\" + now.ToString("MM"));
                }

                string strFilePath;
                strFilePath = filePath + @"\" + now.ToString("yyyy") + @"\" + now.ToString("MM") + @"\" + now.ToString("yyyy-MM-dd") + ".txt";
                // Passing true opens the file in append mode and creates it if absent, so the
                // entries of one day pile up in a single file.
                using (StreamWriter sw = new StreamWriter(strFilePath, true))
                {
                    sw.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + log);
                    sw.Close();
                }


            }
        }
    }

}
