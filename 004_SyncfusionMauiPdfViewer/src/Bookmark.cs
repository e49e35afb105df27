using System.ComponentModel;
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a bookmark in a PDF document.
    /// </summary>
    public class Bookmark : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty, so a null name passed to the constructor differs from it and is stored.
        /// </summary>
        private string name = string.Empty;
        private int pageNumber = 0;
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Gets the page number associated with the bookmark.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return this.pageNumber;
            }
            // Set only by the constructor and never raises PropertyChanged, so the bookmark's page
            // is fixed once it is created.
            private set
            {
                this.pageNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the bookmark.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // An equal name returns early, so no notification is raised for it.
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
                }
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Bookmark"/> class with the specified name and page number.
        /// </summary>
        /// <param name="name">The name of the bookmark.</param>
        /// <param name="pageNumber">The page number associated with the bookmark.</param>
        public Bookmark(string name,int pageNumber)
        {
            // No handler can be attached yet, so the event raised here goes unheard.
            this.Name = name;
            this.PageNumber= pageNumber;
        }
    }
}
