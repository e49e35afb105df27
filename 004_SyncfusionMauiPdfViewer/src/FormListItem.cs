/*
 * Gives each combo box option a title and a checked flag, and raises PropertyChanged when
 * IsChecked is set. The combo box list dialog binds its radio buttons to these items and watches
 * them to keep a single option selected.
 */
using Microsoft.Maui.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Syncfusion.Maui.PdfViewer
{
    internal class FormListItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Not observable: a change to Title after binding raises no notification.
        /// </summary>
        public string Title { get; set; }
        private bool isChecked;

        public FormListItem(string title, bool isChecked)
        {
            Title = title;
            // Sets the backing field directly, so the initial state raises no PropertyChanged
            // before anyone has subscribed.
            this.isChecked = isChecked;
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even with an unchanged value, so
                // setting true twice notifies twice.
                isChecked = value;
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
