/*
 * Process entry point that hands the unchanged arguments, with 64, to ODBCEXE.ExeByParam.
 */

public static class ODBC64 {

   public static void Main(string[] args) {
        ODBCEXE.ExeByParam(64,args);
        return;
    }

}
