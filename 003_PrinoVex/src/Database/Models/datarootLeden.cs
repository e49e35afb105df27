/*
 * Holds one member record that XmlSerializer reads from or writes to XML. Each public property
 * maps to one child element. Where an XmlElement attribute is present, its text is the element
 * name, including any spaces, hyphens or slashes. Otherwise the property name is used. Most
 * values, dates among them, are kept as raw strings. A few fields are ints and must hold parseable
 * numbers.
 */
namespace PrinoVex.Database.Models
{
    /// <summary>
    /// With AnonymousType set to true, XmlSerializer treats the class as an element's inline schema
    /// type rather than as a named type of its own.
    /// </summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class datarootLeden
    {
        /// <summary>
        /// An int property stays 0 when its element is absent. Element text that does not parse as
        /// an integer makes deserialization throw instead.
        /// </summary>
        public int Rec { get; set; }

        /// <summary>
        /// Element names must match the XML exactly, including case and spacing. Once the attribute
        /// is set, the property name plays no part in matching.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Lid NR")]
        public int LidNR { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("KNSA-NR")]
        public string KNSANR { get; set; }

        /// <summary>
        /// When serializing, a string property that is null writes no element at all. The
        /// empty-string defaults further down write an empty element instead.
        /// </summary>
        public string Naam { get; set; }

        public string Voornamen { get; set; }

        public string VL { get; set; }

        public string Roepnaam { get; set; }

        /// <summary>
        /// Dates stay as strings, so no date format is checked here. Any parsing is left to whoever
        /// reads the value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Geb-Dat")]
        public string GebDat { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Geb-PL")]
        public string GebPL { get; set; }

        public string Adres { get; set; }

        public string PC { get; set; }

        public string Woonplaats { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("E Mail")]
        public string EMail { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Tel-Prive")]
        public string TelPrive { get; set; }

        public string Mobiel { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Bank NR")]
        public string BankNR { get; set; }

        /// <summary>
        /// This element name has two spaces between its words and must match the source verbatim.
        /// DataType "integer" on a string property keeps the xsd:integer value as text, so numbers
        /// of any length are preserved.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Pasnummer  DBBO", DataType = "integer")]
        public string PasnummerDBBO { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Geldig tot")]
        public string Geldigtot { get; set; }

        /// <summary>
        /// Like the other int fields, an empty element here fails to parse rather than becoming 0.
        /// </summary>
        public int EHBO { get; set; }

        public int AED { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Paspoort/ID kaart/Rijbewijs")]
        public string PaspoortIDkaartRijbewijs { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Nummer ID")]
        public string NummerID { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Lid-Cat")]
        public int LidCat { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("KNSA contributief")]
        public string KNSAcontributief { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Hoofdlid KNSA bij")]
        public string HoofdlidKNSAbij { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Club Nr")]
        public string ClubNr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Verlof-NR")]
        public string VerlofNR { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Gem-v-Afgifte")]
        public string GemvAfgifte { get; set; }

        public string Geslacht { get; set; }

        public string Relatie { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-Naam")]
        public string RNaam { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-Adres")]
        public string RAdres { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-PC")]
        public string RPC { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-Woonplaats")]
        public string RWoonplaats { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-Telfoonnr")]
        public string RTelfoonnr { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("R-Mobiel")]
        public string RMobiel { get; set; }

        public string Contributie { get; set; }

        public int Betaald { get; set; }

        /// <summary>
        /// This element name also contains a double space.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Bet  per")]
        public string Betper { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Bet Dat")]
        public string BetDat { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Datum inschrijven")]
        public string Datuminschrijven { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Dat-Lid")]
        public string DatLid { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Geen e-mail")]
        public int Geenemail { get; set; }

        public string Afbeelding { get; set; }

        /// <summary>
        /// The element name and the property name differ. Only the name given in the attribute is
        /// matched during reading and writing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Deelnemers SYTAREX/wedstrijd")]
        public int DeelnemersICCwedstrijd { get; set; }

        public int vrijwilligers { get; set; }

        public int Ledenlijst { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Eigen Wapen")]
        public int EigenWapen { get; set; }

        /// <summary>
        /// With no attribute, the element is named s_GUID, exactly like the property.
        /// </summary>
        public string s_GUID { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Ranking KNSA/SYTAREX elders")]
        public int RankingKNSAICCelders { get; set; }

        /// <summary>
        /// From here on, string properties have backing fields that start as an empty string. An
        /// absent element therefore leaves an empty string, not the null that the auto-properties
        /// above keep.
        /// </summary>
        private string bijzonderheden = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Bijzonderheden")]
        public string Bijzonderheden
        {
            get => bijzonderheden;
            set => bijzonderheden = value;
        }


        private string d_a_Lid = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("D-A-Lid")]
        public string D_A_Lid
        {
            get => d_a_Lid;
            set => d_a_Lid = value;
        }

        private string functieBRIVEVIO = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Functie-BRIVEVIO")]
        public string FunctieBRIVEVIO
        {
            get => functieBRIVEVIO;
            set => functieBRIVEVIO = value;
        }

        /// <summary>
        /// The setter stores whatever it is given, including null. The empty-string default
        /// therefore holds only when the element is missing, not when null is assigned.
        /// </summary>
        private string bloedgroep = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Bloedgroep")]
        public string Bloedgroep
        {
            get => bloedgroep;
            set => bloedgroep = value;
        }

        

        private string opmerking = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Opmerking")]
        public string Opmerking
        {
            get => opmerking;
            set => opmerking = value;
        }

       

        private string reg_Marine = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Reg-Marine")]
        public string Reg_Marine
        {
            get => reg_Marine;
            set => reg_Marine = value;
        }

        

        private string s_Lid = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("S-Lid")]
        public string S_Lid
        {
            get => s_Lid;
            set => s_Lid = value;
        }

        

        /// <summary>
        /// Because the field starts empty, concatenating this value needs no null check when its
        /// element was missing from the XML.
        /// </summary>
        private string tussenvoegsel = string.Empty;
        [System.Xml.Serialization.XmlElementAttribute("Tussenvoegsel")]
        public string Tussenvoegsel
        {
            get => tussenvoegsel;
            set => tussenvoegsel = value;
        }

  
    }
}
