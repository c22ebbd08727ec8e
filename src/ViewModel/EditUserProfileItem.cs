using System;

using UserCenter.Utils;

namespace UserCenter.ViewModel
{
    /// <summary>
    /// 編輯中的個人資料 (EditProfileModel.EditProfileItem)：EditProfilePageV3 的欄位綁定到這些值。
    /// It is made from the member's UserProfileData and written back into one with CopyTo; the page saves that
    /// profile's ToSso4. Gender is kept in the profile's "title" field ("0" female, "1" male, the values of
    /// EditProfileModel.GetGenderList), education and profession as the ids of the basic parameter lists, the phone as
    /// the mobile number, the address as its first line.
    /// </summary>
    public class EditUserProfileItem
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string NickName { get; set; }
        public string Gender { get; set; }
        public string Birthday { get; set; }
        public string State { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Education { get; set; }
        public string Profession { get; set; }

        public EditUserProfileItem(UserProfileData profile)
        {
            LastName = profile.LastName;
            FirstName = profile.FirstName;
            NickName = profile.NickName;
            Gender = profile.Title;
            Birthday = profile.Birthdate;
            State = profile.State;
            City = profile.City;
            PostalCode = profile.Zipcode;
            Address = profile.Address1;
            Phone = profile.Mobile;
            Education = profile.Education;
            Profession = profile.Professional;
        }

        public void CopyTo(UserProfileData profile)
        {
            profile.LastName = LastName ?? String.Empty;
            profile.FirstName = FirstName ?? String.Empty;
            profile.NickName = NickName ?? String.Empty;
            profile.Title = Gender ?? String.Empty;
            profile.Birthdate = Birthday ?? String.Empty;
            profile.State = State ?? String.Empty;
            profile.City = City ?? String.Empty;
            profile.Zipcode = PostalCode ?? String.Empty;
            profile.Address1 = Address ?? String.Empty;
            profile.Mobile = Phone ?? String.Empty;
            profile.Education = Education ?? String.Empty;
            profile.Professional = Profession ?? String.Empty;
        }
    }
}
