/*
 * Bundles one device-registration outcome: serial number, numeric error code, message and status,
 * all set by the constructor into public fields.
 */
namespace UserCenter
{
    class RegisterTaskResult
    {
        public string Sn;
        public int ErrorCode;
        public string Message;
        public UserCenterPluginModel.DeviceRegisterStatus StatusCode;

        public RegisterTaskResult(string sn, int errorCode, string message, UserCenterPluginModel.DeviceRegisterStatus statusCode)
        {
            Sn = sn;
            ErrorCode = errorCode;
            Message = message;
            StatusCode = statusCode;
        }
    }
}
