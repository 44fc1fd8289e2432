using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Reflection;
using System.Windows;

namespace WelvoRo.LIB
{
    /// <summary>
    /// Static helpers over one shared connection string and one shared last-error field. Every call
    /// opens its own connection, and every method except the stored-procedure ones clears the error
    /// text first.
    /// </summary>
    public static class DbMySQL
    {
        /// <summary>
        /// 마지막 에러값을 리턴
        /// </summary>
        /// <returns> 마지막 에러값 </returns>
        public static string mGetLastError()
        {
            // Holds the message from the most recent failure. It is empty after a successful call,
            // and it is shared by every caller.
            return _mSqlErrorMsg;
        }
        static string _mSqlErrorMsg;
        public static string _mConString = "Server=127.0.0.1;Port=3306;Database=tmd;Uid=root;Pwd=<password>;allow user variables=true;";
        /// <summary>
        /// 접속문자열 생성 
        /// 입력파라미터, 입력값 없으면 유지
        /// SERVER IP = "" 이면 DB연결 안함 ▶ DB사용하지 않고 테스트 할 경우 SERVER에 IP값 입력하지 않고 사용
        /// </summary>
        /// <param name="host">변경할 IP 주소</param>
        /// <param name="port">변경할 port 번호</param>
        /// <param name="user">db 계정</param>
        /// <param name="pwd">db 암호</param>
        /// <param name="db">변경될 db 명</param>
        public static void setConnectString(string host, string port, string user, string pwd, string db)
        {
            // Parameter order differs from the format slots. Here db fills Database and user fills
            // Uid, so the caller's order is host, port, user, pwd, db.
            string strConnetion = string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};allow user variables=true;", host, port, db, user, pwd);

            // Only when all five inputs are empty does the current string stay. If any one input
            // is set, the whole string is replaced, and the empty ones are written in as blanks.
            if ((host + port + user + pwd + db) == "") //IP값이 없다면 Test용이므로 DB 접속하지 않음
            {

            }
            else //입력값이 하나라도 있다면, 그 값으로 Connection 문자열 변경
            {
                _mConString = strConnetion;
            }
        }

        #region dataTable List 변환

        /// <summary>
        /// Instantantiate a given type using default constructor
        /// </summary>
        /// <param name="t">An object of the given type</param>
        /// <returns></returns>
        private static Object GetNewObject(Type t)
        {
            try
            {
                // Needs a public parameterless constructor. Any other type throws, the message is
                // recorded and the result is null.
                return t.GetConstructor(new Type[] { }).Invoke(null);
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                return null;

            }

        }

        private static T GetNewObject<T>()
        {
            try
            {
                Type type = typeof(T);
                // Same rule as the non-generic version. On failure it returns default(T), which
                // for a class is null.
                return (T)type.GetConstructor(new Type[] { }).Invoke(null);
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                return default(T);
            }
        }
        #endregion

        #region SQL 함수
        /// <summary>
        /// qry에 실행문 입력
        /// isTran은 트랜젝션 적용여부 입력
        /// </summary>
        /// <param name="qry"></param>
        /// <returns></returns>
        public static object mDML(string qry, bool isTran = false, string TranName = "")
        {
            return mDML(_mConString, qry, isTran);
        }

        /// <summary>
        /// conString으로 접속하여 실행 (DbMySQLERP와 공용)
        /// </summary>
        internal static object mDML(string conString, string qry, bool isTran)
        {
			// With an empty connection string, the call returns null without touching the
			// database, the same result as a failed call.
			if (conString == "") return null;
            MySqlConnection con = new MySqlConnection();
            try
            {
                _mSqlErrorMsg = "";
                con.ConnectionString = conString;
                con.Open();
                MySqlCommand cmd = new MySqlCommand(qry, con);
                object result = null;
                // With isTran set, a failed statement is rolled back instead of being rethrown.
                // Result then stays null, and the error text holds either the statement error or
                // the rollback error, whichever came last.
                if (isTran)
                {
                    MySqlTransaction tran = con.BeginTransaction();
                    cmd.Transaction = tran;
                    try
                    {
                        result = cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            _mSqlErrorMsg = ex.Message;
                            tran.Rollback();
                        }
                        catch (Exception ex2)
                        {
                            _mSqlErrorMsg = ex2.Message;
                        }
                    }
                }
                else
                {
                    result = cmd.ExecuteNonQuery();
                }
                con.Close();
                return result;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                
                // Only this method also writes to the daily log. The other query helpers record
                // the error text only.
                DXMainWindow.lp_errorlog.Write( ex.Message );
                
                con.Close();
                return null;
            }
        }



        /// <summary>
        /// Scalar 함수 실행시 이 함수 사용
        /// </summary>
        public static object mScalar(string qry)
        {
			if (_mConString == "") return null;
            MySqlConnection con = new MySqlConnection();
            try
            {
                _mSqlErrorMsg = "";
                con.ConnectionString = _mConString;
                con.Open();
                MySqlCommand cmd = new MySqlCommand(qry, con);
                // ExecuteScalar returns the first column of the first row, null when there are no
                // rows, and DBNull for a SQL NULL.
                object result = cmd.ExecuteScalar();
                con.Close();
                return result;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                con.Close();
                return null;
            }
        }

        /// <summary>
        /// Pass your query to SQL and covert the resulting DataTable into a list
        /// </summary>
        /// <typeparam name="T">The target list type (Ex: a customer class containing Id and Name )</typeparam>
        /// <param name="qry">The query to be passed</param>
        /// <returns>A list containing the results of the query passed</returns>
        public static List<T> mGetList<T>(string qry)
        {
            DataTable dt = mGetDT(qry);
            return mDT2List<T>(dt);
        }

        /// <summary>
        /// Converts a DataTable into a list. DataTable must have only one table
        /// </summary>
        /// <typeparam name="T">The target list type (Ex: a customer class containing Id and Name )</typeparam>
        /// <param name="dt">The DataTable that you want converted into the target list</param>
        /// <returns>A list converted from DataTable dt</returns>
        public static List<T> mDT2List<T>(DataTable dt)
        {
            try
            {
                _mSqlErrorMsg = "";
                List<T> lst = new List<T>();
                // A null table throws here and the method returns null. A table with no rows gives
                // an empty list.
                foreach (DataRow dr in dt.Rows)
                {
                    //create new class object
                    T item = GetNewObject<T>();
                    // If T has no parameterless constructor, item is null, this line throws, and
                    // the whole list becomes null.
                    Type type = item.GetType();
                    foreach (PropertyInfo pi in type.GetProperties())
                    {
                        string colName = pi.Name;
                        //excepted some property in class, not in table, check col value first
                        if (dr.Table.Columns.IndexOf(colName) > -1)
                        {
                            if (dr[colName] != DBNull.Value)
                            {
                                // For Nullable<T> and any other generic property, the first
                                // generic argument is the target type. For example, int? converts
                                // the cell to int.
                                Type currType = (pi.PropertyType.GetGenericArguments().Count() > 0) ? pi.PropertyType.GetGenericArguments()[0] : pi.PropertyType;
                                pi.SetValue(item, Convert.ChangeType(dr[colName], currType), null);
                            }
                        }
                    }
                    lst.Add(item);
                }
                return lst;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// DataRow 하나를 List로 변환
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static List<T> mDT2List<T>(DataRow dr)
        {
            try
            {
                _mSqlErrorMsg = "";
                List<T> lst = new List<T>();

                //create new class object
                T item = GetNewObject<T>();
                // Same constructor rule as the table version. The list always holds exactly one
                // item when the call succeeds.
                Type type = item.GetType();

                foreach (PropertyInfo pi in type.GetProperties())
                {
                    string colName = pi.Name;
                    if (dr.Table.Columns.IndexOf(colName) > -1)
                    {
                        if (dr[colName] != DBNull.Value)
                        {
                            Type currType = (pi.PropertyType.GetGenericArguments().Count() > 0) ? pi.PropertyType.GetGenericArguments()[0] : pi.PropertyType;
                            pi.SetValue(item, Convert.ChangeType(dr[colName], currType), null);
                        }
                    }
                }
                lst.Add(item);
                return lst;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// qry에 실행문 입력
        /// DataSet ds = mGetDS("select * from ~") 이런식으로 결과값 DS 리턴
        /// </summary>
        /// <param name="qry"></param>
        /// <returns></returns>
        public static DataSet mGetDS(string qry)
        {
			if (_mConString == "") return null;
            MySqlConnection con = new MySqlConnection();
            try
            {
                _mSqlErrorMsg = "";
                con.ConnectionString = _mConString;
                con.Open();
                MySqlDataAdapter da = new MySqlDataAdapter(qry, con);
                DataSet ds = new DataSet();
                da.Fill(ds);
                con.Close();
                return ds;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = ex.Message;
                con.Close();
                return null;
            }
        }

        /// <summary>
        /// qry에 실행문 입력
        /// DataTable dt = mGetDT("select * from ~") 이런식으로 결과값 DT 리턴
        /// </summary>
        /// <param name="qry"></param>
        /// <returns></returns>
        public static DataTable mGetDT(string qry)
        {
            // Null is returned when there is no connection string, when the query fails, or when
            // no result table exists. Only the first table is kept.
            DataSet ds = mGetDS(qry);
            if (ds == null) return null;
            if (ds.Tables.Count == 0) return null;
            return ds.Tables[0];
        }

        /// <summary>
        /// strCmd: 실행할 Procedure Name
        /// ModelField: 파라미터 변수가 Model값 형태로 있는 객체 / ModelField의 Property명은 "$"+ 파라미터변수 명 으로 만들어 주세요.
        /// </summary>
        /// <param name="strCmd"></param>
        /// <param name="ModelField"></param>
        /// <returns></returns>
        public static bool CallProcedure(string strCmd, object ModelField)
        {

            MySqlConnection con = new MySqlConnection();
            try
            {
                // Only MySqlException is caught. Other exceptions, and an empty connection string,
                // propagate to the caller.
                MySqlCommand cmd = new MySqlCommand();

                con.ConnectionString = _mConString;
                
                con.Open();
                cmd.Connection = con;

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = strCmd;

                List<MySqlParameter> lstPara = setProcParam(ModelField);
                string paraName = string.Empty;

                foreach (MySqlParameter para in lstPara)
                {
                    paraName = para.ParameterName;

                    // These two names get an explicit DbType. All other parameters take the type
                    // inferred from their value.
                    if (paraName == "$p_wrk_dt")
                        para.DbType = DbType.Date;
                    else if (paraName == "$p_worker_cnt")
                        para.DbType = DbType.Int32;


                    cmd.Parameters.Add(para);
                    paraName = string.Empty;
                }

                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (MySqlException ex)
            {
                // A database error shows a message box and returns false.
                MessageBox.Show("Error " + ex.Number.ToString() + " has occurred : " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                con.Close();
                return false;
            }

            return true;
        }

        /// <summary>
        /// strCmd: 실행할 Procedure 명 (전송/수신시 헤더에 들어가는 명령어)
        /// ModelField: 파라미터 변수가 Model값 형태로 있는 객체 / ModelField의 Property명은 "$"+ 파라미터변수 명 으로 만들어 주세요.
        /// </summary>
        /// <param name="strCmd"></param>
        /// <param name="ModelField"></param>
        /// <returns></returns>
        public static System.Data.DataTable CallProcedureCount(string strCmd, object ModelField)
        {

            MySqlConnection con = new MySqlConnection();
            try
            {
                
                con.ConnectionString = _mConString;
                con.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(strCmd, con);
                // Unlike CallProcedure, only the startDate property is sent as a parameter.
                adapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;
                List<MySqlParameter> lstPara = setProcParamOut(ModelField);
                foreach (MySqlParameter para in lstPara)
                    adapter.SelectCommand.Parameters.Add(para);

                DataSet ds = new DataSet();
                adapter.Fill(ds);
                
                con.Close();

                if (ds != null)
                {
                    if (ds.Tables.Count == 0) return null;
                    return ds.Tables[0];
                }
            }
            catch (MySqlException ex)
            {
                MessageBox.Show("Error" + ex.Number.ToString() + "has occurred : " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                con.Close();
                return null;
            }
            return null;
        }
        /// <summary>
        /// 파라미터 
        /// </summary>
        /// <param name="model1"></param>
        /// <returns></returns>
        public static List<MySqlParameter> setProcParam(object model1)
        {

            List<MySqlParameter> para = new List<MySqlParameter>();

            if (model1 != null)
            {
                foreach (PropertyInfo pi in model1.GetType().GetProperties())
                {
                    // Null property values are left out, so the procedure sees its default for
                    // those parameters. Names are the property name prefixed with "$".
                    object oProperty = pi.GetValue(model1, null);
                    if (oProperty != null)
                        para.Add(new MySqlParameter("$" + pi.Name, oProperty));
                }
            }
            return para;
        }

        /// <summary>
        /// 파라미터 
        /// </summary>
        /// <param name="model1"></param>
        /// <returns></returns>
        public static List<MySqlParameter> setProcParamOut(object model1)
        {

            List<MySqlParameter> para = new List<MySqlParameter>();

            if (model1 != null)
            {
                foreach (PropertyInfo pi in model1.GetType().GetProperties())
                {
                    object oProperty = pi.GetValue(model1, null);
                    if (oProperty != null)
                    {
                        // All other properties of the model are ignored here.
                        if (pi.Name == "startDate")
                            para.Add(new MySqlParameter("$" + pi.Name, oProperty));
                    }
                }
            }
            return para;
        }

    }




    #endregion
}
