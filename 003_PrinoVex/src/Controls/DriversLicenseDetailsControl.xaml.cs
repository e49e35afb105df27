/*
 * Holds three bindable string values (first names, surname and city of residence) that a host page
 * can set or bind from XAML. Each starts as null and flows one way by default, from the binding
 * source into the control. When the okay button handler runs, the control raises its completion
 * event. The event carries no data, so a listener that needs the values must get them some other
 * way.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace PrinoVex.Controls
{
    public partial class DriversLicenseDetailsControl : ContentView
    {
        /// <summary>
        /// The control passes itself as the source, so one handler subscribed to several instances
        /// can tell which one finished.
        /// </summary>
        public delegate void OnCompletedHandler(DriversLicenseDetailsControl source, EventArgs e);

        /// <summary>
        /// Bindings and XAML setters find this property by the registered name "FirstNames". With
        /// OneWay as the default, a value changed inside the control is not pushed back to a bound
        /// source unless the binding asks for TwoWay.
        /// </summary>
        public static readonly BindableProperty FirstNamesProperty = BindableProperty.Create(propertyName: "FirstNames",
                                                                   returnType: typeof(string),
                                                                   declaringType: typeof(DriversLicenseDetailsControl),
                                                                   defaultValue: null,
                                                                   defaultBindingMode: BindingMode.OneWay,
                                                                   validateValue: null,
                                                                   propertyChanged: FirstNamesPropertyChanged);
        /// <summary>
        /// Bindings must use the registered name "SurName" exactly, including its capital N, or the
        /// property will not be found.
        /// </summary>
        public static readonly BindableProperty SurNameProperty = BindableProperty.Create(propertyName: "SurName",
                                                                   returnType: typeof(string),
                                                                   declaringType: typeof(DriversLicenseDetailsControl),
                                                                   defaultValue: null,
                                                                   defaultBindingMode: BindingMode.OneWay,
                                                                   validateValue: null,
                                                                   propertyChanged: SurNamePropertyChanged);
        /// <summary>
        /// The same registration pattern as the other two properties; a binding that never supplies
        /// a value leaves it null.
        /// </summary>
        public static readonly BindableProperty CityOfResidenceProperty = BindableProperty.Create(propertyName: "CityOfResidence",
                                                                   returnType: typeof(string),
                                                                   declaringType: typeof(DriversLicenseDetailsControl),
                                                                   defaultValue: null,
                                                                   defaultBindingMode: BindingMode.OneWay,
                                                                   validateValue: null,
                                                                   propertyChanged: CityOfResidencePropertyChanged);
        public DriversLicenseDetailsControl()
        {
            // Builds the view tree declared in the XAML. It must run before any named element from
            // that markup is used.
            InitializeComponent();
        }

        /// <summary>Gets or sets the First Names.</summary>
        /// <value>The First Names.</value>
        private string FirstNames
        {
            // Casting a null object to string succeeds, so reading before anything is set returns
            // null rather than throwing.
            get { return (string)GetValue(FirstNamesProperty); }
            set { SetValue(FirstNamesProperty, value); }
        }
        /// <summary>Gets or sets the Surname.</summary>
        /// <value>The Surname.</value>
        private string SurName
        {
            get { return (string)GetValue(SurNameProperty); }
            set { SetValue(SurNameProperty, value); }
        }
        /// <summary>Gets or sets the City of residence.</summary>
        /// <value>The City of residence.</value>
        private string CityOfResidence
        {
            get { return (string)GetValue(CityOfResidenceProperty); }
            set { SetValue(CityOfResidenceProperty, value); }
        }

        private static void FirstNamesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void SurNamePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private static void CityOfResidencePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        private void ButtonOkay_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call skips raising when no handler is subscribed.
            // EventArgs.Empty avoids allocating new arguments on each click.
            OnCompleted?.Invoke(this, EventArgs.Empty);
        }

        //event
        public event OnCompletedHandler? OnCompleted;
    }
}
