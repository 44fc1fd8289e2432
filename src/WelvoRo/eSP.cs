/// <summary>
/// Each member name becomes the stored procedure name that DbMsSQL.mProcDS runs.
/// </summary>
public enum eSP
{
    COUNT_SET = 0,
    COUNT_SET3 = 1,
}
