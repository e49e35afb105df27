/*
 * Groups the enumerations used as shared option sets: cash management timing, ammunition stock
 * filters, identity document capture sides, member overview display modes and club roles. Every
 * enum but eMemberOverviewType starts with not_set, so a default-initialized field of those types
 * reads as unset rather than as a real choice.
 */
namespace PrinoVex.Enums
{
    public class GlobalDefaults
    {
        public enum eChashManagementTypes
        {
            not_set,
            SOD,    //Start of day
            EOD     //End of day
        }


        public enum eFilterAmmunitionStock
        {
            not_set,
            all,
            for_sale,
            not_for_sale
        }


        public enum eIdTypes
        {
            not_set,
            pasport,
            id_card_front,
            dod_card_front,
            dod_card_back,
            id_card_back,
            drivers_license_front,
            drivers_license_back,
            completed
        }


        public enum eMemberOverviewType
        {
            /// <summary>
            /// First member, so it is the zero value an unassigned field of this type holds.
            /// </summary>
            None,
            Name,
            MemberOverview,
            GuestMatchShooter
        }

        public enum eRoles
        {
            not_set,
            chairman,
            treasurer,
            secretary,
            weapons_manager,
            ammunition_manager,
            administrator,
            canteen_manager
        }


    }
}
