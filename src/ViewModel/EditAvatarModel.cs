/*
 * A bindable view model for the avatar editor. The constructor takes a snapshot of the account,
 * nickname and current image from the shared plugin model, and the other properties hold the zoom,
 * slider and drag offsets that the view binds to, plus a failure text.
 */
using System.Net.Mail;
using System.Windows.Media.Imaging;
using static UserCenter.Defines.UserCenterDefines;
using BI.Event.Defines;

namespace UserCenter.ViewModel
{
    public class EditAvatarModel : ViewModelBase
    {

        
        private BitmapImage _CurrentAvatarImage= null;

        private double _MoveX = 0;
        private double _MoveY = 0;

        /// <summary>
        /// A relative pack URI of the built-in avatar image, used until something else is assigned.
        /// </summary>
        private string _AvatarImageUri = "/GarteDor;component/Images/UserCenter/asus_myasus_avatar.png";

        /// <summary>
        /// The view starts unzoomed at scale 1.0, with the slider centered at 0.5.
        /// </summary>
        private double _Scale = 1.0f;
        private double _SliderValue = 0.5f;
        /// <summary>
        /// The values are copied once, so later changes to the plugin model's profile or image do
        /// not reach this editor.
        /// </summary>
        public EditAvatarModel(UserCenterPluginModel pluginModel, UserCenterRootV3 root) : base(pluginModel, root)
        {
            this.Account = pluginModel.UserProfileData.Login;
            this.NickName = pluginModel.UserProfileData.NickName;
            this.CurrentAvatarImage = pluginModel.UserImage;
        }

        public BitmapImage CurrentAvatarImage
        {
            get
            {
                return _CurrentAvatarImage;
            }
            set
            {
                _CurrentAvatarImage = value;
                NotifyPropertyChanged("CurrentAvatarImage");
            }
        }

        public string AvatarImageUri
        {
            get
            {
                return _AvatarImageUri;
            }
            set
            {
                // Unlike the other setters here, this one notifies only when the value really
                // changes.
                if(_AvatarImageUri != value)
                {
                    _AvatarImageUri = value;
                    NotifyPropertyChanged("AvatarImageUri");
                }
            }
        }

        public double Scale
        {
            get
            {
                return _Scale;

            }
            set
            {
                _Scale = value;
                NotifyPropertyChanged("Scale");
            }
        }

        public double SliderValue
        {
            get
            {
                return _SliderValue;

            }
            set
            {
                _SliderValue = value;
                NotifyPropertyChanged("SliderValue");
            }
        }

        public double MoveX
        {
            get
            {
                return _MoveX;

            }
            set
            {
                _MoveX = value;
                NotifyPropertyChanged("MoveX");
            }
        }

        public double MoveY
        {
            get
            {
                return _MoveY;

            }
            set
            {
                _MoveY = value;
                NotifyPropertyChanged("MoveY");
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no notification, so the view sees only the values set
        /// in the constructor.
        /// </summary>
        public string NickName { get; set; }
        public string Account { get; set; }

        private string _FailReason = "";

        public string FailReason
        {
            get
            {
                return _FailReason;
            }

            set
            {
                _FailReason = value;
                NotifyPropertyChanged("FailReason");
            }
        }

    }
}
