/*
 * Lets a COM caller run a keywording-and-upload job described in command-line notation.
 * RunCommand(string) turns one string into arguments and hands them to RunCommand(string[]). That
 * overload fills a KeywordingDialogContext and resolves the import directory, import rule,
 * repository and business object, either from the context or from a config.zip downloaded from the
 * server. It then shows the keywording dialog through ShowKeywordingDialog and, on OK, registers
 * one transfer job entry per input file and shows an upload status dialog. The static icon loaded
 * by the constructor is shared by all these dialogs.
 */
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Belveza.ECM.Formats.Xml;
using Belveza.Ftp4Elo.ClientAPI;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.ClientAPI.UI;
using Belveza.Forms;
using System.Net;

namespace Belveza.Ftp4Elo.Client.ComServer
{
	/// <summary>
	/// COM Server class representing the Ftp4Elo Client.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[Guid("0B90AB80-0E08-4DBB-A3A3-B099CC64C899")]
	[ComDefaultInterface(typeof(IApplication))]
	[ProgId("Belveza.Ftp4Elo.Client.Application")]
	[Description("Belveza Ftp4Elo Client application")]
	public class Application : IApplication
	{
		/// <summary>
		/// Shared by every instance; loaded once from FormBackground's resources by the first
		/// constructor call, and left null if that load fails.
		/// </summary>
		private static System.Drawing.Icon m_ownIcon;

		/// <summary>
		/// Used to turn /windowclass into the parent window handle for the dialogs.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true)] // returns 0 for "not found"
		static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// Splits a command line by the shell's own rules, returning a native array of wide-string
		/// pointers and setting the count.
		/// </summary>
		[DllImport("shell32.dll", SetLastError = true)]
		static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

		/// <summary>
		/// Copies each of the argc native strings into a managed array before the native block is
		/// freed in finally. A zero result from the API raises Win32Exception built from the last
		/// error. Example: a "b c" gives ["a", "b c"].
		/// </summary>
		public static string[] CommandLineToArgs(string commandLine)
		{
			int argc;
			var argv = CommandLineToArgvW(commandLine, out argc);
			if (argv == IntPtr.Zero)
				throw new System.ComponentModel.Win32Exception();
			try
			{
				var args = new string[argc];
				for (var i = 0; i < args.Length; i++)
				{
					// Element i sits i pointer-widths into the array; with 8-byte pointers,
					// element 2 is at byte 16.
					var p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
					args[i] = Marshal.PtrToStringUni(p);
				}

				return args;
			}
			finally
			{
				Marshal.FreeHGlobal(argv);
			}
		}

		/// <summary>
		/// Lazily yields arguments split at unquoted spaces. Quotes toggle quoting and are dropped,
		/// and \" gives a literal quote. Example: a "b c" d\"e yields "a", "b c" and d"e. Because a
		/// quote sets started, an empty pair "" still yields an empty argument.
		/// </summary>
		public static IEnumerable<string> SplitArgs(string commandLine)
		{
			var result = new StringBuilder();

			var quoted = false;
			var escaped = false;
			var started = false;
			var allowcaret = false;
			for (int i = 0; i < commandLine.Length; i++)
			{
				var chr = commandLine[i];

				// Outside quotes a lone caret is dropped, ^^ yields one caret, and a caret in last
				// position is kept. Examples: x^y gives xy, x^^y gives x^y.
				if (chr == '^' && !quoted)
				{
					if (allowcaret)
					{
						result.Append(chr);
						started = true;
						escaped = false;
						allowcaret = false;
					}
					else if (i + 1 < commandLine.Length && commandLine[i + 1] == '^')
					{
						// The first caret of a pair only arms allowcaret, so the second one is
						// appended.
						allowcaret = true;
					}
					else if (i + 1 == commandLine.Length)
					{
						result.Append(chr);
						started = true;
						escaped = false;
					}
				}
				else if (escaped)
				{
					result.Append(chr);
					started = true;
					escaped = false;
				}
				else if (chr == '"')
				{
					quoted = !quoted;
					started = true;
				}
				else if (chr == '\\' && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
				{
					escaped = true;
				}
				else if (chr == ' ' && !quoted)
				{
					// Runs of spaces yield no empty arguments, because started is false after the
					// first space.
					if (started) yield return result.ToString();
					result.Clear();
					started = false;
				}
				else
				{
					result.Append(chr);
					started = true;
				}
			}

			// Flushes the last argument, since the string need not end in a space.
			if (started) yield return result.ToString();
		}

		/// <summary>
		/// Create an instance of the COM server class
		/// </summary>
		public Application()
		{
			// Any failure while loading the icon is swallowed, so COM creation still succeeds and
			// the dialogs get a null icon.
			try
			{
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormBackground));

				if (m_ownIcon == null)
				{
					m_ownIcon = (System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon"));
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Get the version information as string
		/// </summary>
		/// <returns></returns>
		public string Version 
		{
			get
			{
				return GetType().Assembly.GetName().Version.ToString();
			}
		}

		/// <summary>
		/// Run command in ddi4eloclient command notation
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public bool RunCommand(string cmd)
		{
			string[] components=null;

			// With newlines, each non-empty line becomes one argument, so values containing spaces
			// need no quoting. The trim afterwards strips a trailing \r from CRLF lines, so
			// "/server\r\nhost" becomes ["/server", "host"].
			if (cmd.Contains('\n'))
			{
				components = cmd.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
			}
			else
			{
				components = SplitArgs(cmd).ToArray();
			}

			for (int i = 0; i < components.Length; i++)
			{
				components[i] = components[i].Trim();
			}

			return RunCommand(components);
		}

		/// <summary>
		/// Hosts a UniversalKeywordingControl bound to ctx in a modal dialog. The meta document is
		/// read only on OK and while the control is still alive; on cancel MetaDocument stays null.
		/// A null dlgCtx keeps the dialog defaults and shows it without an owner.
		/// </summary>
		public KeywordingDialogResult ShowKeywordingDialog(BusinessObjectContext ctx, KeywordingDialogContext dlgCtx)
		{
			var result = new KeywordingDialogResult();

			using (UniversalKeywordingControl kwCtrl = new UniversalKeywordingControl())
			{
				kwCtrl.Context = ctx;

				// prepare form for keywording interface display
				using (Belveza.Forms.ModalDialog dlg = new Belveza.Forms.ModalDialog())
				{
					dlg.Icon = m_ownIcon;
					dlg.Text = ctx.Object.Name;
					dlg.ShowIcon = true;

					// group for XtraForm position persistency
					dlg.TextGroupControl = ctx.Object.Name;

					// kewording main control
					dlg.MainControl = kwCtrl;

					// eventually adjust UI properties..
					if (dlgCtx != null)
					{
						dlg.TopMost = dlgCtx.TopMost;

						if (dlgCtx.Height != null)
						{
							dlg.Height = dlgCtx.Height.Value;
						}
						if (dlgCtx.Width != null)
						{
							dlg.Width = dlgCtx.Width.Value;
						}
					}

					if ((dlgCtx != null) && (dlgCtx.HWnd != null))
					{
						result.DialogResult = dlg.ShowDialog(new Win32Window(dlgCtx.HWnd.Value));
					}
					else
					{
						result.DialogResult = dlg.ShowDialog();
					}

					if (result.DialogResult == System.Windows.Forms.DialogResult.OK)
					{
						result.MetaDocument = kwCtrl.GetMetaDocument(false);
					}
				}
			}

			return result;
		}


		/// <summary>
		/// Run command as if issued on the Ddi4EloClient commandline.
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		public bool RunCommand(string[] args, KeywordingDialogContext dlgCtx = null)

		{
			// Options that take a value consume the next element through ++i, and unknown elements
			// are ignored. Example: ["/server", "srv", "/port", "8041", "/file", "a.pdf"]. A
			// missing value or an unparsable number throws, which the catch below turns into a
			// message box.
			bool result = false;

			try
			{
				List<string> inputFilePathList = new List<string>();

				if (dlgCtx == null)
				{
					dlgCtx = new KeywordingDialogContext();
				}
				bool useSSL= false;

				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "/businessobject":
							dlgCtx.BusinessObjectName = args[++i];
							break;
						case "/file":
							inputFilePathList.Add(args[++i]);
							break;
						case "/height":
							dlgCtx.Height = Convert.ToInt32(args[++i]);
							break;
						case "/hwnd":
							dlgCtx.HWnd = new IntPtr(Convert.ToInt64(args[++i]));
							break;
						case "/importdir":
							dlgCtx.ImportDirName = args[++i];
							break;
						case "/importrule":
							dlgCtx.ImportRuleNameOrId = args[++i];
							break;
						case "/port":
							dlgCtx.Port = Convert.ToInt32(args[++i]);
							break;
						case "/runas":
							dlgCtx.RunAs = args[++i];
							break;
						case "/server":
							dlgCtx.ServerName = args[++i];
							break;
						case "/ssl":
							useSSL=true;
							break;
						case "/topmost":
							dlgCtx.TopMost = true;
							break;
						case "/width":
							dlgCtx.Width = Convert.ToInt32(args[++i]);
							break;
						case "/windowclass":
							dlgCtx.WindowClass = args[++i];
							break;
					}
				}

				// /windowclass overrides /hwnd whatever their order. FindWindow yields zero when
				// no window matches.
				if (!string.IsNullOrEmpty(dlgCtx.WindowClass))
				{
					dlgCtx.HWnd = FindWindow(dlgCtx.WindowClass, null);
				}

				ImportRule selectedImportRule = dlgCtx.ImportRule;
				ImportDir selectedImportDir = dlgCtx.ImportDir;
				ServerConfig currentServerConfig = null;

				if (selectedImportRule == null && selectedImportDir == null)
				{ 
					// download configuration ZIP
					string configUri = $"{(useSSL?"https":"http")}://{dlgCtx.ServerName}:{dlgCtx.Port:D}/config.zip";

					using (WebClient webClient = new WebClient())
					{
						ZipConfigStore zipConfigStore = new ZipConfigStore(webClient.DownloadData(configUri), false);
						currentServerConfig = zipConfigStore.ServerConfig;
						selectedImportRule = zipConfigStore.GetImportRule(dlgCtx.ImportRuleNameOrId);
						selectedImportDir = currentServerConfig.ImportDirectories.GetByAliasName(dlgCtx.ImportDirName);
					}
				}
				else
				{
					currentServerConfig = ServerConfig.GetInstance();
				}

				XMLImportAction selectedImportAction = null;
				if (selectedImportDir == null)
				{
					throw new Exception("Invalid import directory: [" + dlgCtx.ImportDirName + "]");
				}
				// Picks the first XMLImportAction whose rules file name equals, case-sensitively,
				// the file name of the rule's grandparent. If none matches, selectedImportAction
				// stays null.
				foreach (var action in selectedImportDir.Actions)
				{
					if (action is XMLImportAction)
					{
						XMLImportAction importAction = (XMLImportAction)action;

						// The given import rule is assigned to the import directory
						// assigned to the repository SEARCH object of the import rule
						if (!string.IsNullOrEmpty(importAction.ImportRulesFile) && 
							string.Compare(importAction.ImportRulesFile, System.IO.Path.GetFileName(selectedImportRule.Parent.Parent.FileName)) == 0)
						{
							selectedImportAction = importAction;
							break;
						}
					}
				}

				RepositoryBase targetRepository = null;

				// An empty RepositoryID falls back to the first configured repository. Either way,
				// the result must be a Repository or the job stops.
				if (!string.IsNullOrEmpty(selectedImportDir.RepositoryID))
				{
					targetRepository = currentServerConfig.Repositories.GetById(selectedImportDir.RepositoryID);
				}
				else
				{
					targetRepository = currentServerConfig.Repositories[0];
				}

				if (!(targetRepository is Repository))
				{
					throw new Exception("Invalid ELO repository " + selectedImportDir.RepositoryID);
				}

				if (selectedImportRule != null)
				{

					Repository repo = (Repository)targetRepository;
					// A preset IXWrapper is reused; otherwise the repository opens one for the
					// RunAs user.
					Runtime.Wrappers.ELOIndexServerBS.ELOIXWrapper ix = dlgCtx.IXWrapper!=null ? dlgCtx.IXWrapper : repo.GetIXWrapper(false,dlgCtx.RunAs,"Client");
					using (var businessObjectCtx = new BusinessObjectContext())
					{
						// existing and configured ELO index wrapper
						businessObjectCtx.IXWrapper = ix;

						// business object configured in the import rule
						BusinessObject businessObject = selectedImportRule.BusinessObjects.GetByName(dlgCtx.BusinessObjectName);

						BusinessObjectMapping businessObjectMapping = null;


						if (businessObject == null)
						{
							throw new Exception("Invalid business object " + dlgCtx.BusinessObjectName);
						}
						// The first mapping whose ObjectID equals the business object's ID is
						// used.
						foreach (BusinessObjectMapping mapping in selectedImportRule.BusinessObjectMappings)
						{
							if (businessObject.ID.Equals(mapping.ObjectID))
							{
								businessObjectMapping = mapping;
								break;
							}
						}

						if (businessObjectMapping == null)
						{
							throw new Exception("No object mapping for business object " + dlgCtx.BusinessObjectName);
						}
		
						businessObjectCtx.Object = businessObject;
						businessObjectCtx.Mapping = businessObjectMapping;

						// currently selected import rule under which the keywording dlg is opened
						businessObjectCtx.ImportRule = selectedImportRule;

						// currently selected import action
						businessObjectCtx.ImportAction = selectedImportAction;

						// show keywording dlg and wait for OK/CANCEL
						KeywordingDialogResult kdlgResult = ShowKeywordingDialog(businessObjectCtx,dlgCtx);

						// Cancel and Simulate both skip the upload and leave the result false. It
						// becomes true only after the status dialog closes.
						if (kdlgResult.DialogResult == System.Windows.Forms.DialogResult.OK)
						{
							if (!dlgCtx.Simulate)
							{
								// then import the files using the existing import dir mapping
								FileTransferDatabase ftdb = new FileTransferDatabase();

								FileTransferJob job = new FileTransferJob();

								// Valid input ftp dir alias name
								FileTransferClient ftpClient = new FileTransferClient(dlgCtx.ServerName, selectedImportDir.AliasName, dlgCtx.Port, false);
								List<MemoryStream> metaDataStreamList = new List<MemoryStream>();

								if (!string.IsNullOrEmpty(currentServerConfig.HttpServer.UserName))
								{
									ftpClient.UserName = currentServerConfig.HttpServer.UserName;
									ftpClient.Password = currentServerConfig.HttpServer.Password;
								}

								foreach (string inputFilePath in inputFilePathList)
								{
									// Every file gets its own entry, but all entries share the
									// dialog's single meta document. DocFile and Date are
									// overwritten per file and saved into a fresh stream before
									// the next file, so each stream keeps its own values. Example:
									// job 17, entry 3, C:\scan.pdf gives Document_17_0003.pdf.
									var fileEntry = job.JobFiles.NewEntry();

									XMLMetaDocument metaDocument = kdlgResult.MetaDocument;

									// compute the global unique document filename
									metaDocument.DocFile = $"Document_{job.JobId}_{fileEntry.EntryId:0000}" + Path.GetExtension(inputFilePath);

									// set the server side import date
									metaDocument.Date = System.DateTime.Now;

									// save as meta file in a memory stream and append it to the new job object
									MemoryStream metaDataStream = new MemoryStream();
									metaDocument.Save(metaDataStream, false);
									// Rewinds the stream so that readers start at the beginning of
									// the saved XML.
									metaDataStream.Seek(0, System.IO.SeekOrigin.Begin);

									// assign the source meta xml file to the job
									fileEntry.MetaDataFileName = "metadata.xml";
									fileEntry.MetaDataFileStream = metaDataStream;
									metaDataStreamList.Add(metaDataStream);

									// Set the current selected document path in the job object
									fileEntry.DocFile = inputFilePath;
									fileEntry.DocFileAliasName = metaDocument.DocFile;
								}

								//Import:
								ftdb.RegisterJob(job);

								// The streams are disposed right after RegisterJob, so the job
								// must have read them within that call.
								foreach (MemoryStream s in metaDataStreamList)
								{
									s.Dispose();
								}
								// Builds the upload dialog from the database's jobs in
								// JobState.Half.
								using (StatusDialog statusDlg = ftpClient.CreateStatusDialog(ftdb.GetJobList(JobState.Half)))
								{
									// and display the processing dialog
									statusDlg.PromptText = "Upload";
									statusDlg.Icon = m_ownIcon;
									statusDlg.ShowIcon = true;

									if (dlgCtx.HWnd!=null)
									{
										statusDlg.ShowDialog(new Win32Window(dlgCtx.HWnd.Value));
									}
									else
									{
										statusDlg.ShowDialog();
									}
								}
								result = true;
							}
						}
					}
				}
				else
				{
					throw new Exception("Invalid import rule " + dlgCtx.ImportRuleNameOrId);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including argument, download and lookup errors, ends here as a
				// modal message box, and the method returns false.
				DevExpress.XtraEditors.XtraMessageBox.Show("Fehler beim Ausführen des Ftp4Elo-Clients: " + ex.ToString(),"PROBLEM");
			}

			return result;
		}


		/// <summary>
		/// Quits an application which is running with out a user interface
		/// This method is especially usefull within the COM context.
		/// </summary>
		public void Quit() 
		{ 
			// Closes the FormBackground singleton when one has been created; otherwise it does
			// nothing.
			if (FormBackground.GetInstance()!=null)
			{
				FormBackground.GetInstance().Close();
			}
		}
	}
}
