/*
 * Reads named values from the ZZSETTING table through the StreamContext that the caller must
 * assign to Trans before any lookup.
 */
namespace Ixlelin.Framework.Business
{
	using Dot.StreamObject;

	public class ZZSetting
	{
		private StreamContext _Trans;
		public StreamContext Trans
		{
			get { return _Trans; }
			set { _Trans = value; }
		}

		public string getValue(string cName, string cDefault)
		{
			QueryRows objQueryRows = new QueryRows(Trans);
			objQueryRows.CommandText = "SELECT VALUE FROM ZZSETTING WHERE NAME = @NAME";
			objQueryRows.setParameter("NAME", cName);
			objQueryRows.Open();
			string cValue = objQueryRows.EOF ? cDefault : objQueryRows.getValue("VALUE");
			// Only the query is closed; Trans stays open for the caller that supplied it.
			objQueryRows.Close();
			return cValue;
		}

		public bool getBoolean(string cName, string cDefault)
		{
			// Only the exact text "Yes" counts as true, so a stored "yes" or a default of "true"
			// gives false.
			return getValue(cName, cDefault) == "Yes";
		}
	}
}
