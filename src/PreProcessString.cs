namespace UserCenter
{
    /// <summary>
    /// 處理frame導頁的傳遞參數
    /// </summary>
    public delegate string PreProcessString(string origin);
}
