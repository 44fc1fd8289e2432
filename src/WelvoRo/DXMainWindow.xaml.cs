/*
 * Runs a middleware server window that accepts TCP clients on port 1003. It splits their '$'…'#'
 * text packets into frames and records lamp changes and item counts in the local q63tmd_tmp table
 * through DbMySQL. A background thread started by StartServer copies pending local rows to the
 * q63tmd table through DbMySQLERP and tracks each row's UPLOADED state. When a client connects,
 * its IP joins a sorted panel of ucIPList rows, and its current lamps are read back over port
 * 1004. A one-second DispatcherTimer updates the clock, resets counts and lamps at a fixed time,
 * and broadcasts the time-sync frame. The parallel ipList and ucIpList lists, the panel _sp and
 * the per-client partial packets are shared by all these paths.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;

using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Controls;

using WelvoRo.LIB;
using WelvoRo.ENTITIES;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Docking;
using DXListBox;
using System.Linq;
using System.Data;


namespace WelvoRo
{
    /// <summary>
    /// =============================================================================
    /// File Name   : DXMainWindow.xaml.cs
    /// Function    : 설비 데이터 수집 미들웨어 서버 메인 화면
    /// Date        : 2017-03-16
    /// =============================================================================
    /// </summary>
    /// 
    public partial class DXMainWindow : DXWindow
    {
        /// <summary>
        /// Three static log panels shared by the whole class; Run writes to lp_systemlog and
        /// lp_errorlog from its background thread as well as from the UI handlers.
        /// </summary>
        public static TMListBox lp_datalog = new TMListBox();
        public static TMListBox lp_systemlog = new TMListBox();
        public static TMListBox lp_errorlog = new TMListBox();

        /// <summary>
        /// Vertical panel placed in the scroll viewer, holding one ucIPList row per client IP;
        /// SortList reorders its children.
        /// </summary>
        public static StackPanel _sp = new StackPanel();

        /// <summary>
        /// ipList and ucIpList are parallel: index j of ipList is the IP shown by ucIpList[j].
        /// Entries are appended to both together in socket_OnSConnected and never reordered, so the
        /// item-count update in socket_OnSDataReceiveString can find a row by the IP's index.
        /// </summary>
        private static List<string> ipList = new List<string>();
        private static List<ucIPList> ucIpList = new List<ucIPList>();

        /// <summary>
        /// Running number given to each new row as it is added; SortList then overwrites the shown
        /// numbers with sorted positions, and the disconnect-all handler resets it to 0.
        /// </summary>
        private static int ucCount = 0;
        private static ucIPList item;
        private DispatcherTimer t;

        /// <summary>
        /// Server socket created by SetServer; it must exist before StartServer, the button
        /// handlers or the Unloaded handler use it.
        /// </summary>
        private EasySocketX.EasySocketXX socket;

        /// <summary>
        /// Upload thread running Run; StartServer creates a new one on every start, and the stop
        /// and disconnect handlers abort it.
        /// </summary>
        private Thread thInsert;
        /// <summary>
        /// Gates the inner loop of Run; while it is false the outer loop keeps the thread alive
        /// with 3-second sleeps.
        /// </summary>
        private bool isRunning = true;

        /// <summary>
        /// Set by the timer just before ResetLamp, which only does work while this is true and
        /// clears it when done.
        /// </summary>
        private bool bReset = false;

        int[] arrSignal = new int[3]; // 0 - 녹색, 1 - 황색, 2 - 적색

        /// <summary>
        /// Frame being assembled during the current receive event; loaded from and saved back to
        /// _recvPackets for each client.
        /// </summary>
        private string _recvPacket = string.Empty;  // 수신 패킷을 저장할 변수
        /// <summary>
        /// Unfinished frame text keyed by DataID (the "ip(port)" string built in
        /// socket_OnSConnect), so a frame split across receive events is joined per client.
        /// </summary>
        private Dictionary<string, string> _recvPackets = new Dictionary<string, string>();  // 클라이언트(DataID)별 수신 패킷

        // ============================================================================================================
        // ===== 생      성      자 ==========================================================================================

        /// <summary>   생성자  </summary>
        public DXMainWindow()
        {
            // 프로세스 검색
            Process[] checkProcess = Process.GetProcessesByName("WelvoRo");
            // GetProcessesByName includes the current process, so more than one match means
            // another process with the same name is already running.
            if (checkProcess.Length > 1)
            {
                var result = DXMessageBox.Show("이미 실행중인 서버가 있습니다.\n작업관리자에서 종료 후 실행 해 주세요.", "경고", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Yes lets startup continue next to the other instance; any other answer closes
                // the window and skips the rest of the setup.
                if(result == MessageBoxResult.Yes)
                { }
                else
                {
                    this.Close();
                    return;
                }
            }

            // Must run before any named control (captionIP, _sv, the log hosts, the settings boxes
            // and buttons) is used below.
            InitializeComponent();

            // 서버 IP 조회
            string strHostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostByName(strHostName);
            // Only the first address the host name resolves to is shown in the caption.
            captionIP.Caption = "제어관리 [" + ipEntry.AddressList[0].ToString() + "]";

            // Client IP 목록
            _sp.Orientation = Orientation.Vertical;
            _sv.Content = _sp;

            // 로그영역 셋팅
            SetDataLog();
            // The log panels are set up before SetTimer, SetServer and GetIni, because those write
            // to them.
            SetSystemLog();
            SetErrorLog();

            lp_datalog.Write("TORDABEX 현장정보 수집 미들웨어 서버 v1.00");

            // Set Timer
            SetTimer();

            // Start Server
            SetServer();

            // Set Database
            GetIni();
            // GetIni must run first, because the ERP connection string is built from the values it
            // places in the settings boxes. This is the only place in this window where the
            // connection string is set, so saving new settings later does not change it for the
            // running process.
            DbMySQLERP.setConnectString(ini_databaseIP.Text, ini_databasePort.Text, ini_databaseAccount.Text, this.ini_databasePassword.Password, ini_databaseTable.Text);

            // 종료시
            this.Unloaded += delegate 
            {
                // Stops the clock timer, switches the listener off and ends the upload thread;
                // isRunning is cleared before Abort, so Run's inner loop would also stop on its
                // own.
                if (t.IsEnabled) t.Stop();

                if (socket.ServerActive)
                    socket.ServerActive = false;

                isRunning = false;

                if (thInsert.IsAlive) thInsert.Abort();
            };

            // EVENTS

            // 폴더보기 버튼 클릭
            btnShowFolder.Click += delegate
            {
                try
                {
                    // Opens the log folder in the shell; if Process.Start throws, for example
                    // because the folder does not exist, the error goes to the error log instead
                    // of a message box.
                    String targetPath = @"C:\POPLog";
                    Process.Start(targetPath);
                }
                catch (Exception ex )
                {
                    lp_errorlog.Write("btnShowFolder() -> " + ex.Message);
                }
            };

            // DB 설정 저장 버튼 클릭 이벤트
            btnSaveini.Click += delegate 
            {
                // Writes the database settings through Env under the DATABASE section, with the
                // same keys GetIni reads. The password comes from the masked box, which the plain
                // box keeps in step.
                Env.SetEnv("DATABASE", "IP", ini_databaseIP.Text);
                Env.SetEnv("DATABASE", "PORT", ini_databasePort.Text);
                Env.SetEnv("DATABASE", "ACCOUNT", ini_databaseAccount.Text);
                Env.SetEnv("DATABASE", "PASSWORD", ini_databasePassword.Password);
                Env.SetEnv("DATABASE", "TABLE", ini_databaseTable.Text);
                DXMessageBox.Show("환경설정이 저장되었습니다.", "알림", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            };

            // DB 설정 AsyncTime 저장 버튼 클릭
            btnSaveini_Async.Click += delegate 
            {
                // IsChecked is nullable, so only an explicit true saves "1"; SYNCTIME is saved as
                // typed, and the timer compares it as an hour prefix.
                Env.SetEnv("TIMESYNC", "ISSYNC", cbIsSync.IsChecked == true ? "1" : "0");
                Env.SetEnv("TIMESYNC", "SYNCTIME", cbSyncTime.Text);
                DXMessageBox.Show("환경설정이 저장되었습니다.", "알림", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            };

            // 서버 시작 버튼 클릭 이벤트
            btnStartServer.Click += delegate
            {
                // isRunning must be set before StartServer starts a fresh thread: a previous stop
                // cleared it, and Run's inner loop would otherwise never run.
                isRunning = true;
                StartServer();
            };

            // 서버 중지 버튼 클릭 이벤트
            btnStopServer.Click += delegate
            {
                // Stopping leaves the client rows in the panel; only the disconnect-all handler
                // clears them.
                socket.ServerActive = false;
                lp_systemlog.Write("Middleware Server Program Stoped.");
                btnStartServer.IsEnabled = true;
                btnStopServer.IsEnabled = false;
                btnDisConnectAll.IsEnabled = false;
                btnAsyncTime.IsEnabled = false;

                isRunning = false;
                thInsert.Abort();
            };

            // 모든연결 해제 버튼 클릭 이벤트
            btnDisConnectAll.Click += delegate
            {
                // New lists and a zeroed counter mean the next client is numbered 1, and the
                // parallel lists restart empty together with the panel cleared below.
                ipList = new List<string>();
                ucIpList = new List<ucIPList>();
                ucCount = 0;

                // Every client is disconnected first, then listening stops, so the server has to
                // be started again before it accepts clients.
                socket.SDisconnectAll();
                socket.ServerActive = false;
                _sp.Children.Clear();

                btnStartServer.IsEnabled = true;
                btnStopServer.IsEnabled = false;
                btnDisConnectAll.IsEnabled = false;
                btnAsyncTime.IsEnabled = false;

                // 서버 시작 시 새 쓰레드가 생성되므로 업로드 쓰레드도 중지
                isRunning = false;
                thInsert.Abort();
            };

            // 시간동기화 버튼 클릭 이벤트
            btnAsyncTime.Click += delegate
            {
                // Sends the time-sync frame ($011, three spaces, the 14-digit local time, two
                // spaces, #) to every client, then logs the returned count against the connected
                // total.
                int tot = socket.SBrodcastMsg($"$011   {DateTime.Now:yyyyMMddHHmmss}  #");
                lp_systemlog.Write("Client Async Complete! (" + tot + "/" + socket.SConnectedCount + ")");
            };

            // 닫기 버튼 클릭 이벤트
            btnClose.Click += delegate
            {
                if (DXMessageBox.Show("서버를 종료하시겠습니까?", "알림", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.Close();
                }                
            };

            // 체크박스 설정값 변경 이벤트
            cbIsShowPassword.EditValueChanged += delegate (object s, EditValueChangedEventArgs e)
            {
                // Checked shows the plain-text box (bdPassword2) and hides the masked one; both
                // boxes hold the same value through the two handlers below.
                if ((s as CheckEdit).IsChecked == true)
                {
                    bdPassword2.Visibility = Visibility.Visible;
                    bdPassword1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    bdPassword2.Visibility = Visibility.Collapsed;
                    bdPassword1.Visibility = Visibility.Visible;
                }
            };

            // 비밀번호1 박스 값 변경 이벤트 -> 비밀번호2 박스로 값 이관.
            ini_databasePassword.EditValueChanged += delegate (object s, EditValueChangedEventArgs e)
            {
                // Each password box mirrors the other, so btnSaveini and GetIni see the same value
                // whichever box is visible.
                ini_databasePassword2.Text = ini_databasePassword.Password;
            };

            // 비밀번호2 박스 값 변경 이벤트 -> 비밀번호1 박스로 값 이관.
            ini_databasePassword2.EditValueChanged += delegate (object s, EditValueChangedEventArgs e)
            {
                ini_databasePassword.Password = ini_databasePassword2.Text;
            };
            // The server starts automatically once every handler is attached, and StartServer
            // leaves the Start button disabled.
            StartServer();
        }
        // ============================================================================================================

        // ============================================================================================================
        // ===== 메  소  드 ==========================================================================================
        /// <summary>   서버 시작 함수  </summary>
        private void StartServer()
        {
            // Block size is set on every start, before ServerActive turns the listener on.
            socket.SOneBlockSize = 32;
            socket.ServerActive = true;
            lp_systemlog.Write("Middleware Server Program Started.");

            // Button states follow the running state: only Stop, Disconnect All and Time Sync are
            // usable while the server runs, and the stop and disconnect handlers reverse this.
            btnStartServer.IsEnabled = false;
            btnStopServer.IsEnabled = true;
            btnDisConnectAll.IsEnabled = true;
            btnAsyncTime.IsEnabled = true;

            // PLC 데이터 저장용 쓰레드 생성
            thInsert = new Thread(Run);
            // A new thread is created on every start because the previous one is aborted on stop.
            // Both loops in Run are endless, so the thread only ends through Abort.
            thInsert.Start();
        }

        /// <summary>   서버 소켓 생성 및 이벤트 등록  </summary>
        private void SetServer()
        {
            // Clients connect to port 1003; the lamp-status requests in ResetLamp and
            // socket_OnSConnected go out to port 1004 on each client instead.
            socket = new EasySocketX.EasySocketXX();
            socket.SPort = 1003;
            // OnSConnect assigns the DataID, OnSConnected registers the client and reads its
            // lamps, and OnSDataReceiveString parses its frames.
            socket.OnSConnect += socket_OnSConnect;
            socket.OnSConnected += socket_OnSConnected;
            socket.OnSDataReceiveString += socket_OnSDataReceiveString;
        }

        /// <summary>   데이터베이스 삽입 쓰레드   </summary>
        private void Run()
        {
            // Upload loop: every 5 seconds while isRunning is true, it copies local q63tmd_tmp
            // rows to the ERP q63tmd table. UPLOADED acts as a state: 0 pending, 1 copied, 2
            // marked after a rejected insert or a zero cycle time.
            while (true)
            {
                while (isRunning)
                {
                    try
                    {
                        // 사이클타임이 없는 생산 데이터 -> 무효
                        var txProductQuery = String.Format(@"UPDATE q63tmd_tmp SET uploaded = 2 WHERE CYCLE_TIME = '00:00:00' AND uploaded = 0 AND ITEM_COUNT = 1");
                        // Counted rows with a 00:00:00 cycle time are marked 2 before selection;
                        // the select below takes rows marked 0 and 2 alike, in REC_NO order.
                        DbMySQL.mDML(txProductQuery);

                        var queryLocal = String.Format(@"SELECT * FROM q63tmd_tmp WHERE UPLOADED = 0 OR UPLOADED = 2 ORDER BY REC_NO");

                        DataTable dt = DbMySQL.mGetDT(queryLocal);

                        // A failed read leaves the inner loop after the 5-second wait in finally,
                        // then waits 3 seconds more before the next pass.
                        if (dt == null) break;

                        // mDT2List maps the rows to PCOUNT; a null result is logged and ends the
                        // inner loop, just like a null table.
                        List<PCOUNT> resultList = DbMySQL.mDT2List<PCOUNT>(dt);
                        if (resultList == null)
                        {
                            lp_errorlog.Write("Run Error : 생산정보 조회 실패.");
                            break;
                        }
                        if (resultList.Count == 0)
                        {
                        }
                        else if (resultList.Count > 0)
                        {
                            for (int i = 0; i < resultList.Count; i++)
                            {
                                // REC_DATE is parsed again and written as yyyy-MM-dd HH:mm:ss,
                                // MAC_CODE is looked up in Q78 by the row's IP, and CONFIRM_NO is
                                // always null. CYCLE_TIME uses whole total hours, so 26 h 5 min 3
                                // s becomes 26:05:03 instead of wrapping at 24.
                                var queryERP = String.Format(@"INSERT INTO q63tmd
                                                                      (
                                                                          REC_DATE
                                                                          , MAC_CODE
                                                                          , LAMP_G
                                                                          , LAMP_Y
                                                                          , LAMP_R
                                                                          , CYCLE_TIME
                                                                          , ITEM_COUNT
                                                                          , CONFIRM_NO
                                                                      )
                                                                      VALUES
                                                                      (
                                                                          '{0}'
                                                                          , (SELECT Q78MAC FROM Q78 WHERE Q78IP = '{1}')
                                                                          , {2}
                                                                          , {3}
                                                                          , {4}
                                                                          , '{5}'
                                                                          , {6}
                                                                          , null
                                                                      )",
                                                                        DateTime.Parse(resultList[i].REC_DATE).ToString("yyyy-MM-dd HH:mm:ss")
                                                                        , resultList[i].Q78IP
                                                                        , resultList[i].LAMP_G
                                                                        , resultList[i].LAMP_Y
                                                                        , resultList[i].LAMP_R
                                                                        , string.Format("{0:00}:{1:00}:{2:00}"
                                                                        , Math.Floor(resultList[i].CYCLE_TIME.TotalHours)
                                                                        , resultList[i].CYCLE_TIME.Minutes
                                                                        , resultList[i].CYCLE_TIME.Seconds)
                                                                        , resultList[i].ITEM_COUNT
                                                                        );

                                // The result of mDML is converted and compared with 1 and 0; any
                                // other value leaves the local row as it is and moves on to the
                                // next row.
                                var resultERP = DbMySQLERP.mDML(queryERP);

                                if (Convert.ToInt32(resultERP) == 1)
                                {
                                    // Insert accepted: the local row is marked 1, so later passes
                                    // no longer select it.
                                    var queryLocalUpdate = String.Format(@"UPDATE q63tmd_tmp SET UPLOADED = 1 WHERE REC_NO = {0}"
                                        , resultList[i].REC_NO);

                                    var resultLocaUpload = DbMySQL.mDML(queryLocalUpdate);

                                    // A failed local update stops this pass; the row keeps its old
                                    // state and is selected again on the next pass.
                                    if (Convert.ToInt32(resultLocaUpload) == 1) lp_systemlog.Write("DATABASE INSERT 성공! " + (i + 1) + " / " + resultList.Count);
                                    else
                                    {
                                        lp_errorlog.Write("Run -> Update 실패! " + (i + 1) + " / " + resultList.Count);
                                        break;
                                    }
                                }
                                else if (Convert.ToInt32(resultERP) == 0)
                                {
                                    // Rejected insert: the row is marked 2 and the pass stops, so
                                    // the rows after it wait for the next pass 5 seconds later.
                                    lp_errorlog.Write("Run -> Insert 실패!" + (i + 1) + " / " + resultList.Count);
                                    var queryLocalUpdate = String.Format(@"UPDATE q63tmd_tmp SET UPLOADED = 2 WHERE REC_NO = {0}"
                                        , resultList[i].REC_NO);

                                    DbMySQL.mDML(queryLocalUpdate);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception ends only this pass; finally still waits 5 seconds before
                        // the next one.
                        lp_errorlog.Write("Run() -> " + e.Message);
                    }
                    finally
                    {
                        Thread.Sleep(5000);
                    }
                }

                // Reached after a break or while isRunning is false; the thread then checks the
                // flag again every 3 seconds.
                Thread.Sleep(3000);
            }
        }

        /// <summary>   환경 설정 팡리을 읽어오는 함수  </summary>
        private void GetIni()
        {
            // One builder with capacity 255 is reused for every key; each value is read out of it
            // before the next GetEnv call.
            StringBuilder sb = new StringBuilder(255);

            #region DATABASE 설정
            Env.GetEnv("DATABASE", "IP", sb);
            ini_databaseIP.Text = sb.ToString();
            lp_systemlog.Write("INI - DATABASE IP : " + sb.ToString() + " -> 설정 완료");
            Env.GetEnv("DATABASE", "PORT", sb);
            ini_databasePort.Text = sb.ToString();
            lp_systemlog.Write("INI - DATABASE PORT : " + sb.ToString() + " -> 설정 완료");
            Env.GetEnv("DATABASE", "ACCOUNT", sb);
            ini_databaseAccount.Text = sb.ToString();
            lp_systemlog.Write("INI - DATABASE ACCOUNT : " + sb.ToString() + " -> 설정 완료");
            // The password goes into both the masked and the plain box, and the log line masks it.
            Env.GetEnv("DATABASE", "PASSWORD", sb);
            ini_databasePassword.Password = sb.ToString();
            ini_databasePassword2.Text = sb.ToString();
            lp_systemlog.Write("INI - DATABASE PASSWORD : ******** -> 설정 완료");
            Env.GetEnv("DATABASE", "TABLE", sb);
            ini_databaseTable.Text = sb.ToString();
            lp_systemlog.Write("INI - TABLE : " + sb.ToString() + " -> 설정 완료");
            #endregion

            #region TIMESYNC 설정
            Env.GetEnv("TIMESYNC", "ISSYNC", sb);
            // Only "1" checks the sync box; any other stored value leaves it unchecked.
            cbIsSync.IsChecked = sb.ToString() == "1";
            Env.GetEnv("TIMESYNC", "SYNCTIME", sb);
            cbSyncTime.Text = sb.ToString();
            #endregion
        }

        /// <summary>   제어관리박스를 IP 오름차순으로 정렬  </summary>
        private void SortList()
        {
            List<string> _asc = ipList.OrderBy(q => q).ToList();

            // In sorted IP order, each row is removed from the panel and appended again with its
            // position as its number, so afterwards the panel order and the numbers follow the IP
            // order. ucIpList itself is not reordered, which keeps it parallel to ipList.
            for (int i = 0; i < _asc.Count; i++)
            {
                for (int j = 0; j < ucIpList.Count; j++)
                {
                    if (_asc[i] == ucIpList[j].lbIP.Content.ToString())
                    {
                        _sp.Children.Remove(ucIpList[j]);
                        ucIpList[j].lbNo.Content = (i + 1).ToString();
                        _sp.Children.Add(ucIpList[j]);
                    }
                }
            }
        }

        /// <summary>   데이터 로그  </summary>
        private void SetDataLog()
        {
            // Each log panel gets its own text colour and is placed in its matching layout panel;
            // the panels are static and written from the whole class.
            lp_datalog.SetForeGround(Brushes.White);
            lpDatalog.Content = lp_datalog;
        }

        /// <summary>   시스템 로그 </summary>
        private void SetSystemLog()
        {
            lp_systemlog.SetForeGround(Brushes.Yellow);
            lpSystemlog.Content = lp_systemlog;
        }

        /// <summary>   오류 로그   </summary>
        private void SetErrorLog()
        {
            lp_errorlog.SetForeGround(Brushes.Red);
            lpErrorlog.Content = lp_errorlog;
        }

        /// <summary>   1초마다 발생하는 이벤트를 가진 타이머 등록   </summary>
        private void SetTimer()
        {
            try
            {
                // DispatcherTimer ticks run on the UI thread, so the labels and panel rows can be
                // changed directly in the handler.
                t = new DispatcherTimer();
                t.Interval = new TimeSpan(0, 0, 1);
                t.Tick += delegate (object s, EventArgs e)
                {
                    lbDate.Content = DateTime.Now.ToString("yyyy년 MM월 dd일");
                    lbTime.Content = DateTime.Now.ToString("HH:mm:ss");
                    // Daily reset at 07:30:00 (compared with the hhmmss format): every row's count
                    // label goes to 0, and ResetLamp reads each client's lamps and stores them.
                    if (DateTime.Now.ToString("hhmmss") == "073000")
                    {
                        for (int i = 0; i < ucIpList.Count; i++)
                        {
                            ucIpList[i].lbCount.Content = "0";
                            lp_systemlog.Write("[" + ucIpList[i].lbIP.Content + "] 생산수량이 초기화되었습니다." + (i + 1) + "/" + ucIpList.Count);
                        }
                        // bReset must be set before ResetLamp, which returns at once otherwise.
                        bReset = true;
                        ResetLamp();
                    }
                    // cbSyncTime holds an hour: the text "06" gives "060000", which matches at
                    // 06:00:00 local time. Counts are cleared only when the sync box is checked,
                    // but the time-sync broadcast goes out whenever the hour matches.
                    if (DateTime.Now.ToString("HHmmss") == cbSyncTime.Text + "0000")
                    {
                        if (cbIsSync.IsChecked == true)
                        {
                            for (int i = 0; i < ucIpList.Count; i++)
                            {
                                ucIpList[i].lbCount.Content = "0";
                            }
                        }
                        int tot = socket.SBrodcastMsg($"$011   {DateTime.Now:yyyyMMddHHmmss}  #");
                        lp_systemlog.Write("Client Async Complete! (" + tot + "/" + socket.SConnectedCount + ")");
                    }
                };
                t.Start();
                lp_systemlog.Write("타이머가 시작되었습니다.");
            }
            catch (Exception e)
            {
                // Only exceptions raised while creating and starting the timer reach this block,
                // which logs them and restarts the timer.
                lp_errorlog.Write("TIMER ERROR: " + e.Message);
                lp_errorlog.Write("타이머에 문제가 발생하여 종료 후 재시작됩니다.");
                t.Stop();
                t.Start();
            }
        }

        /// <summary>
        /// For each row in ucIpList order, opens a short TCP connection to port 1004, sends
        /// $status#, reads up to 25 bytes, and stores the reported lamps as a new q63tmd_tmp row
        /// with item count 0 and cycle 00:00:00. It runs on the timer's UI thread, so each client
        /// can hold the window for up to the 2-second receive timeout.
        /// </summary>
        private void ResetLamp()
        {
            if (bReset)
            {
                int n = 0;
                while (n < ucIpList.Count)
                {
                    Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        clientSocket.ReceiveTimeout = 2000;
                        // Each client is reached at the IP in its row label on port 1004; a
                        // connect or receive failure is logged and the loop moves on to the next
                        // client.
                        clientSocket.Connect(ucIpList[n].lbIP.Content.ToString(), 1004);

                        string sendMsg = "$status" + "#";
                        byte[] SendBytes = Encoding.Default.GetBytes(sendMsg);

                        clientSocket.Send(SendBytes);

                        int recv = 0;
                        byte[] buffer = new byte[25];

                        // At most 25 bytes are read, in a single Receive call.
                        recv = clientSocket.Receive(buffer, 25, SocketFlags.None);

                        if (recv > 0)
                        {
                            string data = Encoding.Default.GetString(buffer);
                            if (data.Length == 25)
                            {
                                PCOUNT packet = new PCOUNT();
                                packet.Q78IP = ucIpList[n].lbIP.Content.ToString();

                                // Characters 4, 5 and 6 are the green, yellow and red flags, and
                                // only "1" sets a lamp. For example, a reply whose characters 4–6
                                // are "100" stores G=1 and leaves yellow and red unset.
                                if (data.Substring(4, 1) == "1") packet.LAMP_G = 1;
                                if (data.Substring(5, 1) == "1") packet.LAMP_Y = 1;
                                if (data.Substring(6, 1) == "1") packet.LAMP_R = 1;

                                // This insert sets neither REC_DATE nor CDT and skips the
                                // previous-row comparison used on connect, so every reset stores
                                // one row for each client that replies.
                                var queryLocal = String.Format(@"INSERT INTO q63tmd_tmp
                                                         (
                                                             Q78IP
                                                             , LAMP_G
                                                             , LAMP_Y
                                                             , LAMP_R
                                                             , CYCLE_TIME
                                                             , ITEM_COUNT
                                                         )
                                                         VALUES
                                                         (
                                                             '{0}'
                                                             , {1}
                                                             , {2}
                                                             , {3}
                                                             , '00:00:00'
                                                             , 0
                                                         )",
                                                           packet.Q78IP
                                                           , packet.LAMP_G
                                                           , packet.LAMP_Y
                                                           , packet.LAMP_R
                                                           );

                                var resultLocal = DbMySQL.mDML(queryLocal);
                                if (Convert.ToInt32(resultLocal) == 0)
                                {
                                    lp_errorlog.Write(_recvPacket + " -> SQL ERROR (1)");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        lp_errorlog.Write("Async Fail (1) -> " + e.Message);
                    }
                    finally
                    {
                        // The client socket is closed in finally whether or not the exchange
                        // worked.
                        clientSocket.Close();
                    }
                    n++;
                }
                // Cleared so that ResetLamp does nothing until the timer sets the flag again.
                bReset = false;
            }
        }

        /// <summary>
        /// Runs after a client is accepted: the IP part of DataID is added to the panel if it is
        /// new, then the client's lamps are read on port 1004 and stored if they differ from the
        /// last recorded lamp row.
        /// </summary>
        private void socket_OnSConnected(string DataID, string LocalName, string PeerIP, string PeerPort, string IP, string Port, int UserDataSize, int UserDataPoint)
        {
            try
            {
                String id = DataID.Split('(')[0];
                if (id == "0.0.0.0" || IP == "0.0.0.0") return;

                int notExist = 0;
                // This branch adds the first IP when the list is empty; the loop below then finds
                // it equal and adds nothing more.
                if (ipList.Count == 0)
                {
                    ucCount++;
                    item = new ucIPList();
                    item.lbNo.Content = ucCount.ToString();
                    item.lbIP.Content = id;
                    item.lbDateTime.Content = DateTime.Now.ToString("HH:mm:ss");
                    ipList.Add(id);
                    ucIpList.Add(item);
                    _sp.Children.Add(item);
                    this.SortList();
                }
                // notExist counts the entries that differ from id, so it reaches ipList.Count only
                // at the last index, and only when id is new. Example: list [A, B] and id C: after
                // index 1 notExist is 2, so C is appended; the list now has 3 entries, index 2
                // matches C, and the loop ends without a second add. A known id never reaches the
                // count, so a reconnect keeps its row.
                for (int i = 0; i < ipList.Count; i++)
                {
                    if (id != ipList[i])
                    {
                        notExist++;
                    }
                    if (notExist == ipList.Count)
                    {
                        ucCount++;
                        item = new ucIPList();
                        item.lbNo.Content = ucCount.ToString();
                        item.lbIP.Content = id;
                        item.lbDateTime.Content = DateTime.Now.ToString("HH:mm:ss");
                        ipList.Add(id);
                        ucIpList.Add(item);
                        _sp.Children.Add(item);
                        // Sorting after each add renumbers all rows in IP order.
                        this.SortList();
                    }
                }

                // The status request is made on every connection, including reconnects of a known
                // IP.
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    clientSocket.ReceiveTimeout = 2000;
                    // Connects to the IP parsed above on port 1004; exceptions in this exchange
                    // are logged as Async Fail(2), and the socket is still closed.
                    clientSocket.Connect(id, 1004);

                    string sendMsg = "$status" + "#";
                    byte[] SendBytes = Encoding.Default.GetBytes(sendMsg);

                    clientSocket.Send(SendBytes);

                    int recv = 0;
                    byte[] buffer = new byte[25];

                    recv = clientSocket.Receive(buffer, 25, SocketFlags.None);

                    if (recv > 0)
                    {
                        string data = Encoding.Default.GetString(buffer);
                        if (data.Length == 25)
                        {
                            PCOUNT packet = new PCOUNT();
                            packet.Q78IP = id;
                            // Unlike ResetLamp, the flags are parsed as integers here, so a
                            // non-digit at characters 4–6 throws and nothing is stored.
                            packet.LAMP_G = int.Parse(data.Substring(4, 1));
                            packet.LAMP_Y = int.Parse(data.Substring(5, 1));
                            packet.LAMP_R = int.Parse(data.Substring(6, 1));

                            // Latest lamp row (item count 0) for this IP, used to skip storing a
                            // repeated state.
                            String queryLocalSel = String.Format(@"SELECT * FROM q63tmd_tmp 
                                                                   WHERE ITEM_COUNT = 0
                                                                   AND Q78IP = '{0}'
                                                                   ORDER BY REC_NO DESC LIMIT 1",
                                                   packet.Q78IP);

                            List<PCOUNT> prevLamp = DbMySQL.mGetList<PCOUNT>(queryLocalSel);
                            // A null list ends the handler; a return inside the try still runs
                            // finally, so the socket is closed.
                            if (prevLamp == null) return;

                            if (prevLamp.Count > 0)
                            {
                                // A lamp that is on both in the last row and now stops the insert.
                                // Example: last row G=1 and reply G=1, Y=0, R=0 stores nothing;
                                // last row Y=1 and reply G=1 stores a new row.
                                if (prevLamp[0].LAMP_G == 1 && packet.LAMP_G == 1) return;
                                if (prevLamp[0].LAMP_Y == 1 && packet.LAMP_Y == 1) return;
                                if (prevLamp[0].LAMP_R == 1 && packet.LAMP_R == 1) return;
                            }

                            // CDT comes from the database's NOW(); no REC_DATE is given here.
                            var queryLocal = String.Format(@"INSERT INTO q63tmd_tmp
                                                         (
                                                             Q78IP
                                                             , LAMP_G
                                                             , LAMP_Y
                                                             , LAMP_R
                                                             , CYCLE_TIME
                                                             , ITEM_COUNT
                                                             , CDT
                                                         )
                                                         VALUES
                                                         (
                                                             '{0}'
                                                             , {1}
                                                             , {2}
                                                             , {3}
                                                             , '00:00:00'
                                                             , 0
                                                             , NOW()
                                                         )",
                                                           packet.Q78IP
                                                           , packet.LAMP_G
                                                           , packet.LAMP_Y
                                                           , packet.LAMP_R
                                                           );

                            var resultLocal = DbMySQL.mDML(queryLocal);
                            if (Convert.ToInt32(resultLocal) == 0)
                            {
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    lp_errorlog.Write("Async Fail(2) -> " + e.Message);
                }
                finally
                {
                    clientSocket.Close();
                }
            }
            catch (Exception e)
            {
                // The outer catch covers the row bookkeeping; the inner one covers only the status
                // exchange.
                lp_errorlog.Write("socket_OnSConnected() -> " + e.Message);
            }
        }
        /// <summary>
        /// Accept callback: sets the client's DataID to ip(port), which every later event uses as
        /// its key, then sends the time-sync frame to all connected clients. The log line adds one
        /// to both the sent total and the connected count.
        /// </summary>
        private void socket_OnSConnect(string LocalName, string PeerIP, string PeerPort, string IP, string Port, ref bool Connected, ref string SaveDataID, ref int UserDataSize)
        {
            SaveDataID = PeerIP + "(" + PeerPort + ")";
            lp_systemlog.Write("[" + SaveDataID + "] Client Connected!");

            int tot = socket.SBrodcastMsg($"$011   {DateTime.Now:yyyyMMddHHmmss}  #");
            lp_systemlog.Write("Client Async Complete! (" + (tot + 1) + "/" + (socket.SConnectedCount + 1) + ")");

        }
        /// <summary>
        /// Splits incoming text into '$'…'#' frames per client and handles each complete frame by
        /// its 3-character command. 010 gets the time-sync reply, 020 a heartbeat reply, and 100 is
        /// stored as a lamp or item-count row. A frame whose second character is G is only logged.
        /// </summary>
        private void socket_OnSDataReceiveString(string DataID, string DataString, int DataSize, int UserDataSize, int UserDataPoint, bool OnTimeOut)
        {
            try
            {
                // A new client has no entry, so TryGetValue sets _recvPacket to null; in C#,
                // appending to null gives just the appended text, so the first frame still starts
                // clean.
                _recvPackets.TryGetValue(DataID, out _recvPacket);
                for (int i = 0; i < DataSize; i++)
                {
                    if (DataString[i] == '$')
                    {
                        _recvPacket = string.Empty;
                        // Each '$' discards any partial packet and starts a new one, so a frame is
                        // the text from the last '$' up to the next '#'. Each client (DataID) keeps
                        // its own partial packet between receive events.
                        _recvPacket += DataString[i];
                    }
                    else if (DataString[i] == '#')
                    {
                        _recvPacket += DataString[i];

                        // Every complete frame is logged and written to file before its command is
                        // checked.
                        lp_datalog.Write(_recvPacket);
                        saveAsFile.Write(_recvPacket);
                        if (_recvPacket.Substring(1, 1) == "G")
                            continue;
                        PacketHeader ph = new PacketHeader();
                        // Characters 1–3 hold the command, for example "100" in "$100…#".
                        ph.strCmd = _recvPacket.Substring(1, 3);

                        if (ph.strCmd == "010")
                        {
                            // DATE TIME SYNC
                            string sendMsg = $"$011   {DateTime.Now:yyyyMMddHHmmss}  #";

                            // The reply goes only to the sender and has the same layout as the
                            // broadcast.
                            socket.SSendString(DataID, sendMsg);
                        }
                        else if (ph.strCmd == "020")
                        {
                            // HEART BEAT
                            string sendMsg = "$021                   #";
                            // The heartbeat answer also goes back only to the client that sent the
                            // frame.
                            socket.SSendString(DataID, sendMsg);
                        }
                        else if (ph.strCmd == "100")
                        {
                            // LAMP ON/OFF
                            ph.strActive = _recvPacket.Substring(6, 1);
                            // Layout of command 100: characters 4–5 are the point number, 6 the
                            // active flag, 7–20 the time as yyyyMMddHHmmss, and 21–27 the total
                            // count. Example: "$10004", then "1", fourteen zeros and "0000123#",
                            // gives point 4, the server's current time and a total of 123.
                            ph.strPointNum = _recvPacket.Substring(4, 2);

                            // 단일건 메세지 발송시 Active 값이 L로 들어오면 패스 (중복 방지)
                            if (ph.strActive == "L") continue;

                            // int.Parse throws on a non-numeric point, and the catch then ends the
                            // whole receive event; the finally still saves the frame state.
                            int pointNum = int.Parse(ph.strPointNum);
                            PCOUNT packet = new PCOUNT();
                            packet.Q78IP = DataID.Split('(')[0];

                            // Points 1, 2 and 3 set the green, yellow or red flag, and point 4
                            // marks one produced item; any other number sets none of them and goes
                            // down the lamp-row path.
                            switch (pointNum)
                            {
                                case 1:
                                    packet.LAMP_G = 1;
                                    break;
                                case 2:
                                    packet.LAMP_Y = 1;
                                    break;
                                case 3:
                                    packet.LAMP_R = 1;
                                    break;
                                case 4:
                                    packet.ITEM_COUNT = 1;
                                    break;
                            }

                            object resultLocal = null;
                            string recDate = _recvPacket.Substring(7, 14);
                            packet.TOTAL_COUNT = Convert.ToInt32(_recvPacket.Substring(21, 7));
                            // An all-zero timestamp means the server time is used; otherwise
                            // ParseExact reads the sender's time and throws if it is invalid.
                            if (recDate == "00000000000000") packet.REC_DATE = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            else packet.REC_DATE = DateTime.ParseExact(_recvPacket.Substring(7, 14), "yyyyMMddHHmmss", null).ToString("yyyy-MM-dd HH:mm:ss");

                            // 생산수량 1
                            if (packet.ITEM_COUNT == 1)
                            {
                                // Item rows get a cycle time computed in SQL. @var is the number
                                // of seconds from this IP's previous item row to this REC_DATE,
                                // clamped to 0..5000000 and converted with SEC_TO_TIME. With no
                                // previous row @var keeps its starting 1, which gives 00:00:01.
                                // Example: previous item at 10:00:00 and this one at 10:00:45 give
                                // 00:00:45.
                                resultLocal = DbMySQL.mDML(String.Format(@"
                                                                SET @var = 1;
                                                                SET @varRes = 1;

                                                                SELECT @var :=(TIMESTAMPDIFF(SECOND, REC_DATE, '{0}'))
                                                                FROM q63tmd_tmp ALIAS_FOR_SUBQUERY
                                                                WHERE item_count = 1 AND Q78IP = '{1}'
                                                                ORDER BY REC_NO DESC LIMIT 1;

                                                                SELECT CASE
                                                                WHEN @var >5000000 THEN @varRes :=5000000
                                                                WHEN @var <0  THEN @varRes :=0
                                                                ELSE @varRes := @var
                                                                END;
                                                                SELECT @varRes :=SEC_TO_TIME(@varRes);
                                                                INSERT INTO q63tmd_tmp
                                                                (
                                                                REC_DATE
                                                                , Q78IP
                                                                , LAMP_G
                                                                , LAMP_Y
                                                                , LAMP_R
                                                                , CYCLE_TIME
                                                                , ITEM_COUNT
                                                                , TOTAL_COUNT
                                                                , CDT
                                                                )
                                                                VALUES
                                                                (
                                                                '{0}'
                                                                ,'{1}'
                                                                , {2}
                                                                , {3}
                                                                , {4}
                                                                , @varRes
                                                                , 1
                                                                , {5}
                                                                , NOW()
                                                                );",
                                                                DateTime.Parse(packet.REC_DATE).ToString("yyyy-MM-dd HH:mm:ss")
                                                                , packet.Q78IP
                                                                , packet.LAMP_G
                                                                , packet.LAMP_Y
                                                                , packet.LAMP_R
                                                                , packet.TOTAL_COUNT
                                                              )
                                                                , false);
                            }
                            // 생산수량 0
                            else
                            {
                                // Lamp rows are compared with the latest lamp row of the same IP,
                                // as on connect, but only for the lamp this point turns on.
                                String queryLocalSel = String.Format(@"SELECT * FROM q63tmd_tmp
                                                                   WHERE ITEM_COUNT = 0
                                                                   AND Q78IP = '{0}'
                                                                   ORDER BY REC_NO DESC LIMIT 1",
                                                    packet.Q78IP);

                                List<PCOUNT> prevLamp = DbMySQL.mGetList<PCOUNT>(queryLocalSel);
                                if (prevLamp == null) continue;

                                if (prevLamp.Count > 0)
                                {
                                    // Example: if the last row has G=1, another point 1 is skipped
                                    // by continue, while a following point 2 is stored.
                                    if (prevLamp[0].LAMP_G == 1 && pointNum == 1) continue;
                                    if (prevLamp[0].LAMP_Y == 1 && pointNum == 2) continue;
                                    if (prevLamp[0].LAMP_R == 1 && pointNum == 3) continue;
                                }


                                    // The stored lamp row carries the sender's REC_DATE, a fixed
                                    // 00:00:00 cycle time and item count 0.
                                    resultLocal = DbMySQL.mDML(String.Format(@"INSERT INTO q63tmd_tmp
                                                         (
                                                             REC_DATE
                                                             , Q78IP
                                                             , LAMP_G
                                                             , LAMP_Y
                                                             , LAMP_R
                                                             , CYCLE_TIME
                                                             , ITEM_COUNT
                                                             , CDT
                                                         )
                                                         VALUES
                                                         (
                                                             '{0}'
                                                             , '{1}'
                                                             , {2}
                                                             , {3}
                                                             , {4}
                                                             , '00:00:00'
                                                             , 0
                                                             , NOW()
                                                         )",
                                                                    DateTime.Parse(packet.REC_DATE).ToString("yyyy-MM-dd HH:mm:ss")
                                                                    , packet.Q78IP
                                                                    , packet.LAMP_G
                                                                    , packet.LAMP_Y
                                                                    , packet.LAMP_R
                                                                   )
                                                                , false);
                            }

                            // A zero result from either insert is logged together with the frame
                            // text.
                            if (Convert.ToInt32(resultLocal) == 0)
                            {
                                lp_errorlog.Write(_recvPacket + " -> SQL ERROR (3)");
                            }

                            // Only item frames raise the panel count; the row is found by the IP's
                            // index in ipList, which lines up with ucIpList.
                            if (packet.ITEM_COUNT == 1)
                            {
                                for (int j = 0; j < ipList.Count; j++)
                                {
                                    if (packet.Q78IP == ipList[j])
                                    {
                                        ucIpList[j].AddCount();
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Frames with any other command are logged as errors and otherwise
                            // dropped.
                            lp_errorlog.Write(_recvPacket + " -> 처리할수 없는 데이터 입니다.");
                        }
                    }
                    else
                        _recvPacket += DataString[i];
                }
            }
            catch (Exception e)
            {
                lp_errorlog.Write("socket_OnSDataReceiveString() -> " + e.Message);
            }
            finally
            {
                // Saves this client's unfinished frame, also after an exception, so the next event
                // for the same DataID continues from it.
                _recvPackets[DataID] = _recvPacket;
            }
        }
        // ============================================================================================================

    }
}
