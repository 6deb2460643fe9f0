/*
 * Attribute carrying one note string, set once by the constructor and read back through
 * ActionNote; DivisionStateEnum members carry it.
 */
using System;

namespace VBECS.ClientDomain.Extensions
{
    public class ActionNotesAttribute : Attribute
    {
        // Properties
        public string ActionNote { get; }

        // Constructors
        public ActionNotesAttribute(string actionNote)
        {
            ActionNote = actionNote;
        }
    }

}
