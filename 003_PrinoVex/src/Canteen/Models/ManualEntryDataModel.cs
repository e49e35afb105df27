/*
 * Writes text from a manual-entry keyboard into one attached entry and raises a completion event.
 * A caller attaches an entry, a handler and an id with SetVarEntry, then pushes text through
 * SetPassedEntryText, and should call DetachVarEntry with the same handler so that handler is
 * removed from the event.
 */
using System.Collections.Concurrent;
using PrinoVex.Canteen.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Syncfusion.Maui.Inputs;
using System.Net.NetworkInformation;

namespace PrinoVex.Canteen.Models
{
    public class ManualEntryDataModel
    {
        public delegate void OnTextEntryCompletedHandler(object sender, string? text);
        public event OnTextEntryCompletedHandler? OnTextEntryCompleted;

        private Entry? VarEntry = null;

        /// <summary>
        /// The entry the text is typed for, and the title shown above the keyboard.
        /// </summary>
        public Entry? Entry { get => VarEntry; set => VarEntry = value; }
        public string? Title { get; set; }

        private string? _VarIndexOfMemId;
        public string? VarIndexOfMemId { get => _VarIndexOfMemId; }
         
        public void SetVarEntry(Entry TextEntry, 
                                OnTextEntryCompletedHandler OnEntryCompleted, 
                                string IndexOfMemId) 
        {
            VarEntry = TextEntry;
            // Handlers accumulate, so attaching twice without detaching makes the event fire
            // twice.
            OnTextEntryCompleted += OnEntryCompleted!;

            _VarIndexOfMemId = IndexOfMemId;
        }
        public void DetachVarEntry(OnTextEntryCompletedHandler OnEntryCompleted)
        {
            VarEntry = null;
            OnTextEntryCompleted -= OnEntryCompleted!;

            _VarIndexOfMemId = "";
        }

        public void SetPassedEntryText(string NewText)
        {    
            if (VarEntry is not null)
            { 
                VarEntry.Text = NewText;

                // Only text of exactly 12 characters fires completion; for example, 11 characters
                // just updates the entry.
                if (NewText.Length == 12)
                    StreetAddress();     
            }                     
        }

        public void StreetAddress() 
        {

            // Passes the entry's current text, or null when no entry is attached.
            OnTextEntryCompleted?.Invoke(this, VarEntry?.Text);
        }
    }
}
