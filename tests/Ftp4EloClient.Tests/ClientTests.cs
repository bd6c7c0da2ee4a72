/*
 * Drives the client end to end under Mono: registration through a child process, the COM local
 * server in-process through its class factory, command-line splitting, configuration loading,
 * error reporting, the keywording dialog and a real upload to the stub server. All UI work runs on
 * one shared STA thread fed by a queue. RunUI posts an action there while a timer answers
 * keywording dialogs and records and closes message boxes, so no test needs a user. Parallel runs
 * are off because the tests share that thread, the static error slot, the current ServerConfig and
 * the registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Belveza.Forms;
using Belveza.Ftp4Elo.Client;
using Belveza.Ftp4Elo.Client.ComServer;
using Belveza.Ftp4Elo.ClientAPI.UI;
using Belveza.Ftp4Elo.Configuration;
using Microsoft.Win32;
using Xunit;
using Application = Belveza.Ftp4Elo.Client.ComServer.Application;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ftp4EloClient.Tests
{
	public class ClientTests
	{
		/// <summary>
		/// Path of the client assembly, used both to start it as a process and as the expected
		/// LocalServer32 command.
		/// </summary>
		static readonly string Exe = typeof(Application).Assembly.Location;
		static readonly string ConfigDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");

		/// <summary>
		/// Work items for the UI thread, consumed in order, one at a time.
		/// </summary>
		static readonly BlockingCollection<Action> m_uiWork = new BlockingCollection<Action>();
		/// <summary>
		/// Error from the last RunUI: set by an exception thrown from the action or by an unhandled
		/// WinForms thread exception; reset at the start of each RunUI.
		/// </summary>
		static Exception m_uiError;

		/// <summary>
		/// One UI thread for all tests, as the program has: Mono's WinForms posts to the first UI thread.
		/// </summary>
		static ClientTests()
		{
			Thread thread = new Thread(() =>
			{
				// Blocks until work arrives, so the thread lives for the whole test run; being a
				// background thread, it does not keep the process alive.
				foreach (Action work in m_uiWork.GetConsumingEnumerable())
				{
					work();
				}
			});
			// COM and WinForms dialogs need a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			// ExitThread ends the running message loop, so a modal dialog or server loop that
			// failed returns and RunUI can report the error instead of hanging.
			System.Windows.Forms.Application.ThreadException += (sender, e) =>
			{
				m_uiError = e.Exception;
				System.Windows.Forms.Application.ExitThread();
			};
		}

		[DllImport("ole32.dll")]
		static extern int CoGetClassObject(ref Guid clsid, uint context, IntPtr serverInfo, ref Guid iid, out IntPtr classObject);

		static Process Start(string exe, string args)
		{
			// Runs the assembly under mono; stdout is redirected so that a caller can wait for the
			// server's first line.
			return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {args}") { UseShellExecute = false, RedirectStandardOutput = true });
		}

		static void RunClient(string args)
		{
			using (Process process = Start(Exe, args))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>
		/// Runs act on the UI thread; the keywording dialog is answered by answer, each message box is closed and its text returned.
		/// </summary>
		static List<string> RunUI(Action act, Action<ModalDialog> answer = null)
		{
			List<string> messages = new List<string>();
			m_uiError = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			m_uiWork.Add(() =>
			{
				// A WinForms timer ticks only while a message loop pumps, that is while act shows
				// a modal dialog, a message box or runs the server loop.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (sender, e) =>
				{
					foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
					{
						// DialogResult None skips a dialog that has already been answered but is
						// not yet closed, so it is answered only once.
						if (form is ModalDialog && form.Visible && form.DialogResult == DialogResult.None)
						{
							answer((ModalDialog)form);
						}
						else if (form.GetType().Name == "MessageBoxForm" && form.Visible)
						{
							// Mono's message box keeps its text in the private field msgbox_text;
							// reading it lets tests check error texts.
							messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
							form.Close();
						}
					}
				};
				timer.Start();
				try
				{
					act();
				}
				catch (Exception ex)
				{
					m_uiError = ex;
				}
				// Disposing the timer before done.Set keeps it from answering forms of the next
				// test.
				timer.Dispose();
				done.Set();
			});
			// One minute bounds a dialog that nothing answers; the assert fails instead of
			// blocking the test run.
			Assert.True(done.Wait(TimeSpan.FromMinutes(1)), "the UI still runs");
			Assert.Null(m_uiError);
			return messages;
		}

		static void Confirm(ModalDialog dialog)
		{
			// The keywording control names each text box after its index field, so a deep Find by
			// INVOICENO reaches it.
			dialog.Controls.Find("INVOICENO", true)[0].Text = "RE-4711";
			dialog.AcceptButton.PerformClick();
		}

		static ZipConfigStore SampleConfig(bool makeCurrent)
		{
			// Zips the sample directory with the stub server's own Zip, so the store reads exactly
			// what GET /config.zip would serve.
			return new ZipConfigStore(Ftp4EloServer.Program.Zip(ConfigDir), makeCurrent);
		}

		/// <summary>
		/// The caller's own context with the sample configuration's import rule and import dir
		/// </summary>
		static KeywordingDialogContext Context(ZipConfigStore store)
		{
			return new KeywordingDialogContext
			{
				ImportRule = store.GetImportRule("Invoices"),
				ImportDir = store.ServerConfig.ImportDirectories[0],
				BusinessObjectName = "Invoice"
			};
		}

		[Fact]
		public void RegisterAndUnregisterForTheCurrentUser()
		{
			// A fresh class id and a ProgID built from its first eight characters keep runs from
			// colliding with earlier registrations.
			string classId = Guid.NewGuid().ToString(), progId = "Test.Ftp4Elo" + classId.Substring(0, 8);
			RunClient($"/r /currentuser /progid {progId} /classid {classId}");
			using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes"))
			{
				Assert.Equal("{" + classId + "}", classes.OpenSubKey(progId + @"\Clsid").GetValue(""));
				RegistryKey server = classes.OpenSubKey(@"CLSID\{" + classId + "}");
				Assert.Equal(progId, server.OpenSubKey("ProgID").GetValue(""));
				// The local server command carries the class id, so the started server can
				// register under that CLSID.
				Assert.Equal($"{Exe} /classid \"{classId}\"", server.OpenSubKey("LocalServer32").GetValue(""));
			}
			RunClient($"/u /currentuser /progid {progId} /classid {classId}");
			using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes"))
			{
				// Registry names are compared in lower case; Guid.ToString gives lower case, so
				// the braced id matches as well.
				Assert.DoesNotContain(progId.ToLower(), classes.GetSubKeyNames().Select(name => name.ToLower()));
				Assert.DoesNotContain("{" + classId + "}", classes.OpenSubKey("CLSID").GetSubKeyNames().Select(name => name.ToLower()));
			}
		}

		[Fact]
		public void ServeUntilQuitThroughTheClassFactory()
		{
			// Registers the class id the in-process server below registers under, so
			// CoGetClassObject can find its running factory.
			RunClient("/register");
			int? aggregation = null, noInterface = null;
			string version = null;
			RunUI(() =>
			{
				// timers don't tick while Mono runs a hidden main form; the client starts when the server's loop idles
				EventHandler client = null;
				client = (sender, e) =>
				{
					// Unhooking on the first call keeps the client from running again on every
					// later idle.
					System.Windows.Forms.Application.Idle -= client;
					Guid classId = typeof(Application).GUID, iid = typeof(IClassFactory).GUID, other = typeof(IApplication).GUID;
					IntPtr instance;
					// Context 4 is CLSCTX_LOCAL_SERVER, the class object registered by the server
					// loop running on this thread.
					Marshal.ThrowExceptionForHR(CoGetClassObject(ref classId, 4, IntPtr.Zero, ref iid, out IntPtr pointer));
					IClassFactory factory = (IClassFactory)Marshal.GetObjectForIUnknown(pointer);
					// Record.Exception keeps the failed calls from leaving the handler; a non-zero
					// outer pointer asks for aggregation, which is refused.
					aggregation = Record.Exception(() => factory.CreateInstance(new IntPtr(1), ref classId, out instance))?.HResult;
					noInterface = Record.Exception(() => factory.CreateInstance(IntPtr.Zero, ref other, out instance))?.HResult;
					factory.CreateInstance(IntPtr.Zero, ref classId, out instance);
					IApplication application = (IApplication)Marshal.GetObjectForIUnknown(instance);
					version = application.Version;
					// Quit ends the server's loop, so HandleMain returns and the queued action
					// finishes.
					application.Quit();
				};
				System.Windows.Forms.Application.Idle += client;
				// With no arguments HandleMain starts serving; it blocks in its message loop until
				// Quit.
				ComServerCommandLineHandler.HandleMain(new string[0], typeof(FormBackground));
			});
			RunClient("/unregister");
			Assert.Equal(typeof(Application).Assembly.GetName().Version.ToString(), version);
			Assert.Equal(-2147221232, aggregation); // CLASS_E_NOAGGREGATION
			Assert.Equal(-2147467262, noInterface); // E_NOINTERFACE
		}

		[Fact]
		public void SplitCommandLinesByWindowsRules()
		{
			const string commandLine = "a \"b c\" d\\\"e ^^f";
			// SplitArgs also treats ^ as an escape, turning ^^f into ^f, while CommandLineToArgs
			// keeps both carets; both turn \" into a literal quote.
			Assert.Equal(new[] { "a", "b c", "d\"e", "^f" }, Application.SplitArgs(commandLine));
			Assert.Equal(new[] { "a", "b c", "d\"e", "^^f" }, Application.CommandLineToArgs(commandLine));
		}

		[Fact]
		public void ZipConfigStoreReadsTheConfiguration()
		{
			ZipConfigStore store = SampleConfig(true);
			ImportRule rule = store.GetImportRule("Invoices");
			// A rule is found by its Name or its ID, and both give the same instance.
			Assert.Same(rule, store.GetImportRule("R1"));
			Assert.Null(store.GetImportRule("Nope"));
			Assert.Equal("ImportRules.xml", rule.Parent.Parent.FileName);
			ImportDir importDir = store.ServerConfig.ImportDirectories.GetByAliasName("Invoices");
			Assert.Equal("ImportRules.xml", ((XMLImportAction)importDir.Actions.Single()).ImportRulesFile);
			Assert.IsType<Repository>(store.ServerConfig.Repositories.GetById(importDir.RepositoryID));
			// makeCurrent true makes this store's configuration the one that GetInstance returns.
			Assert.Same(store.ServerConfig, ServerConfig.GetInstance());
		}

		[Fact]
		public void RunCommandReportsEachCheckedError()
		{
			var cases = new Dictionary<string, Action<KeywordingDialogContext>>
			{
				["Invalid import directory: [Nope]"] = ctx => { ctx.ImportDir = null; ctx.ImportDirName = "Nope"; },
				["Invalid ELO repository Nope"] = ctx => ctx.ImportDir = new ImportDir { RepositoryID = "Nope", Actions = new List<ImportAction>() },
				["Invalid business object Nope"] = ctx => ctx.BusinessObjectName = "Nope",
				["No object mapping for business object Invoice"] = ctx => ctx.ImportRule.BusinessObjectMappings.Clear()
			};
			foreach (var errorCase in cases)
			{
				// Each case gets a new store because the mutations, such as clearing the mappings,
				// change the shared rule.
				KeywordingDialogContext ctx = Context(SampleConfig(true));
				errorCase.Value(ctx);
				bool result = true;
				List<string> messages = RunUI(() => result = new Application().RunCommand(new string[0], ctx));
				Assert.False(result);
				// Each checked error shows exactly one message box, and RunCommand returns false.
				Assert.Contains(errorCase.Key, messages.Single());
			}
		}

		[Fact]
		public void KeywordingDialogGivesTheMetaDocument()
		{
			ImportRule rule = SampleConfig(false).GetImportRule("Invoices");
			BusinessObjectContext ctx = new BusinessObjectContext { Object = rule.BusinessObjects[0], Mapping = rule.BusinessObjectMappings[0], ImportRule = rule };
			KeywordingDialogResult result = null;
			string title = null;
			RunUI(() => result = new Application().ShowKeywordingDialog(ctx, null), dialog =>
			{
				title = dialog.Text;
				Confirm(dialog);
			});
			// The dialog title is the business object's name, and the meta document takes its mask
			// from the mapping.
			Assert.Equal("Invoice", title);
			Assert.Equal(DialogResult.OK, result.DialogResult);
			Assert.Equal("Eingangsrechnung", result.MetaDocument.MaskName);
			Assert.Equal(new Dictionary<string, string> { ["INVOICENO"] = "RE-4711" }, result.MetaDocument.IndexFields);

			MemoryStream stream = new MemoryStream();
			result.MetaDocument.DocFile = "a.pdf";
			// False keeps the stream open so it can be rewound and parsed.
			result.MetaDocument.Save(stream, false);
			stream.Position = 0;
			XElement metaDocument = XDocument.Load(stream).Root;
			Assert.Equal("a.pdf", (string)metaDocument.Attribute("DocFile"));
			Assert.Equal("RE-4711", (string)metaDocument.Element("IndexField"));
		}

		[Fact]
		public void NothingIsUploadedOnCancelOrSimulate()
		{
			foreach (bool simulate in new[] { false, true })
			{
				KeywordingDialogContext ctx = Context(SampleConfig(true));
				ctx.Simulate = simulate;
				bool result = true;
				// missing.pdf does not exist, so any upload through the status dialog would fail
				// and show a message box; an empty message list shows that nothing was attempted.
				List<string> messages = RunUI(() => result = new Application().RunCommand(new[] { "/file", "missing.pdf" }, ctx),
					dialog => (simulate ? dialog.AcceptButton : dialog.CancelButton).PerformClick());
				Assert.False(result);
				Assert.Empty(messages);
			}
		}

		[Fact]
		public void RunCommandUploadsEachFileWithItsMetaData()
		{
			string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), upload = Path.Combine(temp, "upload");
			string[] files = { Path.Combine(temp, "a.pdf"), Path.Combine(temp, "b.txt") };
			Directory.CreateDirectory(temp);
			File.WriteAllText(files[0], "%PDF-1.4");
			File.WriteAllText(files[1], "text");
			// Binding port 0 lets the system pick a free port; stopping the listener frees it for
			// the server.
			TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
			portFinder.Start();
			int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
			portFinder.Stop();
			bool result = false;
			List<string> messages;
			using (Process server = Start(typeof(Ftp4EloServer.Program).Assembly.Location, $"\"{ConfigDir}\" \"{upload}\" {port}"))
			{
				// The server prints its Listening line once started, so reading it waits until PUT
				// requests can be served.
				server.StandardOutput.ReadLine();
				messages = RunUI(() => result = new Application().RunCommand(
					$"/port {port} /importdir Invoices /importrule Invoices /businessobject Invoice /file \"{files[0]}\" /file \"{files[1]}\""), Confirm);
				// The stub server loops forever, so it is killed once the command has returned.
				server.Kill();
			}
			Assert.Empty(messages);
			Assert.True(result);
			// Sorting by name puts the folders in order of their _0001 and _0002 suffix when the
			// part before it matches, which the per-index checks rely on.
			string[] folders = Directory.GetDirectories(Path.Combine(upload, "Invoices")).OrderBy(folder => folder).ToArray();
			Assert.Equal(2, folders.Length);
			for (int i = 0; i < 2; i++)
			{
				// The uploaded document's name is its folder name plus the source file's
				// extension, since the folder is the alias name without its extension.
				string name = Path.GetFileName(folders[i]) + Path.GetExtension(files[i]);
				Assert.Matches($"^Document_[0-9a-f]+_000{i + 1}$", Path.GetFileName(folders[i]));
				Assert.Equal(File.ReadAllBytes(files[i]), File.ReadAllBytes(Path.Combine(folders[i], name)));
				XElement metaDocument = XDocument.Load(Path.Combine(folders[i], "metadata.xml")).Root;
				Assert.Equal(name, (string)metaDocument.Attribute("DocFile"));
				Assert.Equal("RE-4711", (string)metaDocument.Element("IndexField"));
			}
		}
	}
}
