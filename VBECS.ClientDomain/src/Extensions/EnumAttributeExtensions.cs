using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace VBECS.ClientDomain.Extensions
{
    /// <summary>
    /// Reads the texts an enum value's attributes give it
    /// </summary>
    public static class EnumAttributeExtensions
    {
        /// <summary>
        /// The value's [Description] text, or its name if it has none
        /// </summary>
        public static string DescriptionAttr<T>(this T value)
        {
            // A null value reaches ToString here, since only the attribute lookup checks for null.
            return get_attribute<DescriptionAttribute>(value)?.Description ?? value.ToString();
        }

        /// <summary>
        /// The value's [EnumNotes] note, or null
        /// </summary>
        public static string EnumNotesAttr<T>(this T value)
        {
            return get_attribute<EnumNotesAttribute>(value)?.Note;
        }

        /// <summary>
        /// The [ActionNotes] note of a boxed enum value, or null
        /// </summary>
        public static string ActionNoteAttr(this object value)
        {
            // Takes object so that a value whose enum type is known only at run time can be passed
            // boxed.
            return get_attribute<ActionNotesAttribute>(value)?.ActionNote;
        }

        // An enum may name one value twice (aliases): the first of its names that carries the attribute gives it
        private static TAttribute get_attribute<TAttribute>(object value) where TAttribute : Attribute
        {
            if (value == null || !value.GetType().IsEnum)
            {
                return null;
            }

            // Equals compares the boxed constants by enum type and value, so a combined flags
            // value that no single field names finds nothing and gets null.
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => Equals(field.GetValue(null), value))
                .Select(field => field.GetCustomAttribute<TAttribute>())
                .FirstOrDefault(attribute => attribute != null);
        }
    }
}
