using System;

namespace VBECS.ClientDomain.Models
{
	public class StringField<T>
	{
        /// <summary>
        /// Creates a named field with its data and a new identifier
        /// </summary>
	    public StringField(string name, T data)
        {
            Name = name;
            Data = data;
            Id   = Guid.NewGuid();
        }
		#region Public Access

        /// <summary>
        /// The field's name
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The field's identifier
        /// </summary>
        public Guid Id { get; }


        public T Data { get; }

		#endregion

        /// <summary>
        /// Equality rests only on Id, so two fields built with the same name and data are never
        /// equal, because each constructor call draws a new Guid.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as StringField<T>;
            if (that == null) return false;
            return Id.Equals(that.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

    }
}
