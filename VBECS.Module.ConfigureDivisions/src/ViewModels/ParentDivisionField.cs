/*
 * Parent-division list entry pairing a display name with the division's Guid.
 */
using System;
using VBECS.ClientDomain.Models;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class ParentDivisionField : StringField<Guid>
    {
        public ParentDivisionField(string name, Guid id) : base(name, id)
        {
        }
    }
}
