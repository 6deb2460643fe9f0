/*
 * Holds the settings of one HL7 interface: its id, name and endpoint id, the field separator and
 * encoding characters, the application ids, processing and version ids, acknowledgement type,
 * facility id, two purge values and an event-logging flag. An instance can be built with the empty
 * constructor and filled through the setters. It can also be built in one step with the full
 * constructor, which copies each argument into the matching property and checks none of them.
 */
namespace VBECS.RepositoryDomain.Entities
{
    public class Hl7Interface
    {
        public Hl7Interface()
        {

        }

        public Hl7Interface(int id, string name, int interfaceEndPointId, string fieldSeparator,
         char[] encodingCharacters, string interfaceApplicationId, string vbecsApplicationId,
         char processingId, string versionId, string applicationAckType, string vbecsFacilityId,
         byte purgeSuccessfulMessagesDays, byte purgeUnSuccessfulMessagesDays, bool logEvents)
        {
            Id = id;
            Name = name;
            InterfaceEndPointId = interfaceEndPointId;
            FieldSeparator = fieldSeparator;
            // The array is stored by reference, so later changes to the caller's array show
            // through this property.
            EncodingCharacters = encodingCharacters;
            InterfaceApplicationId = interfaceApplicationId;
            VbecsApplicationId = vbecsApplicationId;
            ProcessingId = processingId;
            VersionId = versionId;
            ApplicationAckType = applicationAckType;
            VbecsFacilityId = vbecsFacilityId;
            PurgeSuccessfulMessagesDays = purgeSuccessfulMessagesDays;
            PurgeUnSuccessfulMessagesDays = purgeUnSuccessfulMessagesDays;
            LogEvents = logEvents;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int InterfaceEndPointId { get; set; }

        public string FieldSeparator { get; set; }

        public char[] EncodingCharacters { get; set; }

        public string InterfaceApplicationId { get; set; }

        public string VbecsApplicationId { get; set; }

        public char ProcessingId { get; set; }

        public string VersionId { get; set; }

        public string ApplicationAckType { get; set; }

        public string VbecsFacilityId { get; set; }

        /// <summary>
        /// Held as bytes, so each purge value ranges from 0 to 255.
        /// </summary>
        public byte PurgeSuccessfulMessagesDays { get; set; }

        public byte PurgeUnSuccessfulMessagesDays { get; set; }

        public bool LogEvents { get; set; }
    }
}
