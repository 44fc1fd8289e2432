/*
 * Property bags: DXProc.Set passes a fresh Common as the second parameter model to DbMsSQL, and
 * PCOUNT holds the fields of one counter record.
 */
using System;

namespace WelvoRo.ENTITIES
{
    class Common
    {

        /// <summary>
        /// Stays null on a fresh Common, so setProcParam adds no input parameter for it.
        /// </summary>
        public string TotalQuery { get; set; }

        public string sVal { get; set; }

    }



    public class PCOUNT
    {
        public int REC_NO { get; set; }
        public string Q78IP { get; set; }
        public string REC_DATE { get; set; }
        public string MAC_CODE { get; set; }
        public int LAMP_G { get; set; }
        public int LAMP_Y { get; set; }
        public int LAMP_R { get; set; }
        public TimeSpan CYCLE_TIME { get; set; }
        public int ITEM_COUNT { get; set; }
        public int TOTAL_COUNT { get; set; }
        public int CONFIRM_NO { get; set; }
    }
}
