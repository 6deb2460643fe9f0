/*
 * Supplies the default invoice text a division uses, as a string resource item.
 */
namespace renrelio.vbecs.Common.StrRes.OtherMsg
{
	/// <summary>
	/// Division texts
	/// </summary>
	public static class MUC02
	{
		public static StringResourceItem DefaultDivisionInvoiceText()
		{
			return new StringResourceItem("Please remit payment for the blood products and services listed on this invoice.");
		}
	}
}
