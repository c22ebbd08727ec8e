namespace UserCenter.Defines
{
    public static class UserCenterDefines
    {
        /// <summary>
        /// Bits of UserCenterPluginModel.PluginStatus. Each of the four sync steps is one bit, and the bit
        /// above it (status &lt;&lt; 1) says the step has just changed and is not handled yet; the same
        /// numbers as UserCenterPluginStatus. OwnCheckDone replaces them all once both the local and the
        /// online ownership checks are done: the plug-in then runs on its final data.
        /// </summary>
        public static class PluginStatusDefines
        {
            public const int Unknown = 0;
            public const int Device = 0x1;          // the profile kept on this device is loaded
            public const int ASR = 0x4;             // the profile is synced with the account service
            public const int LocalReg = 0x10;       // the products kept on this device are loaded, local device ownership set
            public const int DetectOwn = 0x40;      // the products are synced online, local device ownership detected
            public const int OwnCheckDone = 0x400;  // both ownership checks done
        }
    }
}
