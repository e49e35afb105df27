/*
 * Holds one tag string and raises change notifications when it is set, so data-bound views
 * refresh.
 */
using System.Reflection.Metadata;
using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.Controls.Models
{
    public class TagModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private string tag;

        public string Tag
        {
            get => tag;
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set => SetProperty(ref tag, value);
        }
    }
}
