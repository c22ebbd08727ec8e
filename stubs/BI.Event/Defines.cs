// Stand-in for the maker's analytics library (assembly BI.Event): the subjects, behaviours and pages that the
// plug-in names when it sends an analytics event (the sending itself goes through the host, "SendBIEvent").
namespace BI.Event.Defines
{
    public enum BI_SUBJECTS
    {
        MYASUS_ACCOUNT_CENTER,
        MYASUS_APPSTORE
    }

    public enum BI_BEHAVIOR
    {
        Click,
        View,
        ErrorLog,
        APISuccess,
        APIFail
    }

    public enum BI_PAGES
    {
        MYASUS_MEMBER_CENTER_ACCOUNT,
        MYASUS_MEMBER_CENTER_PRODUCT,
        MYASUS_MEMBER_CENTER_COUPON,
        MYASUS_MEMBER_CENTER_SSO,
        MYASUS_MEMBER_CENTER_TOAST,
        MYASUS_APPSTORE_HOME
    }
}
