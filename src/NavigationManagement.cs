
using UserCenter.Utils;

namespace UserCenter
{
    public static class NavigationManagement
    {
        #region 導頁EventHandler
        /// <summary>
        /// 導頁事件回應ReturnValue
        /// </summary>
        public enum NavigationHandleStatus
        { 
            Success,    //成功 => 會清空歷史頁面紀錄列表NavigationPages
            Fail,   //失敗但還是往下個頁面移動
            Keep,   //不做任何事 => 留在頁面，不清空歷史頁面紀錄列表
            IgnoredClear,   //忽略但清空NavigationPages => 給object使用
            Ignored,    //忽略這個EventHandler
            Continue    //繼續執行接下來的EventHandler
        }

        /// <summary>
        /// 自訂宣告的事件委派EventHandler
        /// </summary>
        /// <param name="navigationParameter"></param>
        public delegate NavigationHandleStatus EventNavigationHandler(NavigationParameter navigationParameter);
        #endregion
    }
}
