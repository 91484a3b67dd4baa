using System.ComponentModel;

namespace Garvaren.Management.UI
{
    /// <summary>
    /// A bool that controls can bind to, in either sense: Value and its inverse ValueInverted both
    /// raise PropertyChanged when either is set.
    /// </summary>
    public class BooleanEx : INotifyPropertyChanged
    {
        private bool m_value;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value)
                {
                    m_value = value;
                    OnPropertyChanged("Value");
                    OnPropertyChanged("ValueInverted");
                }
            }
        }

        public bool ValueInverted
        {
            get { return !m_value; }
            set { Value = !value; }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
