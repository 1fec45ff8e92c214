namespace MeldeVel
{
   public class MeldeVel_log
    {
       /// <summary>
       /// Every entry is passed to the shared logger under the fixed source name "MeldeVel_log".
       /// </summary>
       public static void WriteLog(string strLogTxt)
       {
           XiaoXin.Common.Log.WriteLog("MeldeVel_log", strLogTxt);
       }
    }
}
