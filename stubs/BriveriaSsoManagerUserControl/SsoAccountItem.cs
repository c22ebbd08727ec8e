// Stand-in for the maker's SSO account controls (assembly BriveriaSsoManagerUserControl): one signed-in account
// of the account drop-down, handed to the manage dialog.
namespace SsoManagerUserControl
{
    public class SsoAccountItem
    {
        public string AccountName { get; set; }

        public string CusId { get; set; }
    }
}
