// Stand-in for the Dot.Tmpl library, which no registry serves: {{Name}} takes a value, HTML-encoded;
// {{#Name}}...{{/Name}} repeats its block for each item of a list, where {{Name}} takes the item's getValue first.
namespace Dot.Tmpl
{
	using System.Collections;
	using System.Net;
	using System.Text;
	using System.Text.RegularExpressions;

	public class TmplManager
	{
		private string _Text;
		private Hashtable _Values = new Hashtable();

		public static TmplManager FromString(string cText)
		{
			TmplManager objManager = new TmplManager();
			objManager._Text = cText;
			return objManager;
		}

		public void SetValue(string cName, object objValue)
		{
			_Values[cName] = objValue;
		}

		public string Process()
		{
			string cText = Regex.Replace(_Text, @"\{\{#(\w+)\}\}(.*?)\{\{/\1\}\}", delegate(Match objMatch)
			{
				StringBuilder objSb = new StringBuilder();
				foreach(object objItem in (IEnumerable)_Values[objMatch.Groups[1].Value] ?? new object[0])
				{
					objSb.Append(_Fill(objMatch.Groups[2].Value, objItem));
				}
				return objSb.ToString();
			}, RegexOptions.Singleline);
			return _Fill(cText, null);
		}

		private string _Fill(string cText, object objItem)
		{
			return Regex.Replace(cText, @"\{\{(\w+)\}\}", delegate(Match objMatch)
			{
				object objValue = objItem == null ? null : objItem.GetType().GetMethod("getValue").Invoke(objItem, new object[] { objMatch.Groups[1].Value });
				return WebUtility.HtmlEncode(System.Convert.ToString(objValue ?? _Values[objMatch.Groups[1].Value]));
			});
		}
	}
}
