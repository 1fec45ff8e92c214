namespace MeldeVel.Lianxiren
{
    //列表中项高度
    public class CONSTSIZE
    {
        //最近聊天项高度
        public static int RECENT_HEIGHT = 58;
    }
}
