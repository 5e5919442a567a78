/*
 * Drives AppsManagement as a page: each test deletes and recreates the System, XBIN and temp
 * folders under the test base directory, builds zip packages with a JSON manifest in
 * System/Packages, renders the page through a fresh HttpContext, and checks the table rows in the
 * HTML and the files left behind.
 */
namespace Ixlelin.Framework.Tests
{
	using System;
	using System.IO;
	using System.Text;
	using System.Web;
	using Ionic.Zip;
	using Ixlelin.Framework.Util;
	using Xunit;

	public class AppsManagementTest
	{
		static readonly string cRoot = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
		static readonly string cPackages = cRoot + "System/Packages/";

		static AppsManagementTest()
		{
			// HttpRuntime.AppDomainAppPath reads this ".appPath" value, so APP_PATH and the
			// web.config lookup resolve to cRoot.
			AppDomain.CurrentDomain.SetData(".appPath", cRoot);
		}

		public AppsManagementTest()
		{
			foreach(string cDir in new string[] { "System", "XBIN", "temp" })
			{
				// Deleting these folders keeps files from an earlier test or run out of each test.
				if(Directory.Exists(cRoot + cDir)) Directory.Delete(cRoot + cDir, true);
			}
			Directory.CreateDirectory(cPackages);
		}

		static string Page(string cQuery)
		{
			StringWriter objWriter = new StringWriter();
			// Setting HttpContext.Current lets ZZGeneral.XRequest see the query; every request
			// carries lnk_DbName=ixlelin_test ahead of cQuery.
			HttpContext.Current = new HttpContext(new HttpRequest("AppsManagement.aspx", "http://localhost/AppsManagement.aspx", "lnk_DbName=ixlelin_test&" + cQuery), new HttpResponse(objWriter));
			new AppsManagement().ProcessRequest(HttpContext.Current);
			return objWriter.ToString();
		}

		static void Package(string cCode, string cModule, params string[] cEntries)
		{
			using(ZipFile zip = new ZipFile())
			{
				// For example, CRM with Sales gives {"CRM": {"Package": "CRM", "Module": "Sales",
				// "Title": "CRM"}}; when cModule is null, a manifest exists only if the entries
				// pass one.
				if(cModule != null) zip.AddEntry("manifest", Encoding.UTF8.GetBytes("{\"" + cCode + "\": {\"Package\": \"" + cCode + "\", \"Module\": \"" + cModule + "\", \"Title\": \"" + cCode + "\"}}"));
				// cEntries alternates an entry name and its text, e.g. "ACC.dll", "MZ".
				for(int i=0;i<cEntries.Length;i+=2) zip.AddEntry(cEntries[i], Encoding.UTF8.GetBytes(cEntries[i+1]));
				zip.Save(cPackages + cCode + ".zip");
			}
		}

		static string Row(string cCode, string cModule, string cStatus)
		{
			// The title equals the code in Package, so cCode appears twice in the expected row.
			return "<td>" + cCode + "</td><td>" + cModule + "</td><td>" + cCode + "</td><td>" + cStatus + "</td>";
		}

		[Fact]
		public void ListsPackagesThenReadsManifest()
		{
			Package("CRM", "Sales");
			Package("STK", "Stock");
			Package("NOMANIFEST", null, "readme.txt", "x");
			Package("NOMODULE", null, "manifest", "{\"NOMODULE\": {\"Package\": \"NOMODULE\"}}");
			File.WriteAllText(cPackages + "NOZIP.zip", "no zip");

			string cPage = Page("");
			Assert.Contains(Row("CRM", "Sales", "UNKNOW"), cPage);
			Assert.Contains(Row("STK", "Stock", "UNKNOW"), cPage);
			Assert.True(File.Exists(cPackages + "manifest"));

			File.Delete(cPackages + "STK.zip");
			Assert.Contains(Row("STK", "Stock", "UNKNOW"), Page(""));
			// The lnk_MU filter "Sal" matches the Sales module and drops STK's Stock.
			cPage = Page("lnk_MU=Sal");
			Assert.Contains(Row("CRM", "Sales", "UNKNOW"), cPage);
			Assert.DoesNotContain("STK", cPage);
		}

		[Fact]
		public void InstallsPackage()
		{
			// The quoted 'Apps; all' holds a ';' that must not split the statement, and the blank
			// line adds no empty statement.
			Package("ACC", "Accounts", "ACC.dll", "MZ", "ACC.sql",
				"INSERT INTO ZZCAPTIONS VALUES ('lbl_ZZCORP_TITLE', 'en', 'Apps; all');\n\nINSERT INTO ZUPRGHDM (UID_CODE) VALUES ('ACC');\n");
			Package("STK", "Stock");

			string cPage = Page("lnk_LOGON_LANG=en&lnk_package_do=install&lnk_package=ACC");
			Assert.Equal("MZ", File.ReadAllText(cRoot + "XBIN/ACC.dll"));
			Assert.Empty(Directory.GetFiles(cRoot + "temp", "*", SearchOption.AllDirectories));
			// The heading is the caption lbl_ZZCORP_TITLE in language en, which the package's own
			// SQL just inserted.
			Assert.Contains("<h1>Apps; all</h1>", cPage);
			Assert.Contains(Row("ACC", "Accounts", "INSTALL"), cPage);
			Assert.Contains(Row("STK", "Stock", "UNKNOW"), cPage);
		}

		[Fact]
		public void MistakesInstallNothing()
		{
			Package("STK", "Stock");
			// The second statement reads a missing table, so this install must fail without
			// copying any DLL.
			Package("BAD", "Bad", "BAD.sql", "INSERT INTO ZUPRGHDM (UID_CODE) VALUES ('BAD'); SELECT * FROM NOWHERE;");
			Package("x", "X", "x.dll", "MZ");
			// x.zip now sits outside Packages, so the request for ../x checks that a path leaving
			// the folder is not installed.
			File.Move(cPackages + "x.zip", cRoot + "System/x.zip");

			Page("lnk_package_do=install&lnk_package=NOPE");
			Page("lnk_package_do=install&lnk_package=../x");
			string cPage = Page("lnk_package_do=install&lnk_package=BAD");
			// None of the three failed installs may create XBIN.
			Assert.False(Directory.Exists(cRoot + "XBIN"));
			Assert.Contains(Row("STK", "Stock", "UNKNOW"), cPage);
			Assert.Contains(Row("BAD", "Bad", "UNKNOW"), cPage);
		}

		[Fact]
		public void ParseSqlFileSplitsOutsideQuotes()
		{
			// The lone ';' yields an empty piece that is dropped, and the ';' inside 'it''s;'
			// stays in its statement.
			File.WriteAllText(cRoot + "System/a.sql", "A 'x;y';\n ;\nB 'it''s;' ;C");
			Assert.Equal(new string[] { "A 'x;y'", "B 'it''s;'", "C" }, ZZGeneral.ParseSqlFile(cRoot + "System/a.sql"));
		}

		[Fact]
		public void PackagesListsZipFiles()
		{
			File.WriteAllText(cPackages + "a.zip", "");
			File.WriteAllText(cPackages + "b.txt", "");
			Directory.CreateDirectory(cPackages + "c.zip");
			// Only the regular file a.zip counts, as a full path; b.txt and the folder c.zip are
			// left out.
			Assert.Equal(new string[] { Path.GetFullPath(cPackages + "a.zip") }, new AppsManagement().Packages(new DirectoryInfo(cPackages)));
			Assert.Empty(new AppsManagement().Packages(new DirectoryInfo(cRoot + "none")));
			// A missing folder, and a file passed in place of a folder, each give an empty list.
			Assert.Empty(new AppsManagement().Packages(new FileInfo(cPackages + "a.zip")));
		}
	}
}
