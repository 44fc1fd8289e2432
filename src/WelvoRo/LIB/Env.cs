using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace WelvoRo.LIB
{
    /// <summary>
    /// 실행파일 옆의 INI 파일에 환경설정을 읽고 쓴다. "[SECTION]" 줄 아래 "KEY=VALUE" 줄.
    /// </summary>
    public static class Env
    {
        public static string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelvoRo.ini");

        /// <summary>
        /// value의 내용을 설정값으로 바꾼다. 파일, 섹션, 키가 없으면 비운다.
        /// </summary>
        public static void GetEnv(string section, string key, StringBuilder value)
        {
            value.Clear();
            if (!File.Exists(filePath)) return;

            string current = null;
            foreach (string line in File.ReadAllLines(filePath))
            {
                if (line.StartsWith("[")) current = line;
                else if (current == "[" + section + "]" && line.StartsWith(key + "="))
                {
                    value.Append(line.Substring(key.Length + 1));
                    return;
                }
            }
        }

        /// <summary>
        /// 파일이나 섹션이 없으면 만들고, 키가 있으면 그 줄의 값을 바꾼다.
        /// </summary>
        public static void SetEnv(string section, string key, string value)
        {
            List<string> lines = File.Exists(filePath) ? File.ReadAllLines(filePath).ToList() : new List<string>();
            int i = lines.IndexOf("[" + section + "]");
            if (i < 0)
            {
                lines.Add("[" + section + "]");
                i = lines.Count - 1;
            }

            // 섹션 끝까지 키를 찾고, 없으면 섹션 끝에 추가
            int end = i + 1;
            while (end < lines.Count && !lines[end].StartsWith("[") && !lines[end].StartsWith(key + "=")) end++;
            if (end < lines.Count && lines[end].StartsWith(key + "=")) lines[end] = key + "=" + value;
            else lines.Insert(end, key + "=" + value);

            File.WriteAllLines(filePath, lines);
        }
    }
}
