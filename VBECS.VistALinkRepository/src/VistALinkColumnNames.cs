/*
 * Names the columns found in the XML tables returned by the VistA RPCs, so code can refer to them
 * by constant.
 */
using System;


namespace VBECS.VistALinkRepository {
    public class VistALinkColumnNames {
        public const String CollectionDateTime = "CollectionDateTime";
        public const String Error = "Error";
        public const String IEN = "IEN";
        public const String LabTestId = "LabTestId";
        public const String Name = "Name";
        public const String Specimen = "Specimen";
        public const String LabOrderNumber = "LabOrderNumber";
        public const String LocationName = "LocationName";
        public const String LocationType = "LocationType";
        public const String LocationIen = "LocationIen";
        public const String ProviderName = "ProviderName";
        public const String ProviderIEN = "ProviderIEN";
        public const String SpecimenAccessionNumber = "SpecimenAccessionNumber";
        public const String VistaPatientId = "VistaPatientId";
        public const String VistaLaboratoryTestName = "VistaLaboratoryTestName";
        public const String TestPrintName = "TestPrintName";
        public const String TestResult = "TestResult";
        public const String ResultDateTime = "ResultDateTime";
        public const String AccessionAreaName = "AccessionAreaName";
        public const String AccessionAreaId = "AccessionAreaId";
        /// <summary>
        /// The user values match the literals UserRepository reads, though the constant names add a
        /// Vista prefix that the values lack.
        /// </summary>
        public const String VistaUserName = "UserName";
        public const String VistaUserDuz = "UserDUZ";
        public const String VistaUserInitials = "UserInitials";
        /// <summary>
        /// DivisionCode starts with a lowercase d, as do the literals in DivisionRepository and
        /// UserRepository; DivisionName does not.
        /// </summary>
        public const String DivisionCode = "divisionCode";
        public const String DivisionName = "DivisionName";
    }
}
