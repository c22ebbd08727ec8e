/*
 * Maps symbolic constants to the string-table keys used by the account-centre screens, loads one
 * WPF string table per language, and serves texts from it. GetStringResourceDictionary turns a
 * language code into a relative pack URI and loads the matching XAML table. SetLanguageDictionary
 * can pass the table's values through a preprocessor, then stores the table in the static
 * currentLangDict, which GetCurrentLanguageDictionary and GetDynamicMember read. If GetDynamicMember
 * runs before any table has been set, it loads the English table itself. ModifyAppName is a
 * separate text step that swaps app-name placeholders for plain or Chinese names, adding direction
 * marks for right-to-left layouts when asked.
 */
using System;
using System.Collections;
using System.Windows;

namespace UserCenter.Utils
{
    /// <summary>
    /// 語言 Manager
    /// 共同介面抽象化
    /// </summary>
    public class LanguageManager
    {
        /// <summary>
        /// Shared table that every lookup reads. It starts as an empty ResourceDictionary rather
        /// than null, so Count and Contains can be called before any language is chosen.
        /// SetLanguageDictionary replaces the whole instance rather than merging into it, so keys
        /// from a previous language never linger. GetDynamicMember swaps in English while the table
        /// is still empty. Because the field is static, one language applies to the whole process
        /// at a time.
        /// </summary>
        private static ResourceDictionary currentLangDict = new ResourceDictionary();

        #region Key Name 定義

        /// <summary>
        /// Common - 視窗彈框 - 正向按鈕
        /// </summary>
        public const string TEXT_CENTER_POPUP_CONFIRM = "PostiveButtonContent";

        /// <summary>
        /// Common - 視窗彈框 - 負向按鈕
        /// </summary>
        public const string TEXT_CENTER_POPUP_CANCEL = "CenterPopupCancel";

        /// <summary>
        /// Login - Message - 服務請求中
        /// </summary>
        public const string TEXT_LOADING = "Loading";

        /// <summary>
        /// Common - Message - 服務無反應
        /// </summary>
        public const string TEXT_SERVER_NO_RESPONSE = "ServerNoResponse";

        /// <summary>
        /// Common - 刷新
        /// </summary>
        public const string TEXT_GENERAL_REFRESH = "GeneralRefresh";

        /// <summary>
        /// Common - TryAgain
        /// </summary>
        public const string TEXT_GENERAL_TRY_AGAIN = "GeneralTryAgain";

        /// <summary>
        /// Common - Error - EMail格式錯誤
        /// </summary>
        public const string TEXT_ERROR_EMAIL_FORMAT_ERROR = "ErrorEMailFormat";

        /// <summary>
        /// Login - Message - 帳號密碼更改且未重新登入
        /// </summary>
        public const string TEXT_RELOGIN_MESSAGE = "ReLoginMessage";

        /// <summary>
        /// Common - 返回
        /// </summary>
        public const string TEXT_GENERAL_BACK = "GeneralBack";

        /// <summary>
        /// Common - 關閉
        /// </summary>
        public const string TEXT_GENERAL_CLOSE = "GeneralClose";

        /// <summary>
        /// Common - MyBRIVERIA
        /// </summary>
        public const string TEXT_GENERAL_APPNAME = "GeneralMyBRIVERIAAppName";

        /// <summary>
        /// Key for the Chinese form of the main app name. Like every constant here, the string
        /// value is what GetDynamicMember looks up, so it must match a key in the loaded string
        /// tables exactly. These are const fields, so their values are compiled into every caller,
        /// and changing a value means rebuilding the code that uses it.
        /// </summary>
        public const string TEXT_GENERAL_APPNAME_CN = "GeneralMyBRIVERIAAppCnName";

        /// <summary>
        /// Common - GlideX
        /// </summary>
        public const string TEXT_GENERAL_GLIDEX_APPNAME = "GeneralGlideXAppName";

        /// <summary>
        /// Common - GlideX
        /// </summary>
        public const string TEXT_GENERAL_GLIDEX_APPNAME_CN = "GeneralGlideXAppCnName";

        /// <summary>
        /// Common - Link To MyBRIVERIA
        /// </summary>
        public const string TEXT_GENERAL_LINK_APPNAME = "GeneralLinkAppName";

        /// <summary>
        /// Common - Link To MyBRIVERIA
        /// </summary>
        public const string TEXT_GENERAL_LINK_APPNAME_CN = "GeneralLinkAppCnName";

        /// <summary>
        /// Account Center - Title - 顯示 BRIVERIA
        /// </summary>
        public const string TEXT_CENTER_TITLE = "CenterTitle";

        /// <summary>
        /// Account Center - Title - 修改密碼
        /// </summary>
        public const string TEXT_CENTER_CHANGE_PASSWORD = "CenterChangePassword";

        /// <summary>
        /// Account Center - Title - 編輯個人資料
        /// </summary>
        public const string TEXT_CENTER_EDIT_PROFILE = "CenterEditProfile";

        /// <summary>
        /// Account Center - Title - 登出
        /// </summary>
        public const string TEXT_CENTER_LOGOUT = "CenterLogout";

        /// <summary>
        /// Account Center - Title - 登出確認
        /// </summary>
        public const string TEXT_CENTER_LOGOUT_CONFIRM = "CenterLogoutConfirm";

        /// <summary>
        /// Account Center - Title - 產品清單
        /// </summary>
        public const string TEXT_CENTER_MY_PRODUCT = "CenterMyProduct";

        /// <summary>
        /// Account Center - Title - 全部
        /// </summary>
        public const string TEXT_CENTER_MY_PRODUCT_ALL = "CenterMyProductAll";

        /// <summary>
        /// Account Center - Title - 加入產品
        /// </summary>
        public const string TEXT_CENTER_MY_PRODUCT_ADD = "CenterMyProductAdd";

        /// <summary>
        /// Account Center - Title - Notice
        /// </summary>
        public const string TEXT_CENTER_CONTACT_HISTORY = "CenterContactHistory";

        /// <summary>
        /// Account Center - Title - Notice
        /// </summary>
        public const string TEXT_CENTER_NO_CONTACTS = "CenterNoContacts";

        /// <summary>
        /// The constant's name says MANAGER, but the key value is CenterManageAccount. Lookups go
        /// by the value, so search the string tables for CenterManageAccount, not for the
        /// constant's name.
        /// </summary>
        public const string TEXT_CENTER_MANAGER_ACCOUNT = "CenterManageAccount";

        /// <summary>
        /// Account Center - Dialog - 設定照片來源
        /// </summary>
        public const string TEXT_EDIT_AVATAR_TITLE = "EditAvatarDialogTitle";

        /// <summary>
        /// Account Center - Dialog - 編輯
        /// </summary>
        public const string TEXT_EDIT_AVATAR_EDIT = "EditAvatarEdit";

        /// <summary>
        /// Account Center - Dialog - 照片上傳失敗
        /// </summary>
        public const string TEXT_EDIT_AVATAR_FAIL_TITLE = "EditAvatarFailTitle";

        /// <summary>
        /// Account Center - Dialog - 格式不符
        /// </summary>
        public const string TEXT_EDIT_AVATAR_FAIL_FORMAT = "EditAvatarFailFormat";

        /// <summary>
        /// Account Center - Dialog - 格式描述
        /// </summary>
        public const string TEXT_EDIT_AVATAR_FORMAT_DESC = "EditAvatarFormatDesc";

        /// <summary>
        /// Account Center - Dialog - 上傳
        /// </summary>
        public const string TEXT_EDIT_AVATAR_UPLOAD = "EditAvatarUpload";

        /// <summary>
        /// Account Center - Title - 產品註冊
        /// </summary>
        public const string TEXT_REGISTER_TITLE = "RegisterTitle";

        /// <summary>
        /// Account Center - 產品序號
        /// </summary>
        public const string TEXT_REGISTER_PRODUCT_SN = "RegisterProductSn";

        /// <summary>
        /// Account Center - 尋找產品序號
        /// </summary>
        public const string TEXT_REGISTER_FIND_SN = "RegisterFindSn";

        /// <summary>
        /// Account Center - 註冊送出
        /// </summary>
        public const string TEXT_REGISTER_SEND = "RegisterSend";

        /// <summary>
        /// Account Center - 註冊成功訊息
        /// </summary>
        public const string TEXT_REGISTER_ERROR_REGISTER_SUCCESS = "RegisterErrorSuccess";

        /// <summary>
        /// Account Center - 註冊成功訊息
        /// </summary>
        public const string TEXT_REGISTER_ERROR_REGISTER_SUCCESS_ADP = "RegisterErrorSuccessAdp";

        /// <summary>
        /// Account Center - 註冊成功訊息 - BRIVERIA ADP
        /// </summary>
        public const string TEXT_BRIVERIA_ADP = "BriveriaAdp";

        /// <summary>
        /// Account Center - 註冊結果訊息 - 必須輸入序號
        /// </summary>
        public const string TEXT_REGISTER_ERROR_EMPTY_SN = "RegisterErrorEmptySn";

        /// <summary>
        /// Account Center - 註冊結果訊息 - 產品已被註冊
        /// </summary>
        public const string TEXT_REGISTER_ERROR_ALREADY_REGISTERED = "RegisterErrorRegisted";

        /// <summary>
        /// Account Center - 註冊結果訊息 - 序號無效
        /// </summary>
        public const string TEXT_REGISTER_ERROR_INVALID_SN = "RegisterErrorInvalidSn";

        /// <summary>
        /// Account Center - 註冊結果訊息 -
        /// </summary>
        public const string TEXT_REGISTER_ERROR_GENERAL = "RegisterErrorGeneral";

        /// <summary>
        /// Account Center - 個人資料標題
        /// </summary>
        public const string TEXT_PROFILE_TITLE = "ProfileTitle";

        /// <summary>
        /// Account Center - 個人資料 - 基本資料
        /// </summary>
        public const string TEXT_PROFILE_GENERAL_INFORMATION = "ProfileGeneralInformation";

        /// <summary>
        /// Account Center - 姓
        /// </summary>
        public const string TEXT_PROFILE_LAST_NAME = "ProfileLastName";

        /// <summary>
        /// Account Center - 名
        /// </summary>
        public const string TEXT_PROFILE_FIRST_NAME = "ProfileFirstName";

        /// <summary>
        /// Account Center - 暱稱
        /// </summary>
        public const string TEXT_PROFILE_NICK_NAME = "ProfileNickName";

        /// <summary>
        /// Account Center - 性別
        /// </summary>
        public const string TEXT_PROFILE_GENDER = "ProfileGender";

        /// <summary>
        /// Account Center - 男性
        /// </summary>
        public const string TEXT_PROFILE_GENDER_MALE = "ProfileGenderMale";

        /// <summary>
        /// Account Center - 女性
        /// </summary>
        public const string TEXT_PROFILE_GENDER_FEMALE = "ProfileGenderFeMale";

        /// <summary>
        /// Account Center - 出生年月日
        /// </summary>
        public const string TEXT_PROFILE_BIRTHDAY = "ProfileBirthday";

        /// <summary>
        /// Account Center - 請選擇日期
        /// </summary>
        public const string TEXT_PROFILE_SELECT_DATE = "ProfileSelectDate";

        /// <summary>
        /// Account Center - 聯繫方式
        /// </summary>
        public const string TEXT_PROFILE_CONTACT_INFORMATION = "ProfileContactInformation";

        /// <summary>
        /// Account Center - 地區
        /// </summary>
        public const string TEXT_PROFILE_REGION = "ProfileRegion";

        /// <summary>
        /// Account Center - 州
        /// </summary>
        public const string TEXT_PROFILE_STATE = "ProfileState";

        /// <summary>
        /// Account Center - 市
        /// </summary>
        public const string TEXT_PROFILE_CITY = "ProfileCity";

        /// <summary>
        /// Account Center - 郵遞區號
        /// </summary>
        public const string TEXT_PROFILE_POSTAL_CODE = "ProfilePostalCode";

        /// <summary>
        /// Account Center - 街道地址
        /// </summary>
        public const string TEXT_PROFILE_ADDRESS = "ProfileAddress";

        /// <summary>
        /// Account Center - 電話號碼
        /// </summary>
        public const string TEXT_PROFILE_PHONE = "ProfilePhone";

        /// <summary>
        /// Account Center - 學歷
        /// </summary>
        public const string TEXT_PROFILE_EDUCATION = "ProfileEducation";

        /// <summary>
        /// Account Center - 職業
        /// </summary>
        public const string TEXT_PROFILE_PROFESSION = "ProfileProfession";

        /// <summary>
        /// Account Center - 取消
        /// </summary>
        public const string TEXT_PROFILE_CANCEL = "ProfileCancel";

        /// <summary>
        /// Account Center - 送出
        /// </summary>
        public const string TEXT_PROFILE_SEND = "ProfileSend";

        /// <summary>
        /// Account Center - 修改成功
        /// </summary>
        public const string TEXT_PRIFILE_ERROR_SUCCESS = "ProfileErrorSuccess";

        /// <summary>
        /// Account Center - 詢問確認訊息
        /// </summary>
        public const string TEXT_PROFILE_CONFIRM_MESSAGE = "ProfileConfirmMessage";

        /// <summary>
        /// Account Center - MyProduct - Adobe Promotion
        /// </summary>
        public const string TEXT_PROFILE_ADOBE_REDEEM_NOW = "AdobeRedemptNow";

        /// <summary>
        /// Account Center - MyProduct - Adobe Promotion
        /// </summary>
        public const string TEXT_PROFIEL_ADOBE_REDEMPTION_MESSAGE = "AdobeRedemptionMessage";

        /// <summary>
        /// Account Center - MyProduct - Adobe Promotion
        /// </summary>
        public const string TEXT_PROFILE_ADOBE_REDEMPTION_DIALOG_MESSAGE = "AdobeRedemptDialogMessage";

        /// <summary>
        /// Account Center - 編輯個人資料 - 清除生日
        /// </summary>
        public const string TEXT_PROFILE_BIRTHDAY_CLEAR = "EditProfileBirthdayClear";

        /// <summary>
        /// Account Center - 更改密碼的標題
        /// </summary>
        public const string TEXT_PASSWORD_TITLE = "PasswordTitle";

        /// <summary>
        /// Account Center - 原本密碼
        /// </summary>
        public const string TEXT_PASSWORD_ORIGINAL_PASSWORD = "PasswordOriginalPassword";

        /// <summary>
        /// Account Center - 新密碼
        /// </summary>
        public const string TEXT_PASSWORD_NEW_PASSWORD = "PasswordNewPassword";

        /// <summary>
        /// Account Center - 確認密碼
        /// </summary>
        public const string TEXT_PASSWORD_CONFIRM_PASSWORD = "PasswordConfirmPassword";

        /// <summary>
        /// Account Center - Button - 取消按鈕
        /// </summary>
        public const string TEXT_PASSWORD_CANCEL = "PasswordCancel";

        /// <summary>
        /// Account Center - Button - 送出按鈕
        /// </summary>
        public const string TEXT_PASSWORD_SEND = "PasswordSend";

        /// <summary>
        /// Account Center - 密碼修改成功
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_SUCCESS = "PasswordErrorSuccess";

        /// <summary>
        /// Account Center - 密碼修改成功 - reLogin
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_SUCCESS_RELOGIN = "ChangePasswordSuccessReLogin";

        /// <summary>
        /// Account Center - 密碼修改結果訊息 - 欄位輸入不完整
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_INCOMPLETE = "PasswordErrorIncomplete";

        /// <summary>
        /// Account Center - 密碼修改結果訊息 - 長度不足
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_TOO_SHORT = "PasswordErrorTooShot";

        /// <summary>
        /// Account Center - 密碼修改結果訊息 - 兩次密碼不一致
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_MISMATCH = "PasswordErrorMismatch";

        /// <summary>
        /// Account Center - 密碼修改結果訊息 - 目前密碼輸入錯誤
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_CURRENT_PASSWORD = "PasswordErrorCurrentPassword";

        /// <summary>
        /// Account Center - 密碼修改結果訊息
        /// </summary>
        public const string TEXT_PASSWORD_ERROR_GENERAL = "PasswordErrorGeneral";

        #region Warranty

        /// <summary>
        /// Account Center - 保固
        /// </summary>
        public const string TEXT_WARRANTY_TITLE = "WarrantyTitle";

        /// <summary>
        /// Account Center - 產品資訊
        /// </summary>
        public const string TEXT_WARRANTY_PRODUCT_TITLE = "WarrantyProductTitle";

        /// <summary>
        /// Account Center - 產品類型
        /// </summary>
        public const string TEXT_WARRANTY_PRODUCT_TYPE = "WarrantyProductType";

        /// <summary>
        /// Account Center - 產品序號
        /// </summary>
        public const string TEXT_WARRANTY_PRODUCT_SN = "WarrantyProductSn";

        /// <summary>
        /// Account Center - 註冊日期
        /// </summary>
        public const string TEXT_WARRANTY_PRODUCT_REGISTER_DATE = "WarrantyProductRegisterDate";

        /// <summary>
        /// Account Center - 保固期限
        /// </summary>
        public const string TEXT_WARRANTY_WARRANTY_END_DATE = "WarrantyWarrantyEndDate";

        /// <summary>
        /// Account Center - 旗艦保修
        /// </summary>
        public const string TEXT_WARRANTY_BRIVERIA_PREMIUM_CARE = "WarrantyBriveriaPremiumCare";

        /// <summary>
        /// Account Center - 啟用日期
        /// </summary>
        public const string TEXT_WARRANTY_ACTIVE_DATE = "WarrantyPurchaseDateTitle";

        /// <summary>
        /// Account Center - 保固服務方案編號
        /// </summary>
        public const string TEXT_WARRANTY_CONTRACT_NUMBER = "WarrantyContractNo";

        /// <summary>
        /// Account Center - 保固服務方案名稱
        /// </summary>
        public const string TEXT_WARRANTY_CONTRACT_NAME = "WarrantyContractName";

        /// <summary>
        /// Account Center - 保固服務方案名稱
        /// </summary>
        public const string TEXT_WARRANTY_CONTRACT_NAME_DEFAULT = "WarrantyContractNameDefault";

        /// <summary>
        /// Account Center - 延長服物已下單
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_MESSAGE = "WarrantySuccessMessage";

        /// <summary>
        /// Account Center - 延長服物已下單
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_MESSAGE_CN = "WarrantySuccessMessageCn";

        /// <summary>
        /// First part of the warranty success text. This key and its Cn partner below are separate
        /// keys, and GetDynamicMember never switches between them by itself; the caller asks for
        /// one or the other.
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_MESSAGE1 = "WarrantySuccessMessage1";

        /// <summary>
        /// Chinese-market counterpart of WarrantySuccessMessage1. Nothing in this class selects it
        /// automatically; the choice between the two keys is made by whoever calls
        /// GetDynamicMember.
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_MESSAGE1_CN = "WarrantySuccessMessage1Cn";

        /// <summary>
        /// Second part of the warranty success text. Unlike message 1, it has no Cn variant among
        /// these keys, so the same key is requested whatever the market.
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_MESSAGE2 = "WarrantySuccessMessage2";

        /// <summary>
        /// Key for the warranty success button label. If a language table lacks it,
        /// GetDynamicMember logs the key and returns an empty string rather than throwing, so the
        /// button shows blank text.
        /// </summary>
        public const string TEXT_WARRANTY_SUCCESS_BUTTON = "WarrantySuccessButton";

        /// <summary>
        /// Account Center - 延長保固
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY = "WarrantyWarranty";

        /// <summary>
        /// Account Center - 不符合延長保固條件之原因 - 一般原因
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_REASON_GENERAL = "WarrantyErrorReasonGeneral";

        /// <summary>
        /// Account Center - 不符合延長保固條件之原因 - 不允許延長的國家
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_REASON_NOT_ALLOW_COUNTRY = "WarrantyErrorReasonNotAllowCountry";

        /// <summary>
        /// Account Center - 不符合延長保固條件之原因 - 原始保固到期
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_REASON_EXPIERED = "WarrantyErrorReasonExpired";

        /// <summary>
        /// Account Center - 不符合延長保固條件之原因 - 產品銷售地與製造地不同
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_REASON_COUNTRY_NOT_MATCH = "WarrantyErrorReasonCountryNotMatch";

        /// <summary>
        /// Account Center - 不符合延長保固條件之原因 - 產品系列不符合
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_REASON_PRODUCT_LINE = "WarrantyErrorReasonProductLine";

        /// <summary>
        /// Account Center - 延保圖釘清單判別標題
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_LIST_TITLE = "WarrantyWarrantyListTitle";

        /// <summary>
        /// Account Center - 延長保固須知
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_TITLE = "WarrantyWarrantyNoticeTitle";

        /// <summary>
        /// Account Center - 1. 購買延保後，保固服務具體內容的詳細列表請參考此網頁：
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_1 = "WarrantyWarrantyNotice1";

        /// <summary>
        /// Account Center - 2. 購買的延長保固開始日期為您原始保固的結束日。
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_2 = "WarrantyWarrantyNotice2";

        /// <summary>
        /// Account Center - 3. 購買的旗艦防護不可合併保固期，只能購買一張服務框用以保固一項產品。
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_3 = "WarrantyWarrantyNotice3";

        /// <summary>
        /// Account Center - 4. 成功購買延長保固後，可於下個登入週期查看延保內容，並於我的產品清單時查看到原始保固日期與延長保固日期。
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_4 = "WarrantyWarrantyNotice4";

        /// <summary>
        /// Chinese-market variant of notice item 4. The plain key and the Cn key are distinct
        /// entries, and the caller decides which of the two to request.
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_4_CN = "WarrantyWarrantyNotice4Cn";

        /// <summary>
        /// Account Center - 5. 請留意，後續將不會另行通知客戶原始保固到期事宜，如有需求請儘快進行購買。
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_NOTICE_5 = "WarrantyWarrantyNotice5";

        /// <summary>
        /// Account Center - 已閱讀並接受以上須知
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_AGREE = "WarrantyWarrantyAgree";

        /// <summary>
        /// Account Center - 中文延長服務須知
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_CN_NOTICE = "WarrantyCNNotice";

        /// <summary>
        /// Account Center - 我已閱讀延長服務須知並同意上述內容。
        /// </summary>
        public const string TEXT_WARRANTY_EXTENDED_WARRANTY_MM_AGREE = "WarrantyWarrantyMMAgree";

        /// <summary>
        /// Account Center - 聯繫人資訊
        /// </summary>
        public const string TEXT_WARRANTY_BASE_INFO = "WarrantyBaseInfo";

        /// <summary>
        /// Account Center - 資料說明 - 標題
        /// </summary>
        public const string TEXT_WARRANTY_USER_INFO_DESCRIPTION_TITLE = "WarrantyUserInfoDescriptioinTitle";

        /// <summary>
        /// Account Center - 資料說明 - 內容
        /// </summary>
        public const string TEXT_WARRANTY_USER_INFO_DESCRIPTION_CONTENT = "WarrantyUserInfoDescriptioinContent";

        /// <summary>
        /// Account Center - 聯繫人資訊 - 名
        /// </summary>
        public const string TEXT_WARRANTY_FIRST_NAME = "WarrantyFirstName";

        /// <summary>
        /// Account Center - 聯繫人資訊 - 姓
        /// </summary>
        public const string TEXT_WARRANTY_LAST_NAME = "WarrantyLastName";

        /// <summary>
        /// Account Center - 聯繫人資訊 - EMail
        /// </summary>
        public const string TEXT_WARRANTY_EMAIL = "WarrantyEMail";

        /// <summary>
        /// Account Center - 聯繫人資訊 - 電話號碼
        /// </summary>
        public const string TEXT_WARRANTY_PHONE = "WarrantyPhone";

        /// <summary>
        /// Account Center - 付款人
        /// </summary>
        public const string TEXT_WARRANTY_PAYER = "WarrantyPayer";

        /// <summary>
        /// Account Center - 付款人 - 名
        /// </summary>
        public const string TEXT_WARRANTY_PAYER_FIRST_NAME = "WarrantyPayerFirstName";

        /// <summary>
        /// Account Center - 付款人 - 姓
        /// </summary>
        public const string TEXT_WARRANTY_PAYER_LAST_NAME = "WarrantyPayerLastName";

        /// <summary>
        /// Account Center - 同聯繫人資料資訊
        /// </summary>
        public const string TEXT_WARRANTY_SAME_WITH_FORMER = "WarrantySameWithFormer";

        /// <summary>
        /// Account Center - 地區
        /// </summary>
        public const string TEXT_WARRANTY_REGION = "WarrantyRegion";

        /// <summary>
        /// Account Center - 州
        /// </summary>
        public const string TEXT_WARRANTY_STATE = "WarrantyState";

        /// <summary>
        /// Account Center - 州 - 格式錯誤
        /// </summary>
        public const string TEXT_WARRANTY_STATE_INVALID = "WarrantyStateErrorInvalid";

        /// <summary>
        /// Account Center - 市
        /// </summary>
        public const string TEXT_WARRANTY_CITY = "WarrantyCity";

        /// <summary>
        /// Account Center - 市 - 格式錯誤
        /// </summary>
        public const string TEXT_WARRANTY_CITY_INVALID = "WarrantyCityErrorInvalid";

        /// <summary>
        /// Account Center - 郵遞區號
        /// </summary>
        public const string TEXT_WARRANTY_POSTAL_CODE = "WarrantyPostalCode";

        /// <summary>
        /// Account Center - 郵遞區號 - 格式錯誤
        /// </summary>
        public const string TEXT_WARRANTY_POSTAL_CODE_INVALID = "WarrantyPostalCodeErrorInvalid";

        /// <summary>
        /// Account Center - 街道地址
        /// </summary>
        public const string TEXT_WARRANTY_ADDRESS = "WarrantyAddress";

        /// <summary>
        /// Account Center - 折扣碼
        /// </summary>
        public const string TEXT_WARRANTY_PROMOTE_CODE_PLACEHOLDER = "WarrantyPromoteCodePlaceHolder";

        /// <summary>
        /// Account Center - 折扣碼 - 可用
        /// </summary>
        public const string TEXT_WARRANTY_PROMOTE_CODE_VALID = "WarrantyPromoteCodeValid";

        /// <summary>
        /// Account Center - 折扣碼 - 不可用
        /// </summary>
        public const string TEXT_WARRANTY_PROMOTE_CODE_INVALID = "WarrantyPromoteCodeInvalid";

        /// <summary>
        /// Account Center - 更換折扣碼
        /// </summary>
        public const string TEXT_WARRANTY_PROMOTE_CODE_EXCHANGE = "WarrantyPromoteCodeExchange";

        /// <summary>
        /// Account Center - 優惠金額
        /// </summary>
        public const string TEXT_WARRANTY_DISCOUNT = "WarrantyDiscount";

        /// <summary>
        /// Account Center - 稅金
        /// </summary>
        public const string TEXT_WARRANTY_TAX = "WarrantyTax";

        /// <summary>
        /// Account Center - 金額統計
        /// </summary>
        public const string TEXT_WARRANTY_TOTAL_PRICE = "WarrantyTotalPrice";

        /// <summary>
        /// Account Center - 送出
        /// </summary>
        public const string TEXT_WARRANTY_SEND = "WarrantySend";

        /// <summary>
        /// Account Center - 查看稅金
        /// </summary>
        public const string TEXT_WARRANTY_CHECK_TAX = "WarrantyCheckTax";

        /// <summary>
        /// Account Center - 支付失敗
        /// </summary>
        public const string TEXT_WARRANTY_PURCHASE_FAIL_GENERAL = "WarrantyPurchaseFailGeneral";

        /// <summary>
        /// Account Center - 確認保固到期日
        /// </summary>
        public const string TEXT_WARRANTY_ENDDATE_ALERT = "WarrantyEndDateAlert";

        /// <summary>
        /// Account Center - 保固資訊
        /// </summary>
        public const string TEXT_WARRANTY_HAS_WARRANTY_TITLE = "WarrantyHasWarrantyTitle";

        /// <summary>
        /// Account Center - 購買保固
        /// </summary>
        public const string TEXT_WARRANTY_PURCHASE_WARRANTY_TITLE = "WarrantyPurchaseWarrantyTitle";

        /// <summary>
        /// Account Center - 延長保固
        /// </summary>
        public const string TEXT_WARRANTY_EXTENSION = "WarrantyExtension";

        /// <summary>
        /// Account Center - 升級保固
        /// </summary>
        public const string TEXT_WARRANTY_UPGRADE = "WarrantyUpgrade";

        /// <summary>
        /// Account Center - 保固 - 發票資訊
        /// </summary>
        public const string TEXT_WARRANTY_VAT_HEADER = "WarrantyVATHeader";

        /// <summary>
        /// Account Center - 保固 - 發票資訊 - 公司名稱
        /// </summary>
        public const string TEXT_WARRANTY_VAT_COMPANY_HEADER = "WarrantyVATCompanyHeader";

        /// <summary>
        /// Account Center - 保固 - 發票資訊 - 納稅號碼(統一編號)
        /// </summary>
        public const string TEXT_WARRANTY_VAT_NUMBER_HEADER = "WarrantyVATNumberHeader";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文字
        /// </summary>
        public const string TEXT_WARRANTY_SC_TITLE = "WarrantySCTitle";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 立即申辦 - 文字
        /// </summary>
        public const string TEXT_WARRANTY_SC_PLEASE_WIRE = "WarrantySCPleaseWire";

        /// <summary>
        /// Account Center - 保固 - 下單 - 支付按鈕文字
        /// </summary>
        public const string TEXT_WARRANTY_SC_PAY_NOW = "WarrantySCPayNow";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(1)
        /// </summary>
        public const string TEXT_WARRANTY_SC_DIALOG_WAIT1 = "WarrantySCDialogWait1";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(2)
        /// </summary>
        public const string TEXT_WARRANTY_SC_DIALOG_WAIT2 = "WarrantySCDialogWait2";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(3)
        /// </summary>
        public const string TEXT_WARRANTY_SC_DIALOG_PAY_PREVIOUS_ORDER = "WarrantySCDialogPayPreviousOrder";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(4)
        /// </summary>
        public const string TEXT_WARRANTY_SC_DIALOG_PAY_NEW_ORDER = "WarrantySCDialogPayNewOrder";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(6)
        /// </summary>
        public const string TEXT_WARRANTY_SC_NAME = "WarrantySCName";

        /// <summary>
        /// Account Center - 保固 - 識別系統 - 提示文案(7)
        /// </summary>
        public const string TEXT_WARRANTY_SC_NEW_PLAN = "WarrantySCNewPlan";

        #endregion Warranty

        #region Contact History

        /// <summary>
        /// Account Center - 聯繫歷史
        /// </summary>
        public const string TEXT_CONTACT_TITLE = "ContactTitle";

        #endregion Contact History

        #region Feedback

        /// <summary>
        /// Account Center - 意見回饋 - 標題
        /// </summary>
        public const string TEXT_FEEDBACKHUB_TITLE = "FeedbackHubTitle";

        /// <summary>
        /// Account Center - 滿意 - 歡迎您提出問題，我們的服務團隊將為您解答。
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_TEXT = "FeedbackHappyText";

        /// <summary>
        /// Account Center - 不滿意 - 歡迎您向我們反应，我們的服務團隊將立即進行處理。
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_TEXT = "FeedbackSadText";

        /// <summary>
        /// Account Center - 下拉式選單 - ASUS回饋
        /// </summary>
        public const string TEXT_FEEDBACKHUB_TYPE_FEEDBACK = "FeedbackHubTypeFeedback";

        /// <summary>
        /// Account Center - 下拉式選單 - ASUS客訴
        /// </summary>
        public const string TEXT_FEEDBACKHUB_TYPE_REPORT = "FeedbackHubTypeReport";

        /// <summary>
        /// Account Center - 下拉式選單 - 產品問題反饋
        /// </summary>
        public const string TEXT_FEEDBACKHUB_TYPE_PRODUCT_FEEDBACK = "FeedbackHubTypeProductFeedback";

        /// <summary>
        /// Account Center - 提問類型
        /// </summary>
        public const string TEXT_FEEDBACKHUB_QUESTION_TYPE = "FeedbackHubQuestionType";

        /// <summary>
        /// Account Center - 功能異常
        /// </summary>
        public const string TEXT_FEEDBACKHUB_QUESTION_TYPE_FUNCTION = "FeedbackHubQuestionTypeFunction";

        /// <summary>
        /// Account Center - 使用問題
        /// </summary>
        public const string TEXT_FEEDBACKHUB_QUESTION_TYPE_PROBLEM = "FeedbackHubQuestionTypeProblem";

        /// <summary>
        /// Account Center - 問題描述
        /// </summary>
        public const string TEXT_FEEDBACKHUB_QUESTION_CONTENT_PLACEHOLDER_GENERAL = "FeedbackHubQuestionContentPlaceholderGeneral";

        /// <summary>
        /// Account Center - An URL with a product model name, please type SKU number here!
        /// </summary>
        public const string TEXT_FEEDBACKHUB_QUESTION_CONTENT_PLACEHOLDER_LINK = "FeedbackHubQuestionContentPlaceholderLink";

        /// <summary>
        /// Account Center - 詢問用戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_CONFIRM_MESSAGE = "FeedbackHubConfirmMessage";

        /// <summary>
        /// Account Center - 詢問用戶 - 確認按鈕
        /// </summary>
        public const string TEXT_FEEDBACKHUB_CONFIRM_SEND = "FeedbackHubConfirmSend";

        /// <summary>
        /// Account Center - 送出後畫面顯示訊息
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SEND_SUCCCESS_MESSAGE = "FeedbackHubSendSuccessMessage";

        /// <summary>
        /// Account Center - 問題類型 - 系統檢測
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_DIAGNOSIS = "FeedbackTypeDiagnosis";

        /// <summary>
        /// Account Center - 問題類型 - 客製化
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_CUSTOMIZATION = "FeedbackTypeCustomization";

        /// <summary>
        /// Account Center - 問題類型 - ASUS優惠推薦
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_PROMOTION = "FeedbackTypeBRIVERIAPromotion";

        /// <summary>
        /// Account Center - 問題類型 - 連結至MyBRIVERIA
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_LINK = "FeedbackTypeLinktoMyBRIVERIA";

        /// <summary>
        /// Account Center - 問題類型 - 功能異常
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_MALFUNCTION = "FeedbackTypeMalfunction";

        /// <summary>
        /// Account Center - 問題類型 - 版本升級/切換
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_SWITCH = "FeedbackTypeSwitch";

        /// <summary>
        /// Account Center - 問題類型 - 其他
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PROBLEM_OTHERS = "FeedbackTypeOthers";

        /// <summary>
        /// Account Center - 好評送出
        /// </summary>
        public const string TEXT_FEEDBACKHUB_AGREE_SEND = "FeedbackAgreeSend";

        /// <summary>
        /// Account Center - 提問問題類型提示請使用者同意PP文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PP_MESSAGE = "FeedbackPPMessage";

        /// <summary>
        /// Account Center - 提問問題類型提示請使用者同意PP文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PP_MESSAGE2 = "FeedbackPPMessage2";

        /// <summary>
        /// Account Center - 提問問題類型提示請使用者同意PP文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PP_MESSAGE2_TAG = "FeedbackPPMessage2Tag";

        /// <summary>
        /// Account Center - 提問問題類型提示請使用者同意PP文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PP_MESSAGE2_LINK = "FeedbackPPMessage2Link";

        /// <summary>
        /// Account Center - 好評提示 - 幫我們給個好評吧
        /// </summary>
        public const string TEXT_FEEDBACKHUB_RATE_US = "FeedbackRateUs";

        /// <summary>
        /// Account Center - 好評提示 - 提示用戶是否馬上評鑑
        /// </summary>
        public const string TEXT_FEEDBACKHUB_RATE_US_CONFIRM = "FeedbackRateUsConfirm";

        /// <summary>
        /// Account Center - 不滿意 - 功能使用問題未先儲存提示文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_MODIFICATION_NOT_SAVED = "FeedbackModificationNotSaved";

        /// <summary>
        /// Account Center - Loading text
        /// </summary>
        public const string TEXT_FEEDBACKHUB_LOADING = "FeedbackHubLoading";
        /// <summary>
        /// Key for the feedback alert text. If the loaded table has no entry under
        /// FeedbackHubAlert, a lookup yields an empty string and a debug log line, not an
        /// exception.
        /// </summary>
        public const string TEXT_FEEDBACKHUB_ALERT = "FeedbackHubAlert";

        /// <summary>
        /// Account Center - PP 文字
        /// </summary>
        public const string TEXT_FEEDBACKHUB_PRIVACY_NOTICE = "PrivacyNotice";

        /// <summary>
        /// Account Center - NoLoginContent - FeedbackButton
        /// </summary>
        public const string TEXT_FEEDBACKHUB_NOLOGIN_BUTTON = "NoLoginFeedbackButton";

        /// <summary>
        /// Account Center - 意見回饋 - 您是否滿意ASUS所提供的服務呢？
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_RESULT_TITLE = "FeedbackHappyResultTitle";

        /// <summary>
        /// Account Center - 意見回饋 - 不滿意我們的服務？
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_RESULT_TITLE = "FeedbackSadResultTitle";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 標題
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_TITLE = "FeedbackHappyTitle";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 系統檢測
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_SYSTEM_DIAGNOSIS = "FeedbackHappyItemSystemDiagnosis";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 程式切換
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_SWITCH = "FeedbackHappyItemSwitch";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 個人化程式調整
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_CUSTOMIZATION = "FeedbackHappyItemCustomization";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - ASUS優惠推薦
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_BRIVERIA_ONE = "FeedbackHappyItemBRIVERIAOne";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 連結至MyASUS以獲得服務
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_LINK = "FeedbackHappyItemLink";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 現在即可更新
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_LIVE_UPDATE = "FeedbackHappyItemLiveUpdate";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - APP優惠
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_DEALS = "FeedbackHappyItemAppDeals";

        /// <summary>
        /// Account Center - 滿意 - 您是因為哪個功能感到滿意呢？ - 選擇項目 - 其他
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_ITEM_OTHERS = "FeedbackHappyItemOthers";

        /// <summary>
        /// Account Center - 滿意 - (顯示文字) 您的意見將為我們的發展有很大的幫助！
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_DATA_HINT = "FeedbackHappyDataHint";

        /// <summary>
        /// Account Center - 不滿意 - 您是因為哪個功能感到不滿意呢？ - 標題
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_TITLE = "FeedbackSadTitle";

        /// <summary>
        /// FAQ variant of the dissatisfied-feedback title. Its value adds an FAQ suffix to
        /// FeedbackSadTitle, so the two are independent keys, and a language table may carry one
        /// without the other.
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_TITLE_FAQ = "FeedbackSadTitleFAQ";
        /// <summary>
        /// The constant's name says FEATURE_USAGE, but its value is FeedbackHubBadItemMyBRIVERIA.
        /// Only the value reaches the string tables, so changing it means changing the matching key
        /// in each table as well.
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_FEATURE_USAGE = "FeedbackHubBadItemMyBRIVERIA";

        /// <summary>
        /// Account Center - 不滿意 - 您是因為哪個功能感到不滿意呢？ - 選擇項目 - 連結至MyBRIVERIA
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_LINK = "FeedbackSadItemLink";

        /// <summary>
        /// Account Center - 不滿意 - 您是因為哪個功能感到不滿意呢？ - 選擇項目 - 登入/註冊
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_LOGIN_SIGNUP = "FeedbackSadItemLoginSignUp";

        /// <summary>
        /// Account Center - 不滿意 - 您是因為哪個功能感到不滿意呢？ - 選擇項目 - 註冊產品
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_PRODUCT_REGISTERED = "FeedbackSadItemProductRegistered";

        /// <summary>
        /// Account Center - 不滿意 - 您是因為哪個功能感到不滿意呢？ - 選擇項目 - 其他
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_ITEM_OTHERS = "FeedbackHubBadItemOthers";

        /// <summary>
        /// Account Center - 不滿意 - 下列的問題您是否已經嘗試過呢？ - 標題
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_PRODUCT_HINT_TITLE = "FeedbackSadProductHintTitle";

        /// <summary>
        /// Account Center - 不滿意 - 下列的問題您是否已經嘗試過呢？ - 提示1
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_PRODUCT_HINT_DESC1 = "FeedbackSadProductHintDesc1";

        /// <summary>
        /// Account Center - 不滿意 - 下列的問題您是否已經嘗試過呢？ - 提示2
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_PRODUCT_HINT_DESC2 = "FeedbackSadProductHintDesc2";

        /// <summary>
        /// Account Center - 不滿意 - 下列的問題您是否已經嘗試過呢？ - 提示3
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_PRODUCT_HINT_DESC3 = "FeedbackSadProductHintDesc3";

        /// <summary>
        /// Account Center - 不滿意 - 來信與服務中心(發送反饋郵件給官網)
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_MAIL_TO_BRIVERIA = "FeedbackSadMailToBRIVERIA";

        /// <summary>
        /// Account Center - 不滿意 - 連絡我們
        /// </summary>
        public const string TEXT_FEEDBACKHUB_SAD_CONTACT_US = "FeedbackHubContactBRIVERIA";

        /// <summary>
        /// Account Center - 自訂字串 - 字數
        /// </summary>
        public const string TEXT_FEEDBACKHUB_WORD = "FeedbackHubWord";

        /// <summary>
        /// Account Center - 滿意訊息 - 給予好評
        /// </summary>
        public const string TEXT_FEEDBACKHUB_HAPPY_AWESOME = "FeedbackAwesome";

        /// <summary>
        /// Account Center - 提示用戶年齡限制作為開啟順興意見回饋條件
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_GENERAL = "FeedbackOverAgeGeneral";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對歐洲客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_EU = "FeedbackOverAgeEU";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對巴西客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_BRAZIL = "FeedbackOverAgeBrazil";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對泰國客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_THAILAND = "FeedbackOverAgeThailand";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對中國客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_CN = "FeedbackOverAgeCN";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對韓國客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_KOREA = "FeedbackOverAgeKorea";

        /// <summary>
        /// Account Center - 提示用戶年齡限制口語對南非客戶
        /// </summary>
        public const string TEXT_FEEDBACKHUB_OVER_AGE_SOUTH_AFRICA = "FeedbackOverAgeSouthAfrica";

        #endregion Feedback

        #region Adobe

        /// <summary>
        /// The Adobe keys carry no summaries. Each value is the exact table key, and
        /// GetDynamicMember returns an empty string for any key a language table lacks.
        /// </summary>
        public const string TEXT_ADOBE_ALERT_DIALOG_MESSAGE = "AdobeAlertDialogMessage";
        /// <summary>
        /// Key for the confirm-button text of the Adobe alert dialog whose message key is just
        /// above.
        /// </summary>
        public const string TEXT_ADOBE_ALERT_DIALOG_OK = "AdobeAlertDialogOk";
        /// <summary>
        /// Key for the cancel-button text of that dialog. It is a different key from
        /// TEXT_CENTER_POPUP_CANCEL, so the two labels can differ per language.
        /// </summary>
        public const string TEXT_ADOBE_ALERT_DIALOG_CANCEL = "AdobeAlertDialogCancel";
        /// <summary>
        /// The constant's name ends in ALERT_BUTTON_TEXT, but the value is AdobeButtonText, without
        /// Alert; lookups use the value.
        /// </summary>
        public const string TEXT_ADOBE_ALERT_BUTTON_TEXT = "AdobeButtonText";
        /// <summary>
        /// Key for the title of the Adobe dialog.
        /// </summary>
        public const string TEXT_ADOBE_DIALOG_TITLE = "AdobeDialogTitle";

        /// <summary>
        /// Key for the subtitle of the dialog shown when an Adobe redemption fails. The keys that
        /// follow give that dialog's error title and one text per failure reason.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_DIALOG_SUBTITLE = "AdobeRedeemFailDialogSubtitle";
        /// <summary>
        /// Key for the error title within the redemption-failure dialog.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_ERROR_TITLE = "AdobeRedeemFailErrorTitle";
        /// <summary>
        /// Failure-reason key for a serial number that was not found.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_SERIAL_NOT_FOUND = "AdobeRedeemFailSerialNotFound";
        /// <summary>
        /// The constant's name ends in MODEL_NOT_PATCH, while its value is
        /// AdobeRedeemFailModelNotMatch; lookups and table entries use the value.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_MODEL_NOT_PATCH = "AdobeRedeemFailModelNotMatch";
        /// <summary>
        /// Failure-reason key for a promotion that has ended.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_PROMOTION_ENDED = "AdobeRedeemFailPromotionEnded";
        /// <summary>
        /// Failure-reason key for a product or account that is not eligible.
        /// </summary>
        public const string TEXT_ADOBE_REDEEM_FAIL_NOT_ELIGIBLE = "AdobeRedeemFailNotEligible";

        #endregion Adobe

        #region Coupon

        /// <summary>
        /// 快捷鍵登入提示
        /// </summary>
        public const string TEXT_QUICK_TIP_LOGIN = "QuickTipLogin";

        /// <summary>
        /// 快捷鍵註冊新產品提示
        /// </summary>
        public const string TEXT_QUICK_TIP_NEW_PRODUCT = "QuickTipRegisterNewProduct";

        /// <summary>
        /// 快捷鍵回饋提示
        /// </summary>
        public const string TEXT_QUICK_TIP_FEEDBACK = "QuickTipFeedback";

        /// <summary>
        /// 折價券按鈕文字 - 下一個(下一則？)
        /// </summary>
        public const string TEXT_QUICK_TIP_NEXT = "QuickTipNext";

        /// <summary>
        /// 折價券按鈕文字 - 捨棄(切換？)
        /// </summary>
        public const string TEXT_REDEEM_REMOVE = "RedeemRemove";

        /// <summary>
        /// 折價券 - 訂閱後 - 啟用折價券
        /// </summary>
        public const string TEXT_REDEEM_HAS_SUBSCRIBE_ACTIVATE_COUPON = "RedeemHasSubscribeActivateCoupon";

        /// <summary>
        /// 折價券 - 訂閱後 - 折價券無效
        /// </summary>
        public const string TEXT_REDEEM_HAS_SUBSCRIBE_INVALID_COUPON = "RedeemHasSubscribeInvalidCoupon";

        /// <summary>
        /// 折價券 - 訂閱後 - 折價券無效
        /// </summary>
        public const string TEXT_REDEEM_HAS_SUBSCRIBE_INVALID_COUPON_CN = "RedeemHasSubscribeInvalidCouponCn";

        /// <summary>
        /// 折價券 - 啟用折價券
        /// </summary>
        public const string TEXT_REDEEM_ACTIVATE_COUPON = "RedeemActivateCoupon";

        /// <summary>
        /// 折價券 - 啟動 & 立刻使用
        /// </summary>
        public const string TEXT_REDEEM_LAUNCH_AND_USE = "RedeemLaunchAndUse";

        /// <summary>
        /// 折價券 - 啟動 & 立刻使用
        /// </summary>
        public const string TEXT_REDEEM_LAUNCH_AND_USE_CN = "RedeemLaunchAndUseCn";

        /// <summary>
        /// 折價券 - 更多訊息
        /// </summary>
        public const string TEXT_REDEEM_MORE_INFO = "RedeemMoreInfo";

        /// <summary>
        /// 折價券 - BRIVERIA 會員兌換
        /// </summary>
        public const string TEXT_REDEEM_BRIVERIA_MEMBER_REDEEM = "RedeemBRIVERIAMemberRedeem";

        /// <summary>
        /// 折價券 - 兌換
        /// </summary>
        public const string TEXT_REDEEM_REDEEM = "RedeemRedeem";

        /// <summary>
        /// 折價券 - 啟用
        /// </summary>
        public const string TEXT_REDEEM_ACTIVATE = "RedeemActivate";

        /// <summary>
        /// 折價券 - Email 點選 - 啟用旗艦會員優惠
        /// </summary>
        public const string TEXT_REDEEM_ACTIVATE_BRIVERIA_PC_FRIEND_COUPON = "RedeemActivateBriveriaPcFriendCoupon";

        /// <summary>
        /// 折價券 - 旗艦會員優惠
        /// </summary>
        public const string TEXT_REDEEM_BRIVERIA_PC_FRIEND = "RedeemBriveriaPcFriend";

        /// <summary>
        /// 折價券 - 有效期限
        /// </summary>
        public const string TEXT_REDEEM_EXPIRES_ON = "RedeemExpiresOn";

        /// <summary>
        /// 折價券 - 領取優惠券
        /// </summary>
        public const string TEXT_REDEEM_GET_COUPONS = "RedeemGetCoupons";

        /// <summary>
        /// 折價券 - 擁有旗艦專屬折價
        /// </summary>
        public const string TEXT_REDEEM_HAVE_BRIVERIA_PC_FRIEND_COUPON = "RedeemHaveBriveriaPcFriendCoupon";

        /// <summary>
        /// 折價券 - 擁有 PromoCode 折價
        /// </summary>
        public const string TEXT_REDEEM_HAVE_PROMO_CODE_COUPON = "RedeemHavePromoCodeCoupon";

        /// <summary>
        /// 折價券 - 擁有 E-Shop 折價
        /// </summary>
        public const string TEXT_REDEEM_HAVE_ESHOP_COUPON = "RedeemHaveEShopCoupon";

        /// <summary>
        /// 折價券 - 意使用方案
        /// </summary>
        public const string TEXT_REDEEM_ACTIVE_PLAN = "RedeemActivePlan";

        /// <summary>
        /// 折價券 - 終止目前方案
        /// </summary>
        public const string TEXT_REDEEM_TERMINATE_CURRENT_PLAN = "RedeemTerminateCurrentPlan";

        /// <summary>
        /// 折價券 - 學習更多
        /// </summary>
        public const string TEXT_REDEEM_LEARN_MORE = "RedeemLearnMore";

        /// <summary>
        /// 折價券 - 會員獨享
        /// </summary>
        public const string TEXT_REDEEM_MEMBER_EXCLUSIVE_COUPONS = "RedeemMemberExclusiveCoupons";

        /// <summary>
        /// 折價券 - 無折價券
        /// </summary>
        public const string TEXT_REDEEM_NO_COUPON = "RedeemNoCoupon";

        /// <summary>
        /// 折價券 - 訂閱 - Plus
        /// </summary>
        public const string TEXT_REDEEM_PLUS = "RedeemPlus";

        /// <summary>
        /// 折價券 - 訂閱 - Pro
        /// </summary>
        public const string TEXT_REDEEM_PRO = "RedeemPro";

        /// <summary>
        /// 折價券 - 我同意隱私權條款
        /// </summary>
        public const string TEXT_REDEEM_TERMS_CONDITIONS = "RedeemTermsConditions";

        /// <summary>
        /// 折價券 - 啟用並同意條款
        /// </summary>
        public const string TEXT_REDEEM_AGREE_TERMS_CONDITIONS = "RedeemActivateAndAgree";

        /// <summary>
        /// 折價券 - 訂閱 - Ultra
        /// </summary>
        public const string TEXT_REDEEM_ULTRA = "RedeemUltra";

        /// <summary>
        /// 折價券 - 有效期間
        /// </summary>
        public const string TEXT_REDEEM_VALIDATY_PERIOD = "RedeemValidityPeriod";

        /// <summary>
        /// 折價券 - 非訂閱 - 免費體驗 GlideX一年
        /// </summary>
        public const string TEXT_REDEEM_ENJOY_GLIDEX_FOR_ONE_YEAR = "RedeemEnjoyGlideXForOneYear";

        /// <summary>
        /// 折價券 - 非訂閱 - 啟動
        /// </summary>
        public const string TEXT_REDEEM_LAUNCH = "RedeemLaunch";

        /// <summary>
        /// 折價券 - 非訂閱 - 下次再說
        /// </summary>
        public const string TEXT_REDEEM_NOT_NOW = "RedeemNotNow";

        /// <summary>
        /// 折價券 - 非訂閱 - 確認提示
        /// </summary>
        public const string TEXT_REDEEM_CONFIRM_MESSAGE = "RedeemConfirmMessage";

        /// <summary>
        /// 折價券 - eShop 確認提示
        /// </summary>
        public const string TEXT_REDEEM_CONFIRM_MESSAGE_ESHOP = "RedeemConfirmMessageEShop";

        /// <summary>
        /// 折價券 - 非訂閱 - 確認動作的連結
        /// </summary>
        public const string TEXT_REDEEM_CONFIRM_LINK_URL = "RedeemConfirmLinkUrl";

        /// <summary>
        /// 折價券 - 成功 - 標題
        /// </summary>
        public const string TEXT_REDEEM_SUCCESS_TITLE = "RedeemSuccessTitle";

        /// <summary>
        /// 折價券 - 成功 - 內文
        /// </summary>
        public const string TEXT_REDEEM_SUCCESS_MESSAGE = "RedeemSuccessMessage";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 標題
        /// </summary>
        public const string TEXT_REDEEM_TC_TITLE = "RedeemTCTitle";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 第一行
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_1 = "RedeemTCMessage1";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 第一行
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_1m = "RedeemTCMessage1m";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 標準字串A
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_2 = "RedeemTCMessage2";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - ZenFone. 網址檢視連結
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_2_1 = "RedeemTCMessage2_1";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - HK商街. 預覽帳號登入連結
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_2_2 = "RedeemTCMessage2_2";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 連線失敗時,部分eShop可到 HK BRIVERIA 華語網查詢.
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_2_3 = "RedeemTCMessage2_3";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 標準字串B
        /// </summary>
        public const string TEXT_REDEEM_TC_MESSAGE_END = "RedeemTCMessageEnd";

        /// <summary>
        /// 折價券 - 領取 - 注意事項 - 查看更多適用驅動程式... - Link To Product List FAQ url
        /// </summary>
        public const string TEXT_REDEEM_TC_PRDUCT_LIST_FAQ_URL = "RedeemProductList";

        /// <summary>
        /// 折價券 - 描述
        /// </summary>
        public const string TEXT_REDEEM_COUPON_DESC = "RedeemCouponDesc";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 介紹
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_INTRO = "RedeemGlideXIntro";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 標題
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_MIRROR_STUB = "RedeemGlideXScreenMirrorStub";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 螢幕分享 - 標題
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_MIRROR = "RedeemGlideXScreenMirror";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 螢幕分享 - 細節資訊
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_MIRROR_DETAIL = "RedeemGlideXScreenMirrorDetail";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 螢幕分享 - 標題
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_EXTEND_STUB = "RedeemGlideXScreenExtendStub";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 螢幕分享 - 標題
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_EXTEND = "RedeemGlideXScreenExtend";

        /// <summary>
        /// 折價券 - GlideX 詳細資訊 - 螢幕分享 - 細節資訊
        /// </summary>
        public const string TEXT_REDEEM_GLIDEX_SCREEN_EXTEND_DETAIL = "RedeemGlideXScreenExtendDetail";

        /// <summary>
        /// 折價券 - 非訂閱 - 詳細資訊 - 標題
        /// </summary>
        public const string TEXT_REDEEM_DETAIL_SUB_TITLE = "RedeemDetailSubTitle";

        /// <summary>
        /// 折價券 - 領取 - 沒有有資格
        /// </summary>
        public const string TEXT_REDEEM_NOT_QUALIFIED_ACTION_TITLE = "RedeemNotQualifiedActionTitle";

        /// <summary>
        /// 折價券 - 領取 - 沒有有資格 - 特別提示項目為空
        /// </summary>
        public const string TEXT_REDEEM_NOT_QUALIFIED_ACTION_EMPTY_TITLE = "RedeemNotQualifiedActionEmptyTitle";

        /// <summary>
        /// 折價券 - 我知道了
        /// </summary>
        public const string TEXT_REDEEM_NOT_QUALIFIED_ACTION_GET = "RedeemNotQualifiedActionGet";

        /// <summary>
        /// 折價券 - 沒有資格 - 描述
        /// </summary>
        public const string TEXT_REDEEM_NOT_QUALIFIED_DESC_TITLE = "RedeemNotQualifiedDescTitle";

        /// <summary>
        /// 折價券 - 沒有資格 - 描述文字
        /// </summary>
        public const string TEXT_REDEEM_NOT_QUALIFIED_DESC_BODY = "RedeemNotQualifiedDescBody";

        /// <summary>
        /// 折價券 - 沒有折價券 - 被註銷（可能是電腦被賣掉）
        /// </summary>
        public const string TEXT_REDEEM_NO_COUPON_REASON_ALL_REMOVED = "RedeemNoCouponReasonRemoved";

        /// <summary>
        /// 折價券 - 一般原因
        /// </summary>
        public const string TEXT_REDEEM_NO_COUPON_REASON_GENERAL = "RedeemNoCouponReasonGeneral";

        /// <summary>
        /// WEP - 折價券 - 標題
        /// </summary>
        public const string TEXT_COUPON_WEP_NAME = "CouponWepName";

        /// <summary>
        /// WEP - 折價券 - 描述
        /// </summary>
        public const string TEXT_COUPON_WEP_DESC = "CouponWepDesc";

        /// <summary>
        /// WEP - PromoCode 輸入框顯示
        /// </summary>
        public const string TEXT_COUPON_WEP_PROMO_CODE = "CouponWepPromoCode";

        /// <summary>
        /// WEP - 如果電腦保固過期，我們可以提供正版Windows獨有的優惠價格。
        /// </summary>
        public const string TEXT_COUPON_WEP_DESC2 = "CouponWepDesc2";

        /// <summary>
        /// WEP - 詳細內容(請参見使用情境之目的商品說明文字檔案。)
        /// </summary>
        public const string TEXT_COUPON_WEP_DETAIL_1l = "CouponWebDetail1l";

        /// <summary>
        /// WEP - 領取後，將自動兌換為省荷你的WEP Code，你可以前往官方網站進行Windows 授權的購買和下載，並查看啟用教學。
        /// </summary>
        public const string TEXT_COUPON_WEP_DETAIL_2m = "CouponWebDetail2m";

        /// <summary>
        /// E-Shop - 超連結文字 - Next >
        /// </summary>
        public const string TEXT_ESHOP_NEXT_PAGE = "EShopNextPage";

        /// <summary>
        /// E-Shop - 超連結文字 - 請點選此處以進入E-Shop
        /// </summary>
        public const string TEXT_ESHOP_CLICK_TO_ENTER = "EShopClickToEnterEShop";

        #endregion Coupon

        /// <summary>
        /// 其他 - PluginName
        /// </summary>
        public const string TEXT_PLUGIN_NAME = "PluginName";

        #endregion Key Name 定義

        #region 取得語系檔的內容

        /// <summary>
        /// 取得語系檔的內容
        /// </summary>
        /// <param name="languageCode">語系檔名</param>
        /// <returns>語系檔的內容</returns>
        private static ResourceDictionary GetStringResourceDictionary(string languageCode)
        {
            // Each call builds a new dictionary, and nothing is cached here. Asking for the same
            // language twice loads the table twice and returns two separate instances.
            ResourceDictionary dictionary = new ResourceDictionary();
            // Accepts a code that has a leading part before a comma, and only what follows the
            // first comma is matched. A null languageCode throws NullReferenceException at this
            // call, before any table is chosen.
            int commaIndex = languageCode.IndexOf(",");
            // The test is greater than zero, not "not minus one". For "abc,de-DE" the comma is at
            // index 3 and the code becomes "de-DE". For ",de-DE" the comma is at index 0, so
            // nothing is cut, and the unchanged code matches no case and falls to English.
            if (commaIndex > 0)
            {
                // Everything after the first comma is kept, including any later commas. So
                // "a,b,fr-FR" becomes "b,fr-FR", which matches no case and loads the English
                // table.
                languageCode = languageCode.Substring(commaIndex + 1);
            }
            // The switch matches exactly and case-sensitively, so "en-us" or "de-AT" match nothing
            // and load English. Setting Source makes WPF load the XAML from the GarteDor
            // assembly's Strings folder through a relative pack URI. If that resource is missing,
            // the assignment itself throws.
            switch (languageCode)
            {
                // Arabic, a right-to-left language. This method applies no direction handling;
                // direction marks come only from ModifyAppName, when a caller passes isRtl.
                case "ar-SA":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.ar.xaml", UriKind.Relative);
                    break;

                // Czech. Like most cases, a region-tagged code maps to a file named by the
                // two-letter language alone, so the region never reaches the file name.
                case "cs-CZ":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.cs.xaml", UriKind.Relative);
                    break;

                // Danish. Only the exact tag da-DK reaches this file; any other Danish region tag
                // falls to the English default.
                case "da-DK":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.da.xaml", UriKind.Relative);
                    break;

                // German. Only de-DE is matched, so de-AT or de-CH load English rather than
                // German.
                case "de-DE":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.de.xaml", UriKind.Relative);
                    break;

                // Greek, matched only as el-GR.
                case "el-GR":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.el.xaml", UriKind.Relative);
                    break;

                // Loads the same file as the default branch. Removing this case would give the
                // same result for en-US, and other English tags such as en-GB already reach
                // English through the default.
                case "en-US":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.en.xaml", UriKind.Relative);
                    break;

                // Spanish, matched only as es-ES. Other Spanish region tags, such as es-MX, load
                // English, not Spanish.
                case "es-ES":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.es.xaml", UriKind.Relative);
                    break;

                // Finnish, matched only as fi-FI.
                case "fi-FI":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.fi.xaml", UriKind.Relative);
                    break;

                // French, matched only as fr-FR. fr-CA and fr-BE fall to English.
                case "fr-FR":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.fr.xaml", UriKind.Relative);
                    break;

                // Hungarian, matched only as hu-HU.
                case "hu-HU":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.hu.xaml", UriKind.Relative);
                    break;

                // Indonesian, matched only as id-ID.
                case "id-ID":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.id.xaml", UriKind.Relative);
                    break;

                // Italian, matched only as it-IT.
                case "it-IT":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.it.xaml", UriKind.Relative);
                    break;

                // Hebrew, the second right-to-left language here. It sits after it-IT out of
                // alphabetical order, which changes nothing, since switch cases are tested
                // independently.
                case "he-IL":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.he.xaml", UriKind.Relative);
                    break;

                // Japanese, matched only as ja-JP.
                case "ja-JP":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.ja.xaml", UriKind.Relative);
                    break;

                // Korean, matched only as ko-KR.
                case "ko-KR":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.ko.xaml", UriKind.Relative);
                    break;

                // Dutch, matched only as nl-NL. nl-BE loads English.
                case "nl-NL":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.nl.xaml", UriKind.Relative);
                    break;

                // Norwegian Bokmål under nb-NO. A code of no-NO or nn-NO matches nothing and loads
                // English.
                case "nb-NO":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.nb.xaml", UriKind.Relative);
                    break;

                // Polish, matched only as pl-PL.
                case "pl-PL":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.pl.xaml", UriKind.Relative);
                    break;

                // One of two Portuguese cases that keep the region in the file name, so Brazilian
                // and European Portuguese load different tables.
                case "pt-BR":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.pt-br.xaml", UriKind.Relative);
                    break;

                // European Portuguese gets its own pt-pt file, separate from the pt-br table
                // above.
                case "pt-PT":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.pt-pt.xaml", UriKind.Relative);
                    break;

                // Romanian, matched only as ro-RO.
                case "ro-RO":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.ro.xaml", UriKind.Relative);
                    break;

                // Russian, matched only as ru-RU.
                case "ru-RU":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.ru.xaml", UriKind.Relative);
                    break;

                // Slovak, matched only as sk-SK.
                case "sk-SK":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.sk.xaml", UriKind.Relative);
                    break;

                // Swedish, matched only as sv-SE.
                case "sv-SE":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.sv.xaml", UriKind.Relative);
                    break;

                // Thai, matched only as th-TH.
                case "th-TH":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.th.xaml", UriKind.Relative);
                    break;

                // Turkish, matched only as tr-TR.
                case "tr-TR":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.tr.xaml", UriKind.Relative);
                    break;

                // Ukrainian, matched only as uk-UA.
                case "uk-UA":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.uk.xaml", UriKind.Relative);
                    break;

                // Vietnamese, matched only as vi-VN.
                case "vi-VN":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.vi.xaml", UriKind.Relative);
                    break;

                // Chinese codes keep their full region in the file name. zh-CN, zh-TW and zh-HK
                // each load their own table, while zh-SG, or a bare zh, loads English.
                case "zh-CN":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.zh-CN.xaml", UriKind.Relative);
                    break;

                // Traditional Chinese table for zh-TW, separate from the zh-HK table below.
                case "zh-TW":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.zh-TW.xaml", UriKind.Relative);
                    break;

                // Hong Kong table, selected only by the exact tag zh-HK.
                case "zh-HK":
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.zh-HK.xaml", UriKind.Relative);
                    break;

                // Any code not listed above lands here and gets the English table. So every call
                // that gets past IndexOf returns a dictionary whose Source is set.
                default:
                    dictionary.Source = new Uri("/GarteDor;component/Strings/strings.en.xaml", UriKind.Relative);
                    break;
            }
            // A language file that only merges another table holds none of its keys itself, and
            // Keys and Count leave merged tables out: the merged entries are copied in, so the
            // preprocessor and the lookups see them. The file's own keys win.
            ArrayList ownKeys = new ArrayList(dictionary.Keys);
            foreach (ResourceDictionary merged in dictionary.MergedDictionaries)
            {
                foreach (object key in merged.Keys)
                {
                    if (!ownKeys.Contains(key))
                    {
                        dictionary[key] = merged[key];
                    }
                }
            }
            // The caller receives its own instance. SetLanguageDictionary rewrites values in this
            // instance before storing it, and GetDynamicMember stores it directly as the fallback.
            return dictionary;
        }

        #endregion 取得語系檔的內容

        #region 產生目前語系檔

        /// <summary>
        /// 產生目前語系檔
        /// </summary>
        /// <param name="languageCode">語言代碼</param>
        /// <param name="stringPreprocesser">先將語系檔做預處理</param>
        public static void SetLanguageDictionary(string languageCode, Func<string, string> stringPreprocesser = null)
        {
            // 取得目前語系
            ResourceDictionary dic = GetStringResourceDictionary(languageCode);
            // When a preprocessor is given, each value read is passed through it and written back
            // under its key. Later lookups through GetDynamicMember then return processed text
            // with no work per call. Without a preprocessor, the table is stored exactly as
            // loaded. A lambda that calls ModifyAppName with fixed isCN and isRtl values fits this
            // parameter's type.
            if (stringPreprocesser != null)
            {
                foreach (string key in dic.Keys)
                {
                    // Wraps a single entry, so a value that fails is logged and left as loaded,
                    // and the remaining keys are still handled.
                    try
                    {
                        // The indexer returns object, because a resource table can hold values of
                        // any type, not only strings.
                        var value = dic[key];
                        // A null value is stored as an empty string without calling the
                        // preprocessor, so the preprocessor never receives null. A value that is
                        // not a string makes the cast throw InvalidCastException, which the catch
                        // logs, leaving that entry as it was.
                        dic[key] = value != null ? stringPreprocesser((string)value) : "";
                    } catch(Exception ex)
                    {
                        // The exception is written to the account exception log through MiscUtils
                        // and then swallowed. The caller is not told which keys failed beyond what
                        // that log records.
                        MiscUtils.WriteAccountExceptionLog(ex);
                    }
                }
            }
            // The table replaces currentLangDict as a whole. References handed out earlier by
            // GetCurrentLanguageDictionary still point to the old table and do not see the new
            // language.
            currentLangDict = dic;
        }

        #endregion 產生目前語系檔

        #region 取得程式中目前語系檔

        /// <summary>
        /// 取得程式中目前語系檔
        /// </summary>
        /// <returns>目前語系</returns>
        public static ResourceDictionary GetCurrentLanguageDictionary()
        {
            // Returns the live shared instance, not a copy, so edits made through it change what
            // GetDynamicMember returns. Before any call to SetLanguageDictionary or
            // GetDynamicMember, this is the empty initial dictionary, because this method does not
            // apply the English fallback.
            return currentLangDict;
        }

        #endregion 取得程式中目前語系檔

        #region 根據Key取得資料

        /// <summary>
        /// 根據Key取得資料
        /// </summary>
        /// <param name="key">指定的Key</param>
        /// <returns>Key對應的值</returns>
        public static string GetDynamicMember(string key)
        {
            // A count of zero is taken to mean that no language has been set yet. It also triggers
            // if a table that was set held no entries, in which case English replaces that table.
            if (currentLangDict.Count == 0)
            {
                // The English fallback is stored without any preprocessor, so text that
                // SetLanguageDictionary's preprocessor would have changed reaches callers
                // unchanged. It stays in place until SetLanguageDictionary is called.
                currentLangDict = GetStringResourceDictionary("en-US");
            }

            // Contains is checked first, so a missing key yields a logged empty string rather than
            // the null that the ResourceDictionary indexer returns for an absent key.
            if (currentLangDict.Contains(key))
            {
                // The cast requires string values. An entry of another type would throw
                // InvalidCastException here, and this method does not catch it.
                return (string)currentLangDict[key];
            }
            else
            {
                // The log line includes the key itself, so missing translations can be traced in
                // the account debug log by key name.
                MiscUtils.WriteAccountDebugLog("============== " + key + "'s value null");
                // On this path the caller always receives a non-null string, and a missing key
                // shows as blank text in the UI instead of raising an error.
                return "";
            }
        }

        #endregion 根據Key取得資料

        #region 替換字串字串

        /// <summary>
        /// 替換字串字串
        /// </summary>
        /// <param name="origin">原始字串</param>
        /// <param name="isRtl">是否為右到左書寫</param>
        /// <returns>替換過的字串</returns>
        public static string ModifyAppName(string origin, bool isCN, bool isRtl = false)
        {
            // newValue starts as origin, so if any replacement throws, the input is returned
            // exactly as passed.
            string newValue = origin;
            // The try also covers a null origin: Replace on null throws NullReferenceException,
            // which is logged, and the method then returns null.
            try
            {
                // Each placeholder is replaced by exact, case-sensitive matching. If isCN is
                // false, the Latin name is used and isRtl is ignored. If isCN is true, the Chinese
                // name with the Latin name in parentheses is used; with isRtl, it is wrapped in
                // U+200E before and U+200E U+200F after, left-to-right marks that keep the name's
                // order, then a right-to-left mark for the text that follows. For example, "Open
                // <%GlideX%>" with isCN false gives "Open GlideX".
                newValue = origin.Replace("<%MyBRIVERIA%>", !isCN ? "MyBRIVERIA" : (isRtl ? "\u200E" + "华硕管家（MyBRIVERIA）" + "\u200E\u200F" : "华硕管家（MyBRIVERIA）"))
                        .Replace("<%GlideX%>", !isCN ? "GlideX" : (isRtl ? "\u200E" + "多屏助手（GlideX）" + "\u200E\u200F" : "多屏助手（GlideX）"))
                        .Replace("<%GlideX App Name%>", !isCN ? "GlideX" : (isRtl ? "\u200E" + "多屏助手（GlideX）" + "\u200E\u200F" : "多屏助手（GlideX）"))
                        .Replace("<%GlideXAppName%>", !isCN ? "GlideX" : (isRtl ? "\u200E" + "多屏助手（GlideX）" + "\u200E\u200F" : "多屏助手（GlideX）"))
                        .Replace("<%LinktoMyBRIVERIA_AppName%>", !isCN ? "Link to MyBRIVERIA" : (isRtl ? "\u200E" + "华硕闪传\u00A0(Link to MyBRIVERIA)" + "\u200E\u200F" : "华硕闪传\u00A0(Link to MyBRIVERIA)"))
                        .Replace("<%LTM_AppName%>", !isCN ? "Link to MyBRIVERIA" : (isRtl ? "\u200E" + "华硕闪传\u00A0(Link to MyBRIVERIA)" + "\u200E\u200F" : "华硕闪传\u00A0(Link to MyBRIVERIA)"));
            }
            catch (Exception e)
            {
                // The exception is written to the account exception log and not rethrown, so this
                // method never passes an exception to its callers.
                MiscUtils.WriteAccountExceptionLog(e);
            }

            // Returns the text with all six placeholder forms replaced, or origin as given if the
            // chain threw. Text with no placeholders comes back with the same content. The three
            // GlideX forms give one name, and so do the two Link forms, whose Chinese form has a
            // no-break space U+00A0 before the parenthesis.
            return newValue;
        }

        #endregion 替換字串字串
    }
}
