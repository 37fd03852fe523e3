/*
 * Starts the WPF application and catches unhandled errors from the app domain, the dispatcher and
 * unobserved tasks. At startup it reads command-line switches, sets the log level and opens the
 * main window. Every error handler passes into SetError, which records only the first error.
 * SetError saves a report with the version, OS, CPU count, available memory and the exception
 * chain into the persisted settings, launches a separate reporting program and logs the error as
 * fatal.
 */
using CsvHelper.Configuration;
using IndexCommons.Models;
using Microsoft.Web.WebView2.Core;
using PDFiumCore;
using Syncfusion.Licensing;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Fenvalio
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// Set under LockObject by the first error that arrives. Later errors from any source are
		/// ignored, so only one report is written and only one reporting process is started.
		/// </summary>
		private bool HasException = false;
		private object LockObject = new object();

		public App()
		{
			AppDomain.CurrentDomain.UnhandledException += (s, e) =>
			{
				SetError(e.ExceptionObject as Exception, "CurrentDomain.UnhandledException");
			};
			DispatcherUnhandledException += (s, e) =>
			{
				SetError(e.Exception, "DispatcherUnhandledException");
			};
			TaskScheduler.UnobservedTaskException += (s, e) =>
			{
				SetError(e.Exception, "UnobservedTaskException");
			};

			// Registered in the constructor, which runs before Startup creates any window.
			SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			Boolean UseWebView = true;
			Boolean debugLog = false;
			// Switches match case-insensitively and unrecognised arguments are ignored, so
			// "--NoWebView extra" only disables the web view.
			for (int i = 0; i < e.Args.Length; i++)
			{
				if (e.Args[i].ToLower() == "--nowebview")
				{
					UseWebView = false;
				}
				else if (e.Args[i].ToLower() == "--debuglog")
				{
					debugLog = true;
				}
			}
			// Without --debuglog, only Error and higher levels are logged.
			Helper.Logger.InitLogger(debugLog ? Serilog.Events.LogEventLevel.Debug : Serilog.Events.LogEventLevel.Error);

			MainWindow wnd = new MainWindow(UseWebView);
			wnd.Show();
		}

		public void SetError(Exception ex, string type)
		{
			lock (this.LockObject)
			{
				if (!HasException)
				{
					HasException = true;
					// Settings are loaded fresh, and the error is attached and saved before the
					// reporter starts, so the error is already persisted when that program runs.
					var Settings = IndexCommons.Models.Settings.Load();

					Settings.LastError = new LastError()
					{
						ErrorCategory = type,
						ExceptionMessage = $"Version          : {Assembly.GetEntryAssembly().GetName().Version?.ToString()}" + Environment.NewLine +
											$"Windows          : {Environment.OSVersion.VersionString}" + Environment.NewLine +
											$"CPU Cores        : {Environment.ProcessorCount.ToString()}" + Environment.NewLine +
											$"Available Memory : {IndexCommons.Utils.MemoryInfo.GetAvailableMemory().ToString()}" + Environment.NewLine +
											ExceptionToString(ex)
					};
					Settings.Save();

					using (Process prs = new Process())
					{

						try
						{
							prs.StartInfo.UseShellExecute = false;
							prs.StartInfo.FileName = "ReportProblem.exe";
							prs.StartInfo.CreateNoWindow = true;
							prs.Start();

							Helper.Logger.Fatal(ex, "Fatal error in Fenvalio", Settings.LastError);
						}
						finally
						{
						}
					}
				}
			}
		}

		static string ExToStr(Exception ex)
		{
			return ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + ex.Source + Environment.NewLine + ex.HResult.ToString() + Environment.NewLine;
		}

		/// <summary>
		/// Joins the exception with at most two levels of inner exceptions, separated by dashed
		/// lines, and leaves out any deeper inner exceptions. If building the text throws, the
		/// result falls back to the ToString output of both exceptions.
		/// </summary>
		public static string ExceptionToString(Exception ex)
		{
			try
			{
				var SetErrorConstruct = ExToStr(ex);
				if (ex.InnerException != null)
				{
					SetErrorConstruct += $"-------------------------------" + Environment.NewLine;
					SetErrorConstruct += ExToStr(ex.InnerException);
					if (ex.InnerException.InnerException != null)
					{
						SetErrorConstruct += $"-------------------------------" + Environment.NewLine;
						SetErrorConstruct += ExToStr(ex.InnerException.InnerException);
					}
				}
				return SetErrorConstruct;
			}
			catch (Exception ex2)
			{
				return ex.ToString() + ex2.ToString();
			}
		}
	}
}
