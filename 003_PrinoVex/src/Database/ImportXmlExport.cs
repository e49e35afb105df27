/*
 * Merges member data from an XML export into the database without overwriting anything already
 * stored. The XML text is deserialized into a dataroot, and each Leden entry is matched to a
 * stored member by LidNR through DatabaseEngine. An entry is accepted only if the names agree,
 * ignoring letter case. For a matched member, eight text fields are copied from the import only
 * where the stored value is blank and the imported one is not. Each member that changed gets one
 * log line listing the filled fields and is saved through SaveMember.
 */
using PrinoVex.Database.Models;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.IO;

namespace PrinoVex.Database
{
    internal class ImportXmlExport
    {
        private readonly ILogger<ImportXmlExport> _Log = App.Engine.LogFactory.CreateLogger<ImportXmlExport>();

        public ImportXmlExport()
        {
        }

        public async Task GetMembers(string xml, DatabaseEngine db)
        {
            string myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            using var writer = new System.IO.StreamWriter(
                System.IO.Path.Combine(myDocuments, "ConversionLog.txt"), false);

            XmlSerializer serializer = new XmlSerializer(typeof(dataroot));
            using (StringReader reader = new StringReader(xml))
            {
                // The as cast yields null instead of throwing when the result is not a dataroot,
                // and then nothing is imported.
                var root = serializer.Deserialize(reader) as dataroot;
                if (root == null) return;

                foreach (var rootMember in root.Leden)
                {
                    // A null result means no stored member has this number, so the entry is
                    // skipped and the import never creates members.
                    ShooterDataModel? member = await db.GetMemberDataByMemberID(rootMember.LidNR);
                    bool bToUpdate = false;
                    // The name check stops a number that points at a different person from being
                    // filled in: an entry with a blank name, or a name that differs beyond letter
                    // case, changes nothing.
                    if (member != null && !string.IsNullOrWhiteSpace(rootMember.Naam) && rootMember.Naam.ToLower().CompareTo(member.Naam.ToLower()) == 0)
                    {
                        // The log line starts with the imported name and number, and each filled
                        // field appends "Field : old -> new,".
                        string logMessage =
                            rootMember.Naam + "," + rootMember.LidNR.ToString() + ",";

                        // The same fill-only rule is repeated for each field below: stored text
                        // wins unless it is blank, so running the same import again fills nothing
                        // new. Example: an empty stored Bloedgroep and an imported "A" append
                        // "Bloedgroep :  -> A," and set the field to "A".
                        if (string.IsNullOrWhiteSpace(member.Bijzonderheden) && !string.IsNullOrWhiteSpace(rootMember.Bijzonderheden))
                        {
                            logMessage += "Bijzonderheden : " + 
                                member.Bijzonderheden + " -> " + rootMember.Bijzonderheden + ",";
                            member.Bijzonderheden = rootMember.Bijzonderheden;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.Bloedgroep) && !string.IsNullOrWhiteSpace(rootMember.Bloedgroep))
                        {
                            logMessage += "Bloedgroep : " +
                                member.Bloedgroep + " -> " + rootMember.Bloedgroep + ",";
                            member.Bloedgroep = rootMember.Bloedgroep;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.D_A_Lid) && !string.IsNullOrWhiteSpace(rootMember.D_A_Lid))
                        {
                            logMessage += "D_A_Lid : " +
                                member.D_A_Lid + " -> " + rootMember.D_A_Lid + ",";
                            member.D_A_Lid = rootMember.D_A_Lid;
                            bToUpdate = true;
                        }
                        // The stored and imported property names are spelled differently here
                        // (Functie_BRIVEVIO and FunctieBRIVEVIO), and the log uses the imported
                        // spelling.
                        if (string.IsNullOrWhiteSpace(member.Functie_BRIVEVIO) && !string.IsNullOrWhiteSpace(rootMember.FunctieBRIVEVIO))
                        {
                            logMessage += "FunctieBRIVEVIO : " +
                                member.Functie_BRIVEVIO + " -> " + rootMember.FunctieBRIVEVIO + ",";
                            member.Functie_BRIVEVIO = rootMember.FunctieBRIVEVIO;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.Opmerking) && !string.IsNullOrWhiteSpace(rootMember.Opmerking))
                        {
                            logMessage += "Opmerking : " +
                                member.Opmerking + " -> " + rootMember.Opmerking + ",";
                            member.Opmerking = rootMember.Opmerking;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.Reg_Marine) && !string.IsNullOrWhiteSpace(rootMember.Reg_Marine))
                        {
                            logMessage += "Reg_Marine : " +
                                member.Reg_Marine + " -> " + rootMember.Reg_Marine + ",";
                            member.Reg_Marine = rootMember.Reg_Marine;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.S_Lid) && !string.IsNullOrWhiteSpace(rootMember.S_Lid))
                        {
                            logMessage += "S_Lid : " +
                                member.S_Lid + " -> " + rootMember.S_Lid + ",";
                            member.S_Lid = rootMember.S_Lid;
                            bToUpdate = true;
                        }
                        if (string.IsNullOrWhiteSpace(member.Tussenvoegsel) && !string.IsNullOrWhiteSpace(rootMember.Tussenvoegsel))
                        {
                            logMessage += "Tussenvoegsel : " +
                                member.Tussenvoegsel + " -> " + rootMember.Tussenvoegsel + ",";
                            member.Tussenvoegsel = rootMember.Tussenvoegsel;
                            bToUpdate = true;
                        }

                        // Only members with at least one filled field are logged and written, so
                        // an import that fills nothing causes no database writes.
                        if (bToUpdate)
                        {
                            // This drops the comma left by the last appended field, so
                            // "name,7,S_Lid :  -> x," ends as "name,7,S_Lid :  -> x".
                            logMessage = logMessage.TrimEnd(',');
                            _Log.LogInformation(logMessage);
                            await db.SaveMember(member, false);
                        }
                    }
                }
            }
        }
    }
}
