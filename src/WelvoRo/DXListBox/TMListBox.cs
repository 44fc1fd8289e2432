using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace DXListBox
{
    /// <summary>
    /// 로그 표시용 리스트. Write는 어느 쓰레드에서 호출해도 컨트롤의 Dispatcher에서 추가된다.
    /// </summary>
    public class TMListBox : ListBox
    {
        public TMListBox()
        {
            Background = Brushes.Black;
        }

        /// <summary>   "[HH:mm:ss] " 시각을 붙여 한 줄 추가하고 화면에 보이게 함  </summary>
        public void Write(string text)
        {
            string line = "[" + DateTime.Now.ToString("HH:mm:ss") + "] " + text;
            Dispatcher.BeginInvoke(new Action(delegate
            {
                ListBoxItem item = new ListBoxItem { Content = line };
                Items.Add(item);
                ScrollIntoView(item);
            }));
        }

        /// <summary>   글자색 설정  </summary>
        public void SetForeGround(Brush brush)
        {
            Foreground = brush;
        }
    }
}
