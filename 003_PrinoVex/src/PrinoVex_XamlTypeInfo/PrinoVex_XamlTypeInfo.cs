/*
 * Delegate signatures for creating objects, parsing them from strings, getting and setting values
 * on an instance, adding items to collections or keyed dictionaries, boxing, and static setup.
 */
namespace PrinoVex.PrinoVex_XamlTypeInfo
{
    delegate object Activator();
    delegate void AddToCollection(object instance, object item);
    delegate void AddToDictionary(object instance, object key, object item);
    delegate object CreateFromStringMethod(string args);
    delegate object Getter(object instance);
    delegate object BoxInstanceMethod(object instance);
    delegate void Setter(object instance, object value);
    delegate void StaticInitializer();
}
