using System;
using System.IO;

namespace WelvoRo.LIB
{
    public static class saveAsFile
    {
        public static string filePath = @"C:\POPLog";
        /// <summary>
        /// Log path is the base folder, then year, then month, then a date file. For example, a
        /// write on 2024-03-05 goes to C:\POPLog\2024\03\2024-03-05.txt.
        /// </summary>
        public static void Write(string log)
        {
            //저장할 폴더가 있는지 확인
            if (!Directory.Exists(filePath))
                Directory.CreateDirectory(filePath);

            //날짜별로 폴더 생성
            {
                // Now is read again on each use, so a write that crosses midnight can build the
                // folders and the file name from different dates.
                if (!Directory.Exists(filePath + @"\" + System.DateTime.Now.ToString("yyyy")))
                {
                    Directory.CreateDirectory(filePath + @"\" + System.DateTime.Now.ToString("yyyy"));
                    Directory.CreateDirectory(filePath + @"\" + System.DateTime.Now.ToString("yyyy") + @"\" + System.DateTime.Now.ToString("MM"));
                }
                else
                {
                    if (!Directory.Exists(filePath + @"\" + System.DateTime.Now.ToString("yyyy") + @"\" + System.DateTime.Now.ToString("MM")))
                        Directory.CreateDirectory(filePath + @"\" + System.DateTime.Now.ToString("yyyy") + @"\" + System.DateTime.Now.ToString("MM"));
                }

                string strFilePath;
                strFilePath = filePath + @"\" + System.DateTime.Now.ToString("yyyy") + @"\" + System.DateTime.Now.ToString("MM") + @"\" + System.DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
                // The true argument opens the file in append mode. Each call adds one line stamped
                // with HH:mm:ss.
                using (StreamWriter sw = new StreamWriter(strFilePath, true))
                {
                    sw.WriteLine("[" + DateTime.Now.ToString("HH:mm:ss") + "] " + log);
                    sw.Close();
                }


            }
        }
    }

}
