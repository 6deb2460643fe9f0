// Stand-in for Spring.NET's Spring.Context.Support.XmlApplicationContext (Spring.NET is not served here).
// It reads <object id="..." type="Type, Assembly"> definitions with <property name="..." value="..."/>
// from the given XML files and creates each object at once, as Spring does for singletons.
// Types, constructors and property setters may be internal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Spring.Context.Support
{
	/// <summary>
	/// An application context built from Spring XML object definitions
	/// </summary>
	public class XmlApplicationContext : IApplicationContext
	{
		private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

		public XmlApplicationContext(params string[] locations)
		{
			foreach (var location in locations)
			{
				var path = location.StartsWith("file://") ? location.Substring("file://".Length) : location;
				foreach (var definition in XDocument.Load(path).Root.Elements().Where(e => e.Name.LocalName == "object"))
				{
					_objects[(string)definition.Attribute("id")] = create_object(definition);
				}
			}
		}

		public object GetObject(string name)
		{
			object instance;
			if (!_objects.TryGetValue(name, out instance))
			{
				throw new ArgumentException("No object named '" + name + "' is defined");
			}
			return instance;
		}

		private static object create_object(XElement definition)
		{
			var type = Type.GetType((string)definition.Attribute("type"), true);
			var instance = Activator.CreateInstance(type, true);
			foreach (var property in definition.Elements().Where(e => e.Name.LocalName == "property"))
			{
				var propertyInfo = type.GetProperty((string)property.Attribute("name"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				propertyInfo.SetValue(instance, Convert.ChangeType((string)property.Attribute("value"), propertyInfo.PropertyType));
			}
			return instance;
		}
	}
}
