/*
 * Set runs the stored procedure named by an eSP value through DbMsSQL.mProcDT, which sends each
 * non-null property of item as an @-prefixed parameter, and reduces the outcome to 1 for success
 * or 0 for failure.
 */
using System;
using System.Data;
using WelvoRo.LIB;
using WelvoRo.ENTITIES;

namespace WelvoRo.LIB
{
    public static class DXProc
    {
        //------------big sp
        public static int Set<T>(eSP esp, T item)
        {
            try
            {
                Nullable<int> TotalQuery = 0;
                string strError = string.Empty;
                Common oCommon = new Common();
                DataTable dt = DbMsSQL.mProcDT(esp, item, oCommon, ref strError, ref TotalQuery);

                // strError holds either the procedure's @sVal output or an exception message from
                // mProcDS, so any non-empty text is logged and counts as failure.
                if (strError != "")
                {
                    DXMainWindow.lp_errorlog.Write("프로시져 SET ERROR: " + strError);
                    return 0;
                }
                else
                {                    
                    return 1;
                }
            }
            catch (Exception e)
            {
                DXMainWindow.lp_errorlog.Write("프로시져 EXCEPTION: " + e.Message);
                return 0;
            }
        }


    } //end class

}
