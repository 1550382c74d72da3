using System;
using System.ComponentModel;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Helpers
{
    /// <summary>
    /// One button of the navigation window's toolbar (or of its three-dots menu): its id, title,
    /// icon and what a click does.
    /// </summary>
    public class ToolbarButtonModel : INotifyPropertyChanged
    {
        private string _name;
        private PackIconKind _icon;

        public event PropertyChangedEventHandler PropertyChanged;

        public ToolbarButtonModel(int id, string text, PackIconKind icon, Action action)
        {
            Id = id;
            _name = text;
            _icon = icon;
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public int Id { get; }

        public Action Action { get; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public PackIconKind Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Icon)));
            }
        }

        /// <summary>
        /// The menu shows the title.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
