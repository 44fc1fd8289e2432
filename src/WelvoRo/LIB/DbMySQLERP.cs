namespace WelvoRo.LIB
{
    /// <summary>
    /// ERP 데이터베이스. DbMySQL과 같게 동작하되 접속문자열을 따로 가지며, 설정되기 전에는 비어 있다.
    /// </summary>
    public static class DbMySQLERP
    {
        public static string _mConString = "";

        /// <summary>
        /// 접속문자열 생성, 입력값이 모두 없으면 유지 (DbMySQL.setConnectString과 같은 순서: host, port, user, pwd, db)
        /// </summary>
        public static void setConnectString(string host, string port, string user, string pwd, string db)
        {
            if ((host + port + user + pwd + db) != "")
                _mConString = string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};allow user variables=true;", host, port, db, user, pwd);
        }

        /// <summary>
        /// qry 실행, 영향받은 행 수 리턴 (실패 또는 접속문자열이 없으면 null)
        /// </summary>
        public static object mDML(string qry)
        {
            return DbMySQL.mDML(_mConString, qry, false);
        }
    }
}
