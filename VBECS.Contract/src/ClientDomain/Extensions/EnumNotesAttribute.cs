/*
 * Attribute holding one Note string fixed at construction; DivisionStateEnum members carry it
 * alongside ActionNotes and Description.
 */
using System;

namespace VBECS.ClientDomain.Extensions
{
    public class EnumNotesAttribute : Attribute
    {
        // Properties
        public string Note { get; }

        // Constructors
        public EnumNotesAttribute(string note)
        {
            Note = note;
        }
    }
}
