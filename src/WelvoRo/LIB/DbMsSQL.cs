using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using WelvoRo.ENTITIES;

namespace WelvoRo.LIB
{
    public class DbMsSQL
    {

        private static string _mSqlErrorMsg;
        public static string _mConString = "Password=<password>; Persist Security Info=True;User ID=sa;Initial Catalog=zentanor_pop;Data Source=192.168.0.75,1433";

        public static void setConString(string Password, string UserID, string Database, string IP)
        {
            // Values are joined without escaping, so a ';' in any argument changes the connection
            // string.
            _mConString = "Password=" + Password + "; Persist Security Info=True;User ID=" + UserID + "; Initial Catalog=" + Database + "; Data Source=" + IP;
        }

        // DataTable을 반환할 때 (오리지널)
        public static DataTable mProcDT(eSP procedure, object ModelField, object CommonField, ref string strError, ref Nullable<int> TotalQuery)
        {
            
            DataSet ds = mProcDS(procedure, ModelField, CommonField, ref strError, ref TotalQuery);

            // Null is returned on an exception or when there is no result set. Any error text
            // reaches the caller through strError.
            if (ds == null) return null;
            if (ds.Tables.Count == 0) return null;
            return ds.Tables[0];
        }


        /// <summary>
        /// 프 로 시 져 명  : procedure
        /// 파라미터 Model : ModelField
        ///     주의 : 해당 객체에서 $를 붙이고 맨 앞으로 온다( 예: $status ).
        /// </summary>
        /// <param name="procedure"></param>
        /// <param name="ModelField"></param>
        /// <returns></returns>
        public static DataSet mProcDS(eSP procedure, object ModelField, object CommonField, ref string strError, ref Nullable<int> TotalQuery)
        {
            SqlConnection connection = new SqlConnection();
            try
            {
                _mSqlErrorMsg = "";
                connection.ConnectionString = _mConString;
                connection.Open();

                // The procedure name is the eSP member name.
                SqlDataAdapter adapter = new SqlDataAdapter(procedure.ToString(), connection);
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                List<SqlParameter> lstPara = setProcParam(ModelField, CommonField);
                foreach (SqlParameter para in lstPara)
                    adapter.SelectCommand.Parameters.Add(para);

                DataSet ds = new DataSet();
                adapter.Fill(ds);

                // Every procedure called must declare @sVal and @TotalQuery outputs. Otherwise an
                // exception is raised here, and strError becomes "Exception :" plus the message.
                strError = adapter.SelectCommand.Parameters["@sVal"].Value.ToString();
                object totalQuery = adapter.SelectCommand.Parameters["@TotalQuery"].Value;
                // A NULL output throws in Convert.ToInt32, which sends the call into the catch
                // block.
                TotalQuery = Convert.ToInt32(totalQuery);

                connection.Close();
                return ds;
            }
            catch (Exception ex)
            {
                strError = "Exception :" + ex.Message;
                _mSqlErrorMsg = "Exception :" + ex.Message;
                connection.Close();
                return null;
            }
        }

        /// <summary>
        /// SQL파라미터 변수에 값을 담아주는 함수
        /// model1 : 파라미터 변수가 Model값 형태로 있는 객체
        ///     주의 : 해당 객체에서 $를 붙이고 맨 앞으로 온다( 예: $status ).
        /// </summary>
        /// <param name="model1"></param>
        /// <returns></returns>
        public static List<SqlParameter> setProcParam(object model1, object model2 = null)
        {

            List<SqlParameter> para = new List<SqlParameter>();
            if (model1 != null)
            {
                foreach (PropertyInfo pi in model1.GetType().GetProperties())
                {
                    object oProperty = pi.GetValue(model1, null);
                    if (oProperty != null)
                        para.Add(new SqlParameter("@" + pi.Name, oProperty));
                }
            }
            if (model2 != null)
            {
                foreach (PropertyInfo pi in model2.GetType().GetProperties())
                {
                    object oProperty = pi.GetValue(model2, null);
                    if (oProperty != null)
                        para.Add(new SqlParameter("@" + pi.Name, oProperty));
                }
            }


            // Output parameters are always appended. If the model also has a TotalQuery or sVal
            // property with a value, the name is added twice.
            SqlParameter para_totalQuery = new SqlParameter("@TotalQuery", SqlDbType.Int);
            para_totalQuery.Direction = ParameterDirection.Output;
            SqlParameter para_sVal = new SqlParameter("@sVal", SqlDbType.VarChar, 200);
            para_sVal.Direction = ParameterDirection.Output;

            para.Add(para_totalQuery);
            para.Add(para_sVal);

            return para;
        }

        #region dataTable
        /// <summary>
        /// Instantantiate a given type using default constructor
        /// </summary>
        /// <param name="t">An object of the given type</param>
        /// <returns></returns>
        private static T GetNewObject<T>()
        {
            try
            {
                Type type = typeof(T);
                return (T)type.GetConstructor(new Type[] { }).Invoke(null);
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = "Exception :" + ex.Message;
                return default(T);
            }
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
                foreach (DataRow dr in dt.Rows)
                {
                    //create new class object
                    T item = GetNewObject<T>();
                    // Same construction rules as the MySQL version. A missing constructor turns
                    // the whole result into null.
                    Type type = item.GetType();
                    foreach (PropertyInfo pi in type.GetProperties())
                    {
                        string colName = pi.Name;
                        //excepted some property in class, not in table, Use try...catch or check col value first
                        if (dr.Table.Columns.IndexOf(colName) > -1)
                            if (dr[colName] != DBNull.Value)
                            {
                                Type currType = (pi.PropertyType.GetGenericArguments().Count() > 0) ? pi.PropertyType.GetGenericArguments()[0] : pi.PropertyType;
                                pi.SetValue(item, Convert.ChangeType(dr[colName], currType), null);
                            }
                    }
                    lst.Add(item);
                }
                return lst;
            }
            catch (Exception ex)
            {
                _mSqlErrorMsg = "Exception :" + ex.Message;
                return null;
            }
        }
         #endregion
    }
}
