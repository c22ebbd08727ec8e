/*
 * Defines integer status codes for the plugin's lifecycle and sync states. Apart from Loaded,
 * which is 0, each value is a distinct single bit from 0x1 to 0x1000. Several codes can therefore
 * be combined with bitwise OR and tested with AND, though Loaded cannot be detected that way.
 */
namespace UserCenter
{
    public static class UserCenterPluginStatus
    {
        public const int Loaded = 0;    //初始化
        public const int Starting = 0x100;  //開始執行
        public const int LoginStatusChanged = 0x200;    //登入成功/登出

        public const int LocalProfileSynced = 0x1;  //本機資訊同步(帳戶改為登入成功時便更新)
        public const int LocalProfileSyncedChanged = 0x2;  //本機資訊同步更新，大量同步或修改後確認
        public const int ProfileSynced = 0x4;     //線上資訊同步
        public const int ProfileSyncedChanged = 0x8;    //線上資訊同步更新

        public const int LocalProductsSynced = 0x10;    //本機保固確認(帳戶改為登入成功便更新)
        public const int LocalProductsSyncedChanged = 0x20; //本機保固確認更新
        public const int ProductsSynced = 0x40;    //線上保固確認
        public const int ProductsSyncedChanged = 0x80;  //線上保固確認更新

        public const int Running = 0x400;   //正式執行
        public const int Closing = 0x800;   //正準備關閉
        public const int Closed = 0x1000;   //關閉
    }
}
