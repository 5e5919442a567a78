/*
 * Lists and installs application packages kept as zip archives under System\Packages below the
 * application path. OnInit reads the database name, module filter, session value and package
 * request values, opens a StreamContext, and on an install request copies the package's libraries
 * into XBIN and runs its SQL scripts. Render then builds the package list, either from a manifest
 * file on disk or by reading the manifest entry inside each zip and saving the combined result as
 * that file. It marks each package installed or not with a database lookup and fills the
 * AppsManagement.tpl template. The Trans context is shared state that install and render each
 * close and replace, and render closes it again when it finishes.
 */
namespace Ixlelin.Framework
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Web;
	using System.Web.UI;

	using Dot.Tmpl;
	using Ionic.Zip;
	using Dot.StreamObject;
	using Ixlelin.Framework.Business;
	using Ixlelin.Framework.Util;

	public class AppsManagement : AComponent
	{
		const string ZFILE_NAME = "AppsManagement";
		
		private StreamContext _Trans;
		public StreamContext Trans
		{
			get { return _Trans; }
			set { _Trans = value; }
		}

		/// <summary>
		/// Static, so it is shared by every instance. It is keyed by database name, session value
		/// and module, and on a hit render takes the stored template instead of building the list.
		/// </summary>
		private static Hashtable objCacheData = new Hashtable();
		private ZZCaptions objULabel = new ZZCaptions();
		private string _ZZLOGON_SSD = "";
		private string lnk_LOGON_LANG = "s";
		private string lnk_Path = "";
		private string lnk_package_do = "";
		private string lnk_package = "";
		private string lnk_DbName = "";
		private string lnk_MU = "";

		private XLaunchManagement _LaunchManagement = XLaunchManagement.getInstance();

		public AppsManagement() {
		}

		public override void OnInit(HttpContext objHttpContext)
		{
			lnk_Path = objHttpContext.Request.Path;

			lnk_package_do = ZZGeneral.XRequest("lnk_package_do");
			lnk_package = ZZGeneral.XRequest("lnk_package");

			lnk_DbName = ZZGeneral.XRequest("lnk_DbName");
			lnk_MU = ZZGeneral.XRequest("lnk_MU");

			_ZZLOGON_SSD = ZZGeneral.XRequest("lnk_ZZLOGON_SSD");

			_LaunchManagement.DbName = lnk_DbName;
			_LaunchManagement.Initialize(APP_PATH);

			// Opened before any install, because _Install and _Render both close the current
			// context before opening their own.
			Trans = new StreamContext(lnk_DbName);
			
			// An install runs only when a package code is given and the action is exactly
			// "install". Any other action value does nothing here.
			if(lnk_package != "")
			{
				if(lnk_package_do == "install")
				{
					_Install(lnk_package);
				}
			}
		}

		public override void Render(HtmlTextWriter objTextWriter)
		{
			_Render(objTextWriter);
		}

		/// <summary>
		/// Returns full paths of the files directly inside the directory whose extension is .zip in
		/// any letter case; subdirectories are not searched. A missing path or a plain file yields
		/// an empty list.
		/// </summary>
		public List<string> Packages(FileSystemInfo _FileInfo)
		{
			List<string> _Array = new List<string>();
			if(!_FileInfo.Exists) return _Array;

			DirectoryInfo _DirectoryInfo = _FileInfo as DirectoryInfo;
			if(_DirectoryInfo == null) return _Array;

			FileSystemInfo[] _FileSystemInfos = _DirectoryInfo.GetFileSystemInfos();

			for(int i=0;i<_FileSystemInfos.Length;i++)
			{
				FileInfo _FileInfo2 = _FileSystemInfos[i] as FileInfo;
				if(_FileInfo2 != null)
				{
					if(System.IO.Path.GetExtension(_FileInfo2.FullName).ToLower() == ".zip")
					{
						_Array.Add(_FileInfo2.FullName);
					}
				}
			}
			return _Array;
		}

		private void _Install(string cUID_CODE)
		{
			try
			{
				// A code "pkg1" maps to APP_PATH\System\Packages\pkg1.zip. The _IsInside check
				// turns down codes such as "..\x" whose resolved path leaves that folder.
				string cPackageFile = APP_PATH + "\\System\\Packages\\" + cUID_CODE + ".zip";
				if(_IsInside(APP_PATH + "\\System\\Packages\\", cPackageFile) && File.Exists(cPackageFile))
				{
					using(ZipFile zip = ZipFile.Read(cPackageFile))
					{
						foreach (ZipEntry e in zip)
						{
							string cExt = System.IO.Path.GetExtension(e.FileName).ToLower();
							if(cExt == ".dll" || cExt == ".pdb")
							{
								// Entries whose names would resolve outside XBIN are skipped
								// rather than extracted.
								if (!_IsInside(APP_PATH + "\\XBIN\\", APP_PATH + "\\XBIN\\" + e.FileName))
								{
									continue;
								}
								if (!System.IO.Directory.Exists(APP_PATH + "\\XBIN\\"))
								{
									System.IO.Directory.CreateDirectory(APP_PATH + "\\XBIN\\");
								}
								// Any existing file is deleted first, so the packaged copy
								// replaces it.
								if (File.Exists(APP_PATH + "\\XBIN\\" + e.FileName))
								{
									File.Delete(APP_PATH + "\\XBIN\\" + e.FileName);
								}
								e.Extract(APP_PATH + "\\XBIN\\");
							}
							else if(cExt == ".sql")
							{
								// The script is extracted into a temp folder named by the current
								// yyyyMMdd and is deleted again once it has been parsed into
								// statements.
								string cSqlFile = APP_PATH + "\\temp\\" + DateTime.Now.ToString("yyyyMMdd") + "\\" + e.FileName;
								if (!_IsInside(APP_PATH + "\\temp\\" + DateTime.Now.ToString("yyyyMMdd") + "\\", cSqlFile))
								{
									continue;
								}
								if (File.Exists(cSqlFile))
								{
									File.Delete(cSqlFile);
								}
								e.Extract(APP_PATH + "\\temp\\" + DateTime.Now.ToString("yyyyMMdd") + "\\");
								List<string> objArray = ZZGeneral.ParseSqlFile(cSqlFile);
								if ( File.Exists(cSqlFile) )
								{
									File.Delete(cSqlFile);
								}

								// The context is reopened with Writeable set, because the one from
								// OnInit is read-only. All statements of one script are then sent
								// before a single Commit.
								Trans.Close();
								Trans = new StreamContext(lnk_DbName);
								Trans.Writeable = true;
								foreach(string _SQL in objArray)
								{
									Trans.Execute(_SQL);
								}
								Trans.Commit();
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				// Any failure ends processing of the remaining entries. Files extracted and
				// scripts committed before it stay in place.
				ZZTrace.Error(ZFILE_NAME, e);
				Trans.Close();
			}
		}

		private void _Uninstall(string cUID_CODE)
		{
		}

		/// <summary>
		/// Both paths are resolved to absolute form, and the base gets exactly one trailing
		/// separator. With base C:\A\Pk, the path C:\A\Pk\..\x.zip becomes C:\A\x.zip and fails.
		/// The separator also stops C:\A\Pkg2\y from matching C:\A\Pk.
		/// </summary>
		private static bool _IsInside(string cBase, string cPath)
		{
			string cFullBase = System.IO.Path.GetFullPath(cBase).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
			string cFullPath = System.IO.Path.GetFullPath(cPath);
			return cFullPath.StartsWith(cFullBase, StringComparison.OrdinalIgnoreCase);
		}

		private void _Render(HtmlTextWriter objTextWriter)
		{
			try
			{
				lnk_LOGON_LANG = ZZGeneral.XRequest("lnk_LOGON_LANG");

				ZZTrace.Error(ZFILE_NAME,"_ZZLOGON_SSD=" + _ZZLOGON_SSD);

				// The context left by OnInit or _Install is replaced by a fresh one used for the
				// settings reads and the status lookups.
				Trans.Close();
				Trans = new StreamContext(lnk_DbName);
				ZZSetting _ZZSetting = new ZZSetting();
				_ZZSetting.Trans = Trans;
				bool lSideBar = _ZZSetting.getBoolean("ZZSideBarMode", "No");
				string cZZNavigator_Mode = _ZZSetting.getValue("ZZNavigator_Mode","T");

				objULabel.ZZLOGON_SSD = _ZZLOGON_SSD;
				objULabel.DbName = lnk_DbName;
				objULabel.ZZLOGON_LANG = lnk_LOGON_LANG;

				QueryRows _QueryRows = new QueryRows(Trans);

				ZZTrace.Error(ZFILE_NAME,lnk_MU);
				ZZTrace.Error(ZFILE_NAME,lnk_LOGON_LANG);

				StringBuilder cTemplateXLive_B = ZZGeneral.ReadStream(APP_PATH + "system\\templates\\" + "AppsManagement.tpl");

				ZZDocsPermission _ZZDocsPermission = new ZZDocsPermission();
				// For database "db1", session "s9" and module "M1", the key is
				// "db1_s9_XLiveBlock_Navigator_M1".
				String _XLiveBlock_Module_Key = lnk_DbName + "_" + _ZZLOGON_SSD + "_XLiveBlock_Navigator_" + lnk_MU;
				_ZZDocsPermission.Trans = Trans;

				if(objCacheData.ContainsKey(_XLiveBlock_Module_Key))
				{
					cTemplateXLive_B = (StringBuilder)objCacheData[_XLiveBlock_Module_Key];
				}
				else
				{
					List<VContexts> _List = new List<VContexts>();

					// A saved manifest is used directly. Its package entries are only given a
					// fresh Status and filtered by module.
					if (File.Exists(APP_PATH + "\\System\\Packages\\manifest"))
					{
						StringBuilder objSb = new StringBuilder();
						using (StreamReader _StreamReader = new StreamReader(APP_PATH + "\\System\\Packages\\manifest", System.Text.Encoding.UTF8))
						{
							objSb.Append(_StreamReader.ReadToEnd());
						}
						VContexts _VContexts = new VContexts(objSb.ToString());
						foreach(String Input in _VContexts.Names)
						{
							VContexts INPUT = _VContexts.getVContexts(Input);

							QueryRows objQueryRows = new QueryRows(Trans);
							// Status is INSTALL when ZUPRGHDM has a row whose UID_CODE equals the
							// package code; otherwise it is UNKNOW.
							objQueryRows.CommandText = "SELECT * FROM ZUPRGHDM WHERE UID_CODE ='" + (INPUT.getValue("Package") ?? "").Replace("'", "''") + "'";
							objQueryRows.Open();
							if(!objQueryRows.EOF)
							{
								INPUT.setValue("Status","INSTALL");
							}else{
								INPUT.setValue("Status","UNKNOW");
							}
							objQueryRows.Close();

							if(lnk_MU != "")
							{
								// This is a substring test, so a module filter "M1" also keeps
								// packages whose Module is "M10".
								if((INPUT.getValue("Module") ?? "").IndexOf(lnk_MU) >= 0)
								{
									_List.Add(INPUT);
								}
							}else{
								_List.Add(INPUT);
							}
						}
					}
					else
					{
						// Without a manifest file, every zip in the folder is opened and its entry
						// named exactly "manifest" is read.
						List<string> _Files = Packages(new DirectoryInfo(System.IO.Path.Combine(APP_PATH, "System", "Packages")));
						VContexts _VContexts = new VContexts();

						foreach(string Input in _Files)
						{
							try
							{
								using(ZipFile zip = ZipFile.Read(Input))
								{
									foreach (ZipEntry e in zip)
									{
										if(e.FileName == "manifest")
										{
											// The entry is extracted into memory, and the position
											// is reset to the start before the bytes are read back
											// as UTF-8 text.
											MemoryStream _MemoryStream = new MemoryStream();
											e.Extract(_MemoryStream);

											byte[] data = new byte[_MemoryStream.Length];
											_MemoryStream.Position = 0;
											_MemoryStream.Read(data, 0, data.Length);

											VContexts _VContexts2 = new VContexts(Encoding.UTF8.GetString(data));

											foreach(String Input2 in _VContexts2.Names)
											{
												VContexts INPUT = _VContexts2.getVContexts(Input2);

												QueryRows objQueryRows = new QueryRows(Trans);
												objQueryRows.CommandText = "SELECT * FROM ZUPRGHDM WHERE UID_CODE ='" + (INPUT.getValue("Package") ?? "").Replace("'", "''") + "'";
												objQueryRows.Open();
												if(!objQueryRows.EOF)
												{
													INPUT.setValue("Status","INSTALL");
												}else{
													INPUT.setValue("Status","UNKNOW");
												}
												objQueryRows.Close();

												// The merged contexts are keyed by package code, so
												// a package listed in several zips keeps the last
												// one read.
												_VContexts.setValue(INPUT.getValue("Package"),INPUT);
												if(lnk_MU == "" || (INPUT.getValue("Module") ?? "").IndexOf(lnk_MU) >= 0)
												{
													_List.Add(INPUT);
												}
											} //foreach
										} //if
									}
								}
							}
							catch(Exception ex2)
							{
								// A zip that cannot be read is logged and skipped, and the scan
								// goes on with the next file.
								ZZTrace.Error(ZFILE_NAME,ex2);
							}
						}

						// The merged manifest is written out, so later renders take the file
						// branch above.
						StreamWriter _StreamWriter = new StreamWriter(APP_PATH + "\\System\\Packages\\manifest",false);
						_StreamWriter.Write(_VContexts.ToString());
						_StreamWriter.Flush();
						_StreamWriter.Close();
					}

					TmplManager objManager3 = TmplManager.FromString(cTemplateXLive_B.ToString());
					objManager3.SetValue("lbl_ZZCORP_TITLE",objULabel.Caption("lbl_ZZCORP_TITLE"));
					objManager3.SetValue("Packages",_List);
					objManager3.SetValue("lnk_Path",lnk_Path);
					objManager3.SetValue("LOGON_LANG",lnk_LOGON_LANG);
					objManager3.SetValue("ZZLOGON_SSD",_ZZLOGON_SSD);
					objManager3.SetValue("lnk_DbName",lnk_DbName);
					objManager3.SetValue("lnk_Module",lnk_MU);

					objTextWriter.Write(objManager3.Process());
				}

			}
			catch(Exception ex) {
				// The exception's message, source, stack trace and target site are joined into one
				// HTML fragment that is both logged and written into the page.
				String cError = "<HR>Message=[" + ex.Message + "]<HR>" +
					"Source=[" + ex.Source + "]<HR>" + 
					"StackTrace=[" + ex.StackTrace + "]<HR>" + 
					"TargetSite=[" + ex.TargetSite + "]";
				
				ZZTrace.Error(ZFILE_NAME,cError);
				objTextWriter.Write(cError);
			}
			finally {
				// Runs on both the success and the error path, so the render's context is closed
				// in each case.
				Trans.Close();
			}
		}
	} // class
}
