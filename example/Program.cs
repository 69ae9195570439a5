// The host's part, short: loads the add-in through AddInManager, establishes the data type
// named, loads its setup parameters from the file (or runs the setup step and saves them there
// on OK) and drives its jobs, printing every table that comes back.
//   EvleVo.Example <database file> Sample <parameter file> [command ...]
//     commands, typed when none are given: browse, get, more, refresh [new | <days>], info, setup
//   EvleVo.Example <database file> Monitor <parameter file> <batch | rt> <interval s> <count>
//     typed commands: status, pending, stop
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using EvleVo.Data;
using Sherpa.BSTierInterface;
using Sherpa.SherpaBSTier;
using Topos.TPDataTier;
using Topos.TPDBConnection;
using Topos.ToposExceptions;

namespace EvleVo.Example
{
	class Program
	{
		static BSTier mTier;
		static int mAppendId;

		[STAThread]
		static int Main(string[] args)
		{
			ProviderSQLServer.ConnectionString = "Data Source=" + args[0];
			AddInManager addInManager = new AddInManager();
			Console.WriteLine("Data types: " + String.Join(", ", (string[])addInManager.GetDataTypeList().ToArray(typeof(string))));

			BSTierInfo info = new BSTierInfo();
			info.DataTypeName = args[1];
			info.AddInName = "EvleVo.Data";
			info.CompanyName = "EvleVo";
			try
			{
				mTier = addInManager.GetBSTier(info);
				mTier.Establish(info, new DBConnection());
				IMonitor monitor = mTier as IMonitor;
				if (monitor != null)
				{
					SetDelegates(monitor);
				}
				if (File.Exists(args[2]))
				{
					using (FileStream stream = File.OpenRead(args[2]))
					{
						mTier.LoadSetupParams(stream);
					}
				}
				else if (!Setup(args[2]))
				{
					return 1;
				}

				if (monitor != null)
				{
					RunMonitor(monitor, args);
				}
				else
				{
					foreach (string command in Commands(args, 3))
					{
						RunSample(command, args[2]);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.GetType().Name + ": " + Describe(ex));
				return 1;
			}
			return 0;
		}

		static IEnumerable<string> Commands(string[] args, int first)
		{
			for (int i = first; i < args.Length; i++)
			{
				yield return args[i];
			}
			string line;
			while (args.Length <= first && (line = Console.ReadLine()) != null)
			{
				yield return line.Trim();
			}
		}

		static string Describe(Exception ex)
		{
			return ex.InnerException == null ? ex.Message : ex.Message + " - " + Describe(ex.InnerException);
		}

		/// <summary>
		/// The host's setup step; the parameters are saved to the file on OK.
		/// </summary>
		static bool Setup(string paramFile)
		{
			bool ok;
			if (mTier is IMonitor)
			{
				ok = ((IMonitor)mTier).SetupMonitorQuery();
			}
			else
			{
				// as the host does: the parameters are kept before the dialog and put back on Cancel
				MemoryStream saved = new MemoryStream();
				mTier.BaseISetupParams.Save(saved);
				IBSTierSetup setup = mTier.GetSetup();
				setup.ShowDialog();
				ok = setup.GetStatus();
				if (!ok)
				{
					saved.Position = 0;
					mTier.LoadSetupParams(saved);
				}
			}
			Console.WriteLine(ok ? "setup: OK" : "setup: cancelled");
			if (ok)
			{
				using (FileStream stream = File.Create(paramFile))
				{
					mTier.BaseISetupParams.Save(stream);
				}
			}
			return ok;
		}

		static void RunSample(string command, string paramFile)
		{
			string[] words = command.Split(' ');
			try
			{
				switch (words[0])
				{
					case "browse":
						Print(mTier.GetBrowserData(), null);
						break;
					case "get":
						Print(mTier.Acquire(AcquisitionType.eAquireNew), null);
						break;
					case "more":
						Print(mTier.Acquire(AcquisitionType.eAcquireMore), null);
						break;
					case "refresh":
						if (words.Length > 1)
						{
							// the host's refresh settings: new samples, or the last days given
							BrowserSelectBaseParam param = (BrowserSelectBaseParam)mTier.BaseISetupParams;
							param.IsRefreshNewSamplesState = words[1] == "new";
							if (!param.IsRefreshNewSamplesState)
							{
								param.RefDateTimeRefreshParams = new DateTimeParams();
								param.RefDateTimeRefreshParams.Days = Int32.Parse(words[1]);
							}
						}
						DataSet refreshed = mTier.Acquire(AcquisitionType.eRefresh);
						if (refreshed == null)
						{
							Console.WriteLine("refresh: no new data");
						}
						else
						{
							Print(refreshed, null);
						}
						break;
					case "info":
						InstrumentInfo instrumentInfo = mTier.GetInstrumentInfo();
						foreach (PropertyInfo property in typeof(InstrumentInfo).GetProperties())
						{
							Console.WriteLine(property.Name + ": " + property.GetValue(instrumentInfo, null));
						}
						Console.WriteLine("Providers: " + String.Join(", ", mTier.GetProviderList()));
						mTier.TestConnection();
						Console.WriteLine("Connection: OK");
						break;
					case "setup":
						Setup(paramFile);
						break;
					default:
						Console.WriteLine("unknown command: " + command);
						break;
				}
			}
			catch (BSTierException ex)
			{
				Console.WriteLine("BSTierException: " + Describe(ex));
			}
		}

		static void SetDelegates(IMonitor monitor)
		{
			monitor.SetNewDataDelegate(delegate(MonitorDataEventArg e)
			{
				string rowFilter = null;
				if (e.AcqType == MonitorAcqType.Update)
				{
					// as the host does: append the new samples, then show what was appended
					monitor.GetMonitorDataUI();
					rowFilter = "AppendID = " + (++mAppendId);
				}
				else
				{
					mAppendId = 0;
				}
				Console.WriteLine("new data: " + e.AcqType);
				Print(mTier.DataSetRef, rowFilter);
			});
			monitor.SetMessageDelegate(delegate(MonitorMsgEventArg e) { Console.WriteLine("message: " + e.Message); });
			monitor.SetPendingCntDelegate(delegate(MonitorStatEventArg e) { Console.WriteLine("pending: " + e.Count); });
		}

		static void RunMonitor(IMonitor monitor, string[] args)
		{
			monitor.SetupMonitor(args[3] == "rt", Int32.Parse(args[4]), Int32.Parse(args[5]));
			Console.WriteLine(monitor.StartMonitoring() ? "monitoring started" : "monitoring not started");
			foreach (string command in Commands(args, 6))
			{
				if (command == "status")
				{
					Console.WriteLine("status: " + (monitor.MonitorStatus() ? "running" : "stopped"));
				}
				else if (command == "pending")
				{
					Console.WriteLine("pending: " + (monitor.GetMonitorDataPending() ? "fetched" : "nothing fetched"));
				}
				else if (command == "stop")
				{
					break;
				}
			}
			monitor.StopMonitoring();
			monitor.MonitorDispose();
			Console.WriteLine("monitoring stopped");
		}

		static void Print(DataSet ds, string rowFilter)
		{
			foreach (DataTable table in ds.Tables)
			{
				DataRow[] rows = table.Select(rowFilter);
				Console.WriteLine("== {0}: {1} rows", table.TableName, rows.Length);
				string[] cells = new string[table.Columns.Count];
				for (int i = 0; i < cells.Length; i++)
				{
					cells[i] = table.Columns[i].ColumnName;
				}
				Console.WriteLine(String.Join(" | ", cells));
				foreach (DataRow row in rows)
				{
					for (int i = 0; i < cells.Length; i++)
					{
						cells[i] = Convert.ToString(row[i]);
					}
					Console.WriteLine(String.Join(" | ", cells));
				}
			}
		}
	}
}
