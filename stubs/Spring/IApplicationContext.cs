// Stand-in for Spring.NET's Spring.Context.IApplicationContext (Spring.NET is not served here):
// only the member VBECS calls.
namespace Spring.Context
{
	/// <summary>
	/// A container of named objects
	/// </summary>
	public interface IApplicationContext
	{
		/// <summary>
		/// Gets the object defined under the given id
		/// </summary>
		object GetObject(string name);
	}
}
