using System.Windows.Controls;

namespace WelvoRo
{
    /// <summary>
    /// 제어관리 목록의 컨트롤러 한 줄 (번호, IP, 접속시각, 생산수량)
    /// </summary>
    public partial class ucIPList : UserControl
    {
        public ucIPList()
        {
            InitializeComponent();
        }

        /// <summary>   생산수량 1 증가  </summary>
        public void AddCount()
        {
            lbCount.Content = (int.Parse(lbCount.Content.ToString()) + 1).ToString();
        }
    }
}
