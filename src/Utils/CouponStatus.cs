using BriveriaApi;
using BriveriaApi.Params;
using BriveriaApi.Api;

namespace UserCenter.Utils
{
    public enum CouponStatus
    {
        NotQualified,       //優惠券條件不合
        Redeemed,           //已使用
        Expired,            //已過期
        RedeemedExpired,    //已使用且過期
        ReadyToRedeem,      //廠商規定
        NotReadyToRedeem,   //廠商規定
        NotDecided,         //廠商規定
        Empty               //優惠券沒有任何資料
    }
}
