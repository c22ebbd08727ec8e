// Stand-in for the maker's contact-history model (namespace Ema.Model, shipped in BriveriaApi): a conversation
// row of a list that can be expanded.
using System.ComponentModel;

namespace Ema.Model
{
    public class ContactConversationItem : INotifyPropertyChanged
    {
        private bool m_Expanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Expanded
        {
            get { return m_Expanded; }
            set
            {
                m_Expanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Expanded)));
            }
        }
    }
}
