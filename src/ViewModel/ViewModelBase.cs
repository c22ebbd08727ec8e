/*
 * Serves as the base for the view models. It keeps the plugin model and root passed in, raises
 * PropertyChanged for whichever property called NotifyPropertyChanged, and holds the flow
 * direction chosen from the plugin model. It also writes log entries tagged with ClassName and the
 * calling member. Subclasses replace ClassName in their constructors so their log lines carry
 * their own prefix.
 */
using System;

using System.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

using UserCenter.Utils;

using BriveriaApi;

namespace UserCenter.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public UserCenterPluginModel PluginModel;
        public UserCenterRootV3 Root;

        protected string ClassName = "VMBase";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so a setter calls this with no
        /// argument. The null-conditional invoke skips raising the event when nothing is
        /// subscribed.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private FlowDirection _CurrentFlowDirection;

        public FlowDirection CurrentFlowDirection
        {
            get { return _CurrentFlowDirection; }
            set
            {
                _CurrentFlowDirection = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// pluginModel is dereferenced here, so it must not be null. The backing field is set
        /// directly, so no notification fires during construction.
        /// </summary>
        protected ViewModelBase(UserCenterPluginModel pluginModel, UserCenterRootV3 root)
        {
            PluginModel = pluginModel;
            Root = root;

            _CurrentFlowDirection = pluginModel.FlowDirectionR2L ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }

        protected void WriteLog(string message,
           [CallerMemberName] string caller = "",
           [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountLog(message, ClassName + "." + caller, line);
        }

        protected void WriteDebugLog(string message,
           [CallerMemberName] string caller = "",
           [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountDebugLog(message, ClassName + "." + caller, line);
        }

        /// <summary>
        /// Writes one line per frame as " =&gt; Method, File : Line". File and line appear only
        /// when the stack trace was built with file info and symbols are present; otherwise they
        /// show as empty and 0. No line number is passed to the log.
        /// </summary>
        protected void WriteStackTraceLog(string message, System.Diagnostics.StackTrace stackTrace,
            [CallerMemberName] string caller = "")
        {
            StringBuilder builder = new StringBuilder();
            foreach (var frame in stackTrace.GetFrames())
            {
                builder.Append(String.Format(" => {0}, {1} : {2}\n", frame.GetMethod().Name, frame.GetFileName(), frame.GetFileLineNumber()));
            }
            MiscUtils.WriteAccountLog(message + " at \n" + builder.ToString(), ClassName + "." + caller);
        }

        protected void WriteStackTraceDebugLog(string message, System.Diagnostics.StackTrace stackTrace,
          [CallerMemberName] string caller = "")
        {
        }

        protected void WriteExceptionLog(Exception ex, string prefix = "",
          [CallerMemberName] string caller = "",
          [CallerLineNumber] int line = -1)
        {
            MiscUtils.WriteAccountExceptionLog(ex, prefix, ClassName + "." + caller, line);
        }

        /// <summary>
        /// Item type for combo boxes. ToString returns DisplayText, so a ComboBox without an item
        /// template shows that text. User1 to User3 carry extra strings chosen by the caller and
        /// default to empty.
        /// </summary>
        public class ComboBoxItemInfo
        {
            /// <summary>
            /// A public field that the constructor doesn't set, so it stays 0 until assigned.
            /// </summary>
            public int _SortIndex;
            public string DisplayText { get; set; }
            public string User1 { get; set; }
            public string User2 { get; set; }
            public string User3 { get; set; }

            public ComboBoxItemInfo(string text, string user1 = "", string user2 = "", string user3 = "")
            {
                DisplayText = text;
                User1 = user1;
                User2 = user2;
                User3 = user3;
            }

            public override string ToString()
            {
                return DisplayText;
            }
        }
    }
}
