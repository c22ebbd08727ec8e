using System.Threading.Tasks;

namespace UserCenter.Utils
{
    public static class ErrorCode
    {
        #region ERROR CODE

        /// <summary>
        /// check password faill
        /// AccountSettingViewModel.CheckPasswordAsync(async Task<(bool IsCheckPasswordSuccess, string Message)>)
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PASSWORD_01 = 0x400101;

        /// <summary>
        /// check password success, but change password faill
        /// AccountSettingViewModel.ChangePasswordAsync
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PASSWORD_02 = 0x400102;

        /// <summary>
        /// exception (CheckPasswordAsync and ChangePasswordAsync)
        /// AccountSettingViewModel.CheckPasswordAsync(async Task<(bool IsCheckPasswordSuccess, string Message)>)
        /// AccountSettingViewModel.ChangePasswordAsync
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PASSWORD_03 = 0x400103;

        /// <summary>
        /// update profile faill
        /// AccountSettingViewModel.SaveAsync
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PROFILE_01 = 0x400201;

        /// <summary>
        /// update profile faill(not update nickanem)
        /// AccountSettingViewModel.UpdateProfileAsync
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PROFILE_02 = 0x400202;

        /// <summary>
        /// exception (SaveAsync and UpdateProfileAsync)
        /// AccountSettingViewModel.SaveAsync
        /// AccountSettingViewModel.UpdateProfileAsync
        /// </summary>
        public const int ERROR_USERCENTER_EDIT_PROFILE_03 = 0x400203;

        /// <summary>
        /// get userinfo faill
        /// AccountSettingViewModel.GetUserInfoAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_01 = 0x400301;

        /// <summary>
        /// get userinfo do not return result(json contains error list)
        /// AccountSettingViewModel.GetUserInfoAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_02 = 0x400302;

        /// <summary>
        /// AccountSettingViewModel.GetUserInfoAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_03 = 0x400303;

        /// <summary>
        /// add email faill
        /// AccountSettingViewModel.AddUserEmailsAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_04 = 0x400304;

        /// <summary>
        /// add email do not return result(json contains error list)
        /// AccountSettingViewModel.AddUserEmailsAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_05 = 0x400305;

        /// <summary>
        /// AccountSettingViewModel.AddUserEmailsAsync
        /// </summary>
        public const int ERROR_USERCENTER_USER_INFO_06 = 0x400306;

        /// <summary>
        /// get product list return null
        /// YourProductViewModel.ShowMyProfiles
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_01 = 0x400401;

        /// <summary>
        /// product name is null or length is less than or equal to 0
        /// YourProductViewModel.GetProduct
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_02 = 0x400402;

        /// <summary>
        /// GetProduct return null
        /// YourProductViewModel.GetProduct
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_03 = 0x400403;

        /// <summary>
        /// register faill
        /// YourProductViewModel.RegisterProduct
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_04 = 0x400404;

        /// <summary>
        /// RegisterProduct return null
        /// YourProductViewModel.RegisterProduct
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_05 = 0x400405;

        /// <summary>
        /// Update Account Status return null
        /// YourProductViewModel.UpdateAccountStatus
        /// </summary>
        public const int ERROR_USERCENTER_PRODUCT_06 = 0x400406;

        /// <summary>
        /// product name is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingProductName
        /// </summary>
        public const int ERROR_USERCENTER_WEP_01 = 0x400501;

        /// <summary>
        /// update product name faill
        /// YourProductViewModel.ModifyingProductName
        /// </summary>
        public const int ERROR_USERCENTER_WEP_02 = 0x400502;

        /// <summary>
        /// product name is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingCategory
        /// </summary>
        public const int ERROR_USERCENTER_WEP_03 = 0x400503;

        /// <summary>
        /// category is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingCategory
        /// </summary>
        public const int ERROR_USERCENTER_WEP_04 = 0x400504;

        /// <summary>
        /// update category faill
        /// YourProductViewModel.ModifyingCategory
        /// </summary>
        public const int ERROR_USERCENTER_WEP_05 = 0x400505;

        /// <summary>
        /// product position is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingLocation
        /// </summary>
        public const int ERROR_USERCENTER_WEP_06 = 0x400506;

        /// <summary>
        /// product purchase date is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingPurchaseDate
        /// </summary>
        public const int ERROR_USERCENTER_WEP_07 = 0x400507;

        /// <summary>
        /// product MAC address is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingMacAddress
        /// </summary>
        public const int ERROR_USERCENTER_WEP_08 = 0x400508;

        /// <summary>
        /// MAC faill
        /// YourProductViewModel.ModifyingMacAddress
        /// </summary>
        public const int ERROR_USERCENTER_WEP_09 = 0x400509;

        /// <summary>
        /// product Serial Number/RMA is null or lenth is less than or equal to 0
        /// YourProductViewModel.ModifyingSerialNumber
        /// </summary>
        public const int ERROR_USERCENTER_WEP_10 = 0x40050A;

        /// <summary>
        /// update serial number faill
        /// YourProductViewModel.ModifyingSerialNumber
        /// </summary>
        public const int ERROR_USERCENTER_WEP_11 = 0x40050B;

        /// <summary>
        /// serial number/RMA return null
        /// YourProductViewModel.ModifyingSerialNumber
        /// </summary>
        public const int ERROR_USERCENTER_WEP_12 = 0x40050C;

        /// <summary>
        /// UpdateAccountStatus(Delete) faill
        /// YourProductViewModel.DeleteYourProduct
        /// </summary>
        public const int ERROR_USERCENTER_WEP_13 = 0x40050D;

        /// <summary>
        /// UpdateAccountStatus(Delete) return null
        /// YourProductViewModel.DeleteYourProduct
        /// </summary>
        public const int ERROR_USERCENTER_WEP_14 = 0x40050E;

        /// <summary>
        /// CheckBRIVERIAContact return null
        /// YourProductViewModel.SubmitProductForSR CheckBRIVERIAContact
        /// </summary>
        public const int ERROR_USERCENTER_WEP_15 = 0x40050F;

        /// <summary>
        /// GetSerialProductLine return null
        /// YourProductViewModel.SubmitProductForSR C_GetSerialProdLine
        /// </summary>
        public const int ERROR_USERCENTER_WEP_16 = 0x400510;

        /// <summary>
        /// RegisterSerialProductLine return null
        /// YourProductViewModel.SubmitProductForSR C_RegisterSerialProdLine
        /// </summary>
        public const int ERROR_USERCENTER_WEP_17 = 0x400511;
        #endregion

        #region LogERROR CODE
        /// <summary>
        /// Username Null or Empty.
        /// UserActivityLog.GetUserActivityLogListAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_01 = 0x500601;

        /// <summary>
        /// GetUsrActLogListAsync return null.
        /// UserActivityLog.GetUserActivityLogListAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_02 = 0x500602;

        /// <summary>
        /// exception
        /// UserActivityLog.GetUserActivityLogListAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_03 = 0x500603;

        /// <summary>
        /// JSON Format not correct.
        /// UserActivityLog.GetUserActivityLogListAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_04 = 0x500604;

        /// <summary>
        /// Username Null or Empty.
        /// UserActivityLog.GetUserActivityLogAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_05 = 0x500605;

        /// <summary>
        /// GetUsrActLogAsync return null.
        /// UserActivityLog.GetUserActivityLogAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_06 = 0x500606;

        /// <summary>
        /// exception
        /// UserActivityLog.GetUserActivityLogAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_07 = 0x500607;

        /// <summary>
        /// JSON Format not correct.
        /// UserActivityLog.GetUserActivityLogAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_08 = 0x500608;

        /// <summary>
        /// Check Password faill(password or email is invalid).
        /// UserActivityLog.GetUserActivityLogAsync
        /// </summary>
        public const int ERROR_USERCENTER_LOG_09 = 0x500609;
        #endregion
    }
}
