namespace UserCenter
{
    class RegisterTaskResult
    {
        public string Sn;
        public int ErrorCode;
        public string Message;
        public UserCenterModelV3.DeviceRegisterStatus StatusCode;

        public RegisterTaskResult(string sn, int errorCode, string message, UserCenterModelV3.DeviceRegisterStatus statusCode)
        {
            Sn = sn;
            ErrorCode = errorCode;
            Message = message;
            StatusCode = statusCode;
        }
    }
}
