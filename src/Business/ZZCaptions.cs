/*
 * Looks up a display caption by name for the language in ZZLOGON_LANG, reading the ZZCAPTIONS
 * table through a StreamContext that each call creates on the database named by DbName.
 */
namespace Ixlelin.Framework.Business
{
	using Dot.StreamObject;

	public class ZZCaptions
	{
		private string _ZZLOGON_SSD = "";
		public string ZZLOGON_SSD
		{
			get { return _ZZLOGON_SSD; }
			set { _ZZLOGON_SSD = value; }
		}

		private string _DbName = "";
		public string DbName
		{
			get { return _DbName; }
			set { _DbName = value; }
		}

		private string _ZZLOGON_LANG = "";
		public string ZZLOGON_LANG
		{
			get { return _ZZLOGON_LANG; }
			set { _ZZLOGON_LANG = value; }
		}

		public string Caption(string cName)
		{
			StreamContext objTrans = new StreamContext(DbName);
			QueryRows objQueryRows = new QueryRows(objTrans);
			objQueryRows.CommandText = "SELECT CAPTION FROM ZZCAPTIONS WHERE NAME = @NAME AND LANG = @LANG";
			objQueryRows.setParameter("NAME", cName);
			objQueryRows.setParameter("LANG", ZZLOGON_LANG);
			objQueryRows.Open();
			// When no row matches, the name itself comes back: for example, Caption("lbl_X") with
			// no row gives "lbl_X".
			string cCaption = objQueryRows.EOF ? cName : objQueryRows.getValue("CAPTION");
			// The context was created in this call, so this call closes it.
			objTrans.Close();
			return cCaption;
		}
	}
}
