/*
 * A MAUI content view for entering a caliber. It exposes a two-way bindable Text property, and its
 * entry's text-changed handler passes the new text to OnCaliberChanged subscribers. Focusing the
 * entry or clicking the keyboard button controls NumericCtrl's visibility. The event's custom add
 * and remove swap the shared delegate field atomically.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;

namespace PrinoVex.GunCage.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomCaliberControl : ContentView
    {
        /// <summary>
        /// Backing delegate for OnCaliberChanged. It is null while nobody is subscribed, and it is
        /// replaced as a whole, never mutated in place.
        /// </summary>
        private OnCaliberChangedHandler caliberChangedHandler;

        public delegate void OnCaliberChangedHandler(CustomCaliberControl source, string e);

        /// <summary>
        /// Defaults to an empty string and binds two-way, so bound sources receive edits; the
        /// change callback is empty.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(CustomCaliberControl), "",BindingMode.TwoWay, propertyChanged: TextPropertyChanged);
        public CustomCaliberControl()
        {
            InitializeComponent();
        }

        public string Text { 
            get 
            {
                return (string)GetValue(TextProperty) ;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private void EntryCaliber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The local copy keeps a concurrent unsubscribe from nulling the field between the
            // null check and the call.
            OnCaliberChangedHandler tmp = caliberChangedHandler;

            tmp?.Invoke(this, e.NewTextValue);
        }

        public event OnCaliberChangedHandler OnCaliberChanged
        {
            add
            {
                OnCaliberChangedHandler tmp;
                OnCaliberChangedHandler tmp2;
                // Builds the new delegate from a snapshot and stores it only if the field still
                // holds that snapshot; otherwise it retries.
                do
                {
                    tmp = caliberChangedHandler;
                    tmp2 = (OnCaliberChangedHandler)System.Delegate.Combine(tmp, value);
                } while (System.Threading.Interlocked.CompareExchange(ref caliberChangedHandler, tmp2, tmp) != tmp);
            }
            remove
            {
                OnCaliberChangedHandler tmp;
                OnCaliberChangedHandler tmp2;
                do
                {
                    tmp = caliberChangedHandler;
                    tmp2 = (OnCaliberChangedHandler)System.Delegate.Remove(tmp, value);
                } while (System.Threading.Interlocked.CompareExchange(ref caliberChangedHandler, tmp2, tmp) != tmp);
            }
        }

        private void ButtonKeyboard_Clicked(object sender, EventArgs e)
        {
            // Each click flips visibility, so a second click hides the panel again.
            NumericCtrl.IsVisible = !NumericCtrl.IsVisible;
        }

        private void EntryCaliber_Focused(object sender, FocusEventArgs e)
        {
            // Unlike the button, focus only shows the panel and never hides it.
            NumericCtrl.IsVisible = true;
        }
    }
}
