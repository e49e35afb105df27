/*
 * Holds the fields behind an ID scan screen in a CommunityToolkit ObservableObject and works on
 * them through static helpers, each taking the view model and three int counters by ref. Readers
 * copy a field out. Writers raise PropertyChanging, store the value and raise PropertyChanged.
 * Comparers set nextState to a fixed base number, plus one when the stored value already equals
 * the incoming one. Every helper except the comparers writes 0 to status, while comparers leave
 * status as it was. Each of the thirteen scalar fields has one reader, one writer and one
 * comparer, and the two string collections have readers only.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace PrinoVex.Models
{
    /// <summary>
    /// ObservableObject supplies the OnPropertyChanging and OnPropertyChanged calls that the
    /// writers use, so listeners on INotifyPropertyChanging and INotifyPropertyChanged hear about
    /// every write made through those writers.
    /// </summary>
    public class IDScanPageViewModel : ObservableObject
    {
        /// <summary>
        /// Readonly, so the reference set at construction cannot be swapped later. GetDetailsList
        /// returns this same instance, and item additions or removals reach bindings through the
        /// collection's own CollectionChanged event, not through PropertyChanged.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<System.String> _ID_DetailsList;

        /// <summary>
        /// A second list with the same rules, handed out by GetImageDetailsList.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<System.String> _ID_ImageDetailsList;

        private System.String _typeOfID;

        private System.String _idNumber;

        private System.String _surname;

        private System.String _initials;

        /// <summary>
        /// Kept as text, not DateTime, and no helper in this class checks its shape.
        /// </summary>
        private System.String _dateOfBirth;

        private System.String _gender;

        private System.String _validUntil;

        /// <summary>
        /// False until SetIsBusy stores another value, since no initializer sets it.
        /// </summary>
        private System.Boolean _isBusy;

        /// <summary>
        /// The five layout doubles start at 0.0, and each changes only through its own writer.
        /// </summary>
        private System.Double _imageEditorHeight;

        private System.Double _busyIndicatorHeight;

        private System.Double _busyIndicatorWidth;

        private System.Double _imageHeight;

        private System.Double _imageWidth;

        /// <summary>
        /// Leaves 45 in nextState when the stored height differs and 46 when it matches. With 300.0
        /// stored, 300.0 gives 46 and 250.0 gives 45. EqualityComparer&lt;double&gt;.Default treats
        /// NaN as equal to NaN and 0.0 as equal to -0.0, so both of those pairs give 46.
        /// </summary>
        private static void CompareImageEditorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            // Multiplying by 1 leaves the 0 or 1 from the ternary unchanged, so the result is only
            // ever the base or the base plus one.
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(viewModel._imageEditorHeight, value) ? 1 : 0) * 1 + 45);
            nextState = state;
        }

        /// <summary>
        /// PropertyChanging fires while _initials still holds the old text, and PropertyChanged
        /// fires after the new text is in place. No equality test runs, so storing the current
        /// value again still raises both events. CompareInitials gives that test to a caller that
        /// wants it.
        /// </summary>
        private static void SetInitials(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Initials);
            viewModel._initials = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Initials);
            // Among the three counters only status is written; nextState keeps whatever the caller
            // passed in.
            status = 0;
        }

        /// <summary>
        /// Stores the expiry text exactly as given, so null or a malformed string is stored and
        /// announced like any other value.
        /// </summary>
        private static void SetValidUntil(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.ValidUntil);
            viewModel._validUntil = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.ValidUntil);
            status = 0;
        }

        /// <summary>
        /// Follows the same notification order as the other writers, using the Gender entries of
        /// the toolkit's cached event args.
        /// </summary>
        private static void SetGender(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Gender);
            viewModel._gender = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Gender);
            status = 0;
        }

        /// <summary>
        /// Its only effect is writing 0 to status; _isBusy and nextState keep their values.
        /// </summary>
        private static void BoolChangeHook(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Boolean value)
        {
            status = 0;
        }

        /// <summary>
        /// Returns 0.0 until SetImageHeight has run, since that writer is the only code here that
        /// assigns _imageHeight.
        /// </summary>
        private static System.Double GetImageHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Double imageHeight = viewModel._imageHeight;
            status = 0;
            return imageHeight;
        }

        /// <summary>
        /// Reads the width as stored, with no scaling, and resets status to 0.
        /// </summary>
        private static System.Double GetBusyIndicatorWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Double busyIndicatorWidth = viewModel._busyIndicatorWidth;
            status = 0;
            return busyIndicatorWidth;
        }

        /// <summary>
        /// Writes 0 to status and changes no field of the view model.
        /// </summary>
        private static void DoubleChangeHook1(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            status = 0;
        }

        private static void DoubleChangeHook2(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            status = 0;
        }

        /// <summary>
        /// No parse or format check happens here, so any string, including null, becomes the stored
        /// date of birth.
        /// </summary>
        private static void SetDateOfBirth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.DateOfBirth);
            viewModel._dateOfBirth = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.DateOfBirth);
            status = 0;
        }

        /// <summary>
        /// Hands back the live collection rather than a copy, so items a caller adds or removes
        /// change what the view model holds.
        /// </summary>
        private static global::System.Collections.ObjectModel.ObservableCollection<global::System.String> GetImageDetailsList(ref global::System.Int32 nextState, ref global::System.Int32 status, ref global::System.Int32 reserved, global::PrinoVex.Models.IDScanPageViewModel viewModel)
        {
                global::System.Collections.ObjectModel.ObservableCollection<global::System.String> observableCollection = viewModel._ID_ImageDetailsList;
                status = 0;
                return observableCollection;
        }

        /// <summary>
        /// Returns the expiry text unchanged; it is null until SetValidUntil stores something.
        /// </summary>
        private static System.String GetValidUntil(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String validUntil = viewModel._validUntil;
            status = 0;
            return validUntil;
        }

        /// <summary>
        /// Returns the stored ID type text; status becomes 0 and nextState is untouched.
        /// </summary>
        private static System.String GetTypeOfID(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String typeOfID = viewModel._typeOfID;
            status = 0;
            return typeOfID;
        }

        /// <summary>
        /// Like the other string hooks, it writes 0 to status and does nothing else.
        /// </summary>
        private static void StringChangeHook1(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Leaves 21 when the texts differ and 22 when they match.
        /// EqualityComparer&lt;string&gt;.Default compares ordinally and case-sensitively. Two
        /// dates that differ only by a leading zero or by separator therefore give 21, and null
        /// against null gives 22.
        /// </summary>
        private static void CompareDateOfBirth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._dateOfBirth, value) ? 1 : 0) * 1 + 21);
            nextState = state;
        }

        /// <summary>
        /// Leaves 33 for a different height and 34 for an equal one. Unlike the writers, it raises
        /// no events and changes no field.
        /// </summary>
        private static void CompareImageHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(viewModel._imageHeight, value) ? 1 : 0) * 1 + 33);
            nextState = state;
        }

        /// <summary>
        /// Leaves 29 when the expiry text differs and 30 when it is the same string.
        /// </summary>
        private static void CompareValidUntil(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._validUntil, value) ? 1 : 0) * 1 + 29);
            nextState = state;
        }

        private static void StringChangeHook2(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Leaves 53 for a different width and 54 for an equal one, using the same exact double
        /// comparison as the height checks.
        /// </summary>
        private static void CompareBusyIndicatorWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(viewModel._busyIndicatorWidth, value) ? 1 : 0) * 1 + 53);
            nextState = state;
        }

        /// <summary>
        /// Case matters here: with "M" stored, "M" gives 26 while "m" gives 25.
        /// </summary>
        private static void CompareGender(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._gender, value) ? 1 : 0) * 1 + 25);
            nextState = state;
        }

        private static void StringChangeHook3(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Raises both events even when value already equals _isBusy; CompareIsBusy reports that
        /// case as 42.
        /// </summary>
        private static void SetIsBusy(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Boolean value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.IsBusy);
            viewModel._isBusy = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.IsBusy);
            status = 0;
        }

        /// <summary>
        /// Stores the surname as passed, with no trimming or case change, between the two
        /// notifications.
        /// </summary>
        private static void SetSurname(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.Surname);
            viewModel._surname = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.Surname);
            status = 0;
        }

        /// <summary>
        /// The events carry the toolkit's BusyInidicatorHeight entries, so listeners match that
        /// spelling rather than the field name.
        /// </summary>
        private static void SetBusyIndicatorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.BusyInidicatorHeight);
            viewModel._busyIndicatorHeight = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.BusyInidicatorHeight);
            status = 0;
        }

        private static void StringChangeHook4(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        private static void DoubleChangeHook3(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            status = 0;
        }

        /// <summary>
        /// Returns null until SetGender has stored a value.
        /// </summary>
        private static System.String GetGender(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String gender = viewModel._gender;
            status = 0;
            return gender;
        }

        /// <summary>
        /// Returns the current editor height, which is 0.0 before SetImageEditorHeight runs.
        /// </summary>
        private static System.Double GetImageEditorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Double imageEditorHeight = viewModel._imageEditorHeight;
            status = 0;
            return imageEditorHeight;
        }

        private static void StringChangeHook5(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Uses the same three steps as the other writers (announce, store, announce) with the
        /// TypeOfID cached args.
        /// </summary>
        private static void SetTypeOfID(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.TypeOfID);
            viewModel._typeOfID = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.TypeOfID);
            status = 0;
        }

        /// <summary>
        /// Returns the same instance on every call, since _ID_DetailsList is readonly.
        /// </summary>
        private static global::System.Collections.ObjectModel.ObservableCollection<global::System.String> GetDetailsList(ref global::System.Int32 nextState, ref global::System.Int32 status, ref global::System.Int32 reserved, global::PrinoVex.Models.IDScanPageViewModel viewModel)
        {
                global::System.Collections.ObjectModel.ObservableCollection<global::System.String> observableCollection = viewModel._ID_DetailsList;
                status = 0;
                return observableCollection;
        }

        /// <summary>
        /// Raises both ImageEditorHeight events even if the height is unchanged;
        /// CompareImageEditorHeight gives 46 in that case.
        /// </summary>
        private static void SetImageEditorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.ImageEditorHeight);
            viewModel._imageEditorHeight = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.ImageEditorHeight);
            status = 0;
        }

        /// <summary>
        /// Announces the change under the ID_Number cached args, whose spelling differs from the
        /// field _idNumber.
        /// </summary>
        private static void SetIdNumber(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.ID_Number);
            viewModel._idNumber = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.ID_Number);
            status = 0;
        }

        /// <summary>
        /// Returns the initials text as last stored by SetInitials.
        /// </summary>
        private static System.String GetInitials(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String initials = viewModel._initials;
            status = 0;
            return initials;
        }

        /// <summary>
        /// Width and height have separate writers, so setting both raises two pairs of events. A
        /// listener on the first pair sees the new width together with the old height.
        /// </summary>
        private static void SetImageWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.ImageWidth);
            viewModel._imageWidth = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.ImageWidth);
            status = 0;
        }

        private static void DoubleChangeHook4(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            status = 0;
        }

        /// <summary>
        /// Raises the ImageHeight events around the store, so setting the same height twice fires
        /// both pairs each time.
        /// </summary>
        private static void SetImageHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.ImageHeight);
            viewModel._imageHeight = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.ImageHeight);
            status = 0;
        }

        /// <summary>
        /// Returns false until SetIsBusy stores true.
        /// </summary>
        private static System.Boolean GetIsBusy(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Boolean isBusy = viewModel._isBusy;
            status = 0;
            return isBusy;
        }

        /// <summary>
        /// Returns the raw text; turning it into a date is left to whoever reads it.
        /// </summary>
        private static System.String GetDateOfBirth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String dateOfBirth = viewModel._dateOfBirth;
            status = 0;
            return dateOfBirth;
        }

        /// <summary>
        /// Returns the stored busy indicator height, which defaults to 0.0.
        /// </summary>
        private static System.Double GetBusyIndicatorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Double busyIndicatorHeight = viewModel._busyIndicatorHeight;
            status = 0;
            return busyIndicatorHeight;
        }

        /// <summary>
        /// Leaves 49 for a different height and 50 for an equal one.
        /// </summary>
        private static void CompareBusyIndicatorHeight(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(viewModel._busyIndicatorHeight, value) ? 1 : 0) * 1 + 49);
            nextState = state;
        }

        private static void StringChangeHook6(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Returns the width stored by SetImageWidth, or 0.0 before then.
        /// </summary>
        private static System.Double GetImageWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.Double imageWidth = viewModel._imageWidth;
            status = 0;
            return imageWidth;
        }

        /// <summary>
        /// Leaves 17 when the initials differ and 18 when they match; "AB" against "ab" counts as
        /// different.
        /// </summary>
        private static void CompareInitials(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._initials, value) ? 1 : 0) * 1 + 17);
            nextState = state;
        }

        /// <summary>
        /// Returns the stored surname, or null before SetSurname runs.
        /// </summary>
        private static System.String GetSurname(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String surname = viewModel._surname;
            status = 0;
            return surname;
        }

        /// <summary>
        /// Leaves 5 for a different ID type and 6 for the same one. Across the thirteen comparers
        /// the bases run 5, 9, 13 and so on up to 53 in steps of four, so no two comparers can
        /// leave the same nextState.
        /// </summary>
        private static void CompareTypeOfID(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._typeOfID, value) ? 1 : 0) * 1 + 5);
            nextState = state;
        }

        /// <summary>
        /// Leaves 41 when value differs from _isBusy and 42 when it matches. With false stored,
        /// true gives 41.
        /// </summary>
        private static void CompareIsBusy(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Boolean value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Boolean>.Default.Equals(viewModel._isBusy, value) ? 1 : 0) * 1 + 41);
            nextState = state;
        }

        /// <summary>
        /// Announces the change under the BusyInidicatorWidth cached args, and then status becomes
        /// 0.
        /// </summary>
        private static void SetBusyIndicatorWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            viewModel.OnPropertyChanging(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangingArgs.BusyInidicatorWidth);
            viewModel._busyIndicatorWidth = value;
            viewModel.OnPropertyChanged(global::CommunityToolkit.Mvvm.ComponentModel.__Internals.__KnownINotifyPropertyChangedArgs.BusyInidicatorWidth);
            status = 0;
        }

        /// <summary>
        /// Returns the ID number text as stored, with no format check.
        /// </summary>
        private static System.String GetIdNumber(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel)
        {
            System.String idNumber = viewModel._idNumber;
            status = 0;
            return idNumber;
        }

        private static void StringChangeHook7(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            status = 0;
        }

        /// <summary>
        /// Leaves 13 when the surnames differ and 14 when they match; a trailing space is enough to
        /// make them differ.
        /// </summary>
        private static void CompareSurname(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._surname, value) ? 1 : 0) * 1 + 13);
            nextState = state;
        }

        /// <summary>
        /// Leaves 9 for a different ID number and 10 for the same one; null against an empty string
        /// counts as different.
        /// </summary>
        private static void CompareIdNumber(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.String value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.String>.Default.Equals(viewModel._idNumber, value) ? 1 : 0) * 1 + 9);
            nextState = state;
        }

        /// <summary>
        /// Writes 0 to status only.
        /// </summary>
        private static void DoubleChangeHook5(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            status = 0;
        }

        /// <summary>
        /// Leaves 37 for a different width and 38 for an equal one. Because the double comparison
        /// is exact, 120.0 stored against 120.0000001 gives 37.
        /// </summary>
        private static void CompareImageWidth(ref System.Int32 nextState, ref System.Int32 status, ref System.Int32 reserved, PrinoVex.Models.IDScanPageViewModel viewModel, System.Double value)
        {
            global::System.Int32 state = ((global::System.Collections.Generic.EqualityComparer<global::System.Double>.Default.Equals(viewModel._imageWidth, value) ? 1 : 0) * 1 + 37);
            nextState = state;
        }
    }
}
