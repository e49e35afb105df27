/*
 * Static step routines for the XAML type-information provider. They build XamlUserType and
 * XamlMember metadata for WinUI types such as NavigationView, TreeViewNode, IList, Thickness and
 * the NavigationView enums, read and write those controls' properties through object-typed
 * accessors, force type initializers to run, and assemble the list of other metadata providers
 * used for lookups. Every routine reports through its ref integers a, b and c, and most return a
 * default value, so the real result travels out through another ref parameter such as d, f, g or
 * i. The routines share the provider's _xamlMembers dictionary and its _otherProviders list, which
 * is built once and then reused.
 */
namespace PrinoVex.PrinoVex_XamlTypeInfo
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::Microsoft.UI.Xaml;
    using global::Microsoft.UI.Xaml.Controls;
    using global::Microsoft.UI.Xaml.Controls.Primitives;
    using global::Microsoft.UI.Xaml.Data;
    using global::Microsoft.UI.Xaml.Input;
    using global::Microsoft.UI.Xaml.Interop;
    using global::Microsoft.UI.Xaml.Media;
    using global::Microsoft.UI.Xaml.Media.Animation;

    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Builds the metadata for the NavigationViewShoulderNavigationEnabled enum. It creates a
        /// XamlUserType named e for the CLR type f, whose base is the provider's own "System.Enum"
        /// entry, and hooks up a static initializer. The finished type goes out through d and 139
        /// is written to a. The return value is always null, so callers must read d rather than the
        /// result.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType AddOtherMethodgetEncodingName(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlSystemBaseType d,ref string e,ref global::System.Type f,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider g,int i)
        {
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType j=
            new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType(g, e, f,
                        g.GetXamlTypeByName("System.Enum"))
            {
                // The initializer delegate points at the provider's StaticInitializer_29 routine
                // for this same enum, so the enum's type setup can be triggered from the metadata
                // object.
                StaticInitializer = new global::PrinoVex.PrinoVex_XamlTypeInfo.StaticInitializer(g.StaticInitializer_29_NavigationViewShoulderNavigationEnabled)
            }
            ;
            // Each call maps a XAML string to a CLR enum value. For example, markup
            // ShoulderNavigationEnabled="Always" resolves to
            // NavigationViewShoulderNavigationEnabled.Always. These three names are the only
            // values this type registers.
            j.AddEnumValue("WhenSelectionFollowsFocus",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.WhenSelectionFollowsFocus);
            j.AddEnumValue("Always",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Always);
            j.AddEnumValue("Never",global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled.Never);
            // The type is published only after all enum values are added, so whoever reads d sees
            // a complete type.
            d = j;
            a = 139;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        /// <summary>
        /// Copies the member already found in g into the result slot i, then writes 5 to b and 56
        /// to c. It returns null, so the found member is available only through i.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember ChangeIdSerializationInfoEnumerator(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlMember g,ref global::Microsoft.UI.Xaml.Markup.IXamlMember i,string k,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider n)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlMember j=g;
            i=j;
            b=5;
            c=56;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Writes 485 to a and leaves d untouched, so no member is produced. Many member routines
        /// below end with this same value.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember ArgsInArrayStaticIndexRangePartition(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Setter for NavigationView.ShoulderNavigationEnabled. The target d must be a
        /// NavigationView and e must be a boxed NavigationViewShoulderNavigationEnabled; otherwise
        /// the casts throw InvalidCastException. A null e throws NullReferenceException on
        /// unboxing.
        /// </summary>
        static void getValuesetExclude(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).ShoulderNavigationEnabled = (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)e;
            b=0;
        }

        // Property: Children
        static object OnBatchSid(ref int a,ref int b,ref int c,object d)
        {
            // Returns the list that the node's Children property yields, typed as object, and
            // writes 0 to b.
            global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode> e= ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)d).Children;
            b=0;
            return e;
        }

        /// <summary>
        /// Chooses a by the character f: 'P' gives 1*76+329 = 405, and any other character gives
        /// 329.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember setEnvoySinksChannelServicesData(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=(((f=='P'))?1:0) * 76 + 329;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Builds the metadata for the IList type, with a null base type. A collection-add delegate
        /// lets XAML append items to an instance. The type is flagged with SetIsReturnTypeStub
        /// before it is published through d, and 139 is written to a.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType AddressOfMemberTypeNameNative(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlSystemBaseType d,ref string e,ref global::System.Type f,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider g,int i)
        {
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType j=
            new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType(g, e, f,
                        null)
            {
                // CollectionAdd routes each child item through VectorAdd_33_IList. Without it, the
                // parser would have no way to add items to a list-typed property.
                StaticInitializer = new global::PrinoVex.PrinoVex_XamlTypeInfo.StaticInitializer(g.StaticInitializer_33_IList),
                CollectionAdd = new global::PrinoVex.PrinoVex_XamlTypeInfo.AddToCollection(g.VectorAdd_33_IList)
            }
            ;
            j.SetIsReturnTypeStub();
            d = j;
            a = 139;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        /// <summary>
        /// A true f gives 0*1+40 = 40, and false gives 41.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType WindowClassHostDllOemComma(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,string q,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider s)
        {
            a=(((f==true))?0:1) * 1 + 40;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember LinkedSlotIAsyncCausalityTracerStatics(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember DateTimeConstantAttributeKeyStore(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // The comparison uses C# string ==, which is ordinal and case-sensitive. An exact
            // match on the full member name gives 89+352 = 441, while any other name, including
            // null, gives 352.
            a=((g=="Microsoft.UI.Xaml.Controls.NavigationView.AlwaysShowHeader")?1:0) * 89 + 352;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Creates the TemplateSettings member of NavigationView, typed as
        /// NavigationViewTemplateSettings. It is a dependency property with a getter and no setter,
        /// and it is marked read-only, so XAML can read it but not assign it. The member goes out
        /// through d and 485 is written to a.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember AlgorithmTypeCspParameters(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType xamlUserType= (global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType)i.GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            d = new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember(i, "TemplateSettings", "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings");
            d.SetIsDependencyProperty();
            d.Getter = new global::PrinoVex.PrinoVex_XamlTypeInfo.Getter(i.get_40_NavigationView_TemplateSettings);
            d.SetIsReadOnly();
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Setter for IsPaneVisible. The value e must be a boxed bool; null or any other boxed type
        /// throws.
        /// </summary>
        static void ChannelServicesDataAssemblyReferenceDependentAssemblyHashValueSize(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).IsPaneVisible = (bool)e;
            b=0;
        }

        /// <summary>
        /// Reads IsBackEnabled and returns it boxed as object, with b set to 0.
        /// </summary>
        static object TYPEFLAGFREVERSEBINDGuid(ref int a,ref int b,ref int c,object d)
        {
            object e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).IsBackEnabled;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember LowestInitializeNewDomain(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Returns the MenuItems list of the NavigationView as object, which lets XAML add menu
        /// items to it.
        /// </summary>
        static object ISOCurrencySymbolTryAdd(ref int a,ref int b,ref int c,object d)
        {
            global::System.Collections.Generic.IList<object> e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).MenuItems;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember LdelemULSATRUSTINFORMATION(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Writes only b = 5 and c = 55. It differs from ChangeIdSerializationInfoEnumerator in the
        /// value of c and in not copying anything into i.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember CreatePageFilesetScope(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlMember g,ref global::Microsoft.UI.Xaml.Markup.IXamlMember i,string k,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider n)
        {
            b=5;
            c=55;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static object MapTypeIsHighSurrogate(ref int a,ref int b,ref int c,object d)
        {
            // This is the only accessor here whose target is a MAUI type, MauiWinUIApplication,
            // rather than a WinUI control. It returns that object's Application.
            global::Microsoft.Maui.IApplication e = ((global::Microsoft.Maui.MauiWinUIApplication)d).Application;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember ParamDefAddHookChannelUri(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Unlike most routines here, this one returns a real value: the type held in i, with b set
        /// to 0.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType MaxStackSizeIsNumericScalar(ref int a,ref int b,ref int c,global::System.Exception z,ref global::Microsoft.UI.Xaml.Markup.IXamlType e,ref global::Microsoft.UI.Xaml.Markup.IXamlType f,ref global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>.Enumerator g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider k,string n)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType j= i;
            b=0;
            return j;
        }

        static object DoNotAddrOfCspParentWindowHandleFormatDecimal(ref int a,ref int b,ref int c,object d)
        {
            // Returns Header unchanged; it can be any object, including null.
            object e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).Header;
            b=0;
            return e;
        }

        /// <summary>
        /// Saves the type found in e into f, then advances the provider enumerator g. If another
        /// provider remains, a becomes -5+197 = 192; once the list is exhausted, a becomes 197.
        /// Because List&lt;T&gt;.Enumerator is a struct passed by ref, MoveNext advances the
        /// caller's enumerator and not a copy.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType BitFieldEnumToStringDynamicTypeUsage(ref int a,ref int b,ref int c,global::System.Exception z,ref global::Microsoft.UI.Xaml.Markup.IXamlType e,ref global::Microsoft.UI.Xaml.Markup.IXamlType f,ref global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>.Enumerator g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider k,global::System.Type n)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType j= e;
            f=j;
            a=(((g.MoveNext())?1:0) * -5) + 197;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        /// <summary>
        /// The value must be a boxed double exactly. A boxed int such as 640 fails to unbox to
        /// double and throws InvalidCastException.
        /// </summary>
        static void MemberAccessExceptiongetPss(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).ExpandedModeThresholdWidth = (double)e;
            b=0;
        }

        static void MdaDefaultAlias(ref int a,ref int b,ref int c)
        {
            // RuntimeHelpers.RunClassConstructor runs the type's static constructor if it has not
            // yet run. A second call does nothing, so this step can safely repeat.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)
.TypeHandle);
            b=0;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember InformationalVersionDeclaredOnly(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // An exact match on "NavigationView.PaneTitle" gives 47+424 = 471; otherwise a is 424.
            a=((g=="Microsoft.UI.Xaml.Controls.NavigationView.PaneTitle")?1:0) * 47 + 424;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static void SoapAnyUriNameCache(ref int a,ref int b,ref int c)
        {
            // Forces the static initialization of the NavigationViewSelectionFollowsFocus enum, in
            // the same way as MdaDefaultAlias does for the overflow label mode.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)
.TypeHandle);
            b=0;
        }

        static void getUseUserOverridegetEnforceLegacyJapaneseDateParsing(ref int a,ref int b,ref int c)
        {
            // Runs NavigationView's own static constructor, which must happen before its static
            // members are used through this metadata.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView)
.TypeHandle);
            b=0;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember getIsCaseInsensitiveUnauthenticatedPrincipal(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType IsValidTargetTypegetMinute(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,string q,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider s)
        {
            // Writes b = 4 and c = 42 and produces nothing else.
            b=4;
            c=42;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember DoNotExpandEnvironmentNamesNonSpacingMark(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType NativeExceptionPaddingMode(ref int a,ref int b,ref int c,global::System.Exception z,ref global::Microsoft.UI.Xaml.Markup.IXamlType e,ref global::Microsoft.UI.Xaml.Markup.IXamlType f,ref global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>.Enumerator g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider k,global::System.Type n)
        {
            // Advances the enumerator g exactly as BitFieldEnumToStringDynamicTypeUsage does, but
            // does not store any found type first: 192 if more providers remain, 197 at the end.
            a=(((g.MoveNext())?1:0) * -5) + 197;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType RestoreFlowStoreCategoryEnumeration(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider q,global::System.Type s)
        {
            // Returns the cached type from g directly, with b set to 21.
            global::Microsoft.UI.Xaml.Markup.IXamlType j= g;
            b=21;
            return j;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember ContextPropertysetInfrastructure(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // The character 'U' gives 57+290 = 347; any other character gives 290.
            a=(((f=='U'))?1:0) * 57 + 290;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static void NeutralResourcesLanguageAttributeGetCertHash(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)e;
            b=0;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember AddClaimcScodes(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // A match on "NavigationView.IsPaneVisible" gives 50+406 = 456; otherwise a is 406.
            a=((g=="Microsoft.UI.Xaml.Controls.NavigationView.IsPaneVisible")?1:0) * 50 + 406;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static void CustAttrAppDomainInitializer(ref int a,ref int b,ref int c)
        {
            // Thickness is a struct, but its type initializer is forced to run in the same way as
            // those of the classes and enums.
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness)
.TypeHandle);
            b=0;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType mdataCreateNew(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider q,global::System.Type s)
        {
            // A null g, meaning nothing is cached, gives 0*1+12 = 12; a non-null g gives 13.
            a=(((g==null))?0:1) * 1 + 12;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember KeysOrderedAcrossPartitionsPrepareMethod(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType InsertAceRequireDashes(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,string q,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider s)
        {
            // A null or empty name q gives 22; any other string gives 23.
            a=(((string.IsNullOrEmpty(q)))?0:1) * 1 + 22;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember TryRemoveClaimMuiResourceTypeIdIntStringIdsSize(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // A match on PaneToggleButtonStyle gives 80+392 = 472; otherwise a is 392.
            a=((g=="Microsoft.UI.Xaml.Controls.NavigationView.PaneToggleButtonStyle")?1:0) * 80 + 392;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static void KerbTicketLogonGetRuntimeProperty(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).PaneToggleButtonStyle = (global::Microsoft.UI.Xaml.Style)e;
            b=0;
        }

        static void ParentWindowHandleCMSASSEMBLYREFERENCEFLAGVISIBLE(ref int a,ref int b,ref int c,object d,object e)
        {
            ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).IsTitleBarAutoPaddingEnabled = (bool)e;
            b=0;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType StartEventInsert(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider q,global::System.Type s)
        {
            // A true f gives 17, and false gives 18.
            a=(((f==true))?0:1) * 1 + 17;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember EnforceJapaneseEraYearRangesIProgress(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // The character 'C' gives 63+308 = 371; any other character gives 308.
            a=(((f=='C'))?1:0) * 63 + 308;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Creates TreeViewNode.HasUnrealizedChildren, typed "Boolean". Unlike TemplateSettings and
        /// DisplayMode, it is not marked as a dependency property or read-only, and it has both a
        /// getter and a setter, so XAML can assign it.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlMember HashElementDigestValueReverse(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType xamlUserType= (global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType)i.GetXamlTypeByName("Microsoft.UI.Xaml.Controls.TreeViewNode");
            d = new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember(i, "HasUnrealizedChildren", "Boolean");
            d.Getter = new global::PrinoVex.PrinoVex_XamlTypeInfo.Getter(i.get_45_TreeViewNode_HasUnrealizedChildren);
            d.Setter = new global::PrinoVex.PrinoVex_XamlTypeInfo.Setter(i.set_45_TreeViewNode_HasUnrealizedChildren);
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static object YearEndgetOaepSHA(ref int a,ref int b,ref int c,object d)
        {
            // Returns FooterMenuItemsSource as stored, which may be null when no source is bound.
            object e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).FooterMenuItemsSource;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember StoreRelativePathTo(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // A match on "TreeViewNode.Children" gives 80+398 = 478; otherwise a is 398.
            a=((g=="Microsoft.UI.Xaml.Controls.TreeViewNode.Children")?1:0) * 80 + 398;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static object OSVERSIONINFOEXIgnoreCase(ref int a,ref int b,ref int c,object d)
        {
            // Returns AlwaysShowHeader as a boxed bool.
            object e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).AlwaysShowHeader;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember GenericParameterAttributesIsConst(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // A match on "TreeViewNode.IsExpanded" gives 49+434 = 483; otherwise a is 434.
            a=((g=="Microsoft.UI.Xaml.Controls.TreeViewNode.IsExpanded")?1:0) * 49 + 434;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember setWriteTimeoutDataAvailable(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember AssemblyKeyNameAttributeIContextPropertyActivator(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // Creates NavigationView.DisplayMode, typed as NavigationViewDisplayMode. It is a
            // dependency property with only a getter and is marked read-only, so XAML bindings can
            // observe it but never set it.
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType xamlUserType= (global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType)i.GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationView");
            d = new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember(i, "DisplayMode", "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode");
            d.SetIsDependencyProperty();
            d.Getter = new global::PrinoVex.PrinoVex_XamlTypeInfo.Getter(i.get_9_NavigationView_DisplayMode);
            d.SetIsReadOnly();
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static int WeekKerbSULogon(ref int a,ref int b,ref int c,ref int d, global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider e,global::System.Type f)
        {
            // Writes 0 into d and 72 into a. The int return value is always 0 and carries nothing;
            // the result is in d.
            int n = 0;
            d = n;
            a=72;
            return default(int);
        }

        static int SetAuditRuleProtectionSecurityPermissionFlag(ref int a,ref int b,ref int c,ref int d, global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider e,global::System.Type f)
        {
            // Returns -1 directly and writes 0 to b, with no other output.
            int n = -1;
            b = 0;
            return n;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember TypeLibraryGetSymAttribute(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<string, global::Microsoft.UI.Xaml.Markup.IXamlMember> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlMember g,ref global::Microsoft.UI.Xaml.Markup.IXamlMember i,string k,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider n)
        {
            // Monitor.Enter takes the lock on the dictionary e and sets f to true once the lock is
            // held. f must be false on entry, or Monitor.Enter throws ArgumentException.
            global::System.Threading.Monitor.Enter(e,ref f);
            // A hit stores the member in g and gives 0*1+48 = 48; a miss leaves g null and gives
            // 49. A null key k makes Dictionary.TryGetValue throw ArgumentNullException.
            a=(((n._xamlMembers.TryGetValue(k, out g))?0:1) * 1 + 48);
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        // Property: Depth
        static object CommentEnumeratorDropIndices(ref int a,ref int b,ref int c,object d)
        {
            // Returns Depth boxed as object, with b set to 0.
            object e= ((global::Microsoft.UI.Xaml.Controls.TreeViewNode)d).Depth;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType pvReservedObjectAccessRule(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlSystemBaseType d,ref string e,ref global::System.Type f,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider g,int i)
        {
            // Builds TreeViewNode metadata with DependencyObject as its base. An activator lets
            // XAML construct nodes, and a static initializer is hooked up for on-demand setup. The
            // type is marked bindable. It is published through d with a = 139.
            global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType j=
            new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType(g, e, f,
                        g.GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"))
            {
                Activator = new global::PrinoVex.PrinoVex_XamlTypeInfo.Activator(g.Activate_32_TreeViewNode),
                StaticInitializer = new global::PrinoVex.PrinoVex_XamlTypeInfo.StaticInitializer(g.StaticInitializer_32_TreeViewNode)
            }
            ;
            // Only member names are recorded here. The member objects themselves come from the
            // member routines, such as HashElementDigestValueReverse for HasUnrealizedChildren.
            // The seven names are added in alphabetical order.
            j.AddMemberName("Children");
            j.AddMemberName("Content");
            j.AddMemberName("Depth");
            j.AddMemberName("HasChildren");
            j.AddMemberName("HasUnrealizedChildren");
            j.AddMemberName("IsExpanded");
            j.AddMemberName("Parent");
            j.SetIsBindable();
            d = j;
            a = 139;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        // Property: ContentOverlay
        static object IsStateAvailablesetLabel(ref int a,ref int b,ref int c,object d)
        {
            // Returns ContentOverlay, a UIElement that may be null, as object.
            global::Microsoft.UI.Xaml.UIElement e = ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).ContentOverlay;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember RijndaelManagedTransformCSlocals(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            // A match on "NavigationView.MenuItemsSource" gives 78+386 = 464; otherwise a is 386.
            a=((g=="Microsoft.UI.Xaml.Controls.NavigationView.MenuItemsSource")?1:0) * 78 + 386;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        static global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> LockCMSSECTIONIDASSEMBLYREQUESTSECTION(ref int a,ref int b,ref int c,ref global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> d,ref global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider e,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider f)
        {
            // A null _otherProviders gives 177, meaning the list still has to be built by
            // UsagePatternsmculture; an existing list gives 178.
            a=(((f._otherProviders==null))?0:1) * 1 + 177;
            return default(global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>);
        }

        // Property: DisplayMode
        static object tailHighPoprefpop(ref int a,ref int b,ref int c,object d)
        {
            // Returns DisplayMode boxed; this is the getter behind the read-only DisplayMode
            // member.
            object e= ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).DisplayMode;
            b=0;
            return e;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlMember setLargeObjectHeapCompactionModeCompatibleFrameworksMetadataEntryFieldId(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlMember d,ref int e,ref char f,string g,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider i)
        {
            a=485;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlMember);
        }

        /// <summary>
        /// Wraps the name e and type f in a plain XamlSystemBaseType, with no members, activator or
        /// base type, then writes 139 to a.
        /// </summary>
        static global::Microsoft.UI.Xaml.Markup.IXamlType SerializationNameDeletedAccount(ref int a,ref int b,ref int c,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlSystemBaseType d,ref string e,ref global::System.Type f,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider g,int i)
        {
            d =        new global::PrinoVex.PrinoVex_XamlTypeInfo.XamlSystemBaseType(e, f);
            a = 139;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> UsagePatternsmculture(ref int a,ref int b,ref int c,ref global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> d,ref global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider e,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider f)
        {
            // Builds the list of fallback metadata providers in a fixed order: WinUI controls,
            // MAUI compatibility, MAUI controls core, MAUI core, then Syncfusion MAUI core. A List
            // enumerator walks them in this insertion order, so lookups through the provider
            // enumerator try them in this sequence. Each call creates fresh provider instances.
            d = new global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider>();
                 // e is reused as a scratch slot for each new provider before it is added.
                 e = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
            d.Add(e);
            e = new global::Microsoft.Maui.Controls.Compatibility.Compatibility_XamlTypeInfo.XamlMetaDataProvider();
            d.Add(e);
            e = new global::Microsoft.Maui.Controls.Controls_Core_XamlTypeInfo.XamlMetaDataProvider();
            d.Add(e);
            e = new global::Microsoft.Maui.Core_XamlTypeInfo.XamlMetaDataProvider();
            d.Add(e);
            e = new global::Syncfusion.Maui.Core.Syncfusion_Maui_Core_XamlTypeInfo.XamlMetaDataProvider();
            d.Add(e);
            // Caching the list on the provider makes the null check in
            // LockCMSSECTIONIDASSEMBLYREQUESTSECTION see a non-null value later, so the list is
            // built only once.
            f._otherProviders = d;
            b = 0;
            return f._otherProviders;
        }

        static global::Microsoft.UI.Xaml.Markup.IXamlType SEHExceptionTimeZoneInfoOptions(ref int a,ref int b,ref int c,global::System.Exception z,ref global::System.Collections.Generic.Dictionary<global::System.Type, global::Microsoft.UI.Xaml.Markup.IXamlType> e,ref bool f,ref global::Microsoft.UI.Xaml.Markup.IXamlType g,ref global::Microsoft.UI.Xaml.Markup.IXamlType i,ref int k,ref global::PrinoVex.PrinoVex_XamlTypeInfo.XamlUserType n,ref global::Microsoft.UI.Xaml.Markup.IXamlType p,string q,global::PrinoVex.PrinoVex_XamlTypeInfo.XamlTypeInfoProvider s)
        {
            // Writes only b = 3 and returns null.
            b=3;
            return default(global::Microsoft.UI.Xaml.Markup.IXamlType);
        }

        static object LimitExceededGetValueOrDefault(ref int a,ref int b,ref int c,object d)
        {
            // Returns IsBackButtonVisible boxed as object, with b set to 0.
            object e= ((global::Microsoft.UI.Xaml.Controls.NavigationView)d).IsBackButtonVisible;
            b=0;
            return e;
        }
    }
}
