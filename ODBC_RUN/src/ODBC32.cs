/*
 * Process entry point that hands the unchanged arguments, with 32, to ODBCEXE.ExeByParam.
 */

public static class ODBC32 {

   public static void Main(string[] args) {
        ODBCEXE.ExeByParam(32,args);
        return;
    }

}
