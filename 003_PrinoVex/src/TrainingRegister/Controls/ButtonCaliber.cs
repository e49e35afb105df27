/*
 * A button that carries a caliber type value, held in a private backing field.
 */
using PrinoVex.Models;

namespace PrinoVex.TrainingRegister.Controls;

public class ButtonCaliber : Button
{
    private EnumCaliberType _caliberType;

    public EnumCaliberType CaliberType
    {
        get => _caliberType;
        set
        {
            // Any value is stored as given, with no check and no change notification.
            _caliberType = value;
        }
    }
}
