/*
 * One shared instance, returned by getInstance, holds a database name and the application path
 * that Initialize stores.
 */
namespace Ixlelin.Framework
{
	public class XLaunchManagement
	{
		private static XLaunchManagement _Instance = new XLaunchManagement();
		public static XLaunchManagement getInstance()
		{
			return _Instance;
		}

		private string _DbName = "";
		public string DbName
		{
			get { return _DbName; }
			set { _DbName = value; }
		}

		private string _AppPath = "";

		public void Initialize(string cAppPath)
		{
			_AppPath = cAppPath;
		}
	}
}
