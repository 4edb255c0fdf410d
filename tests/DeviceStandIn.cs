using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace TiProg.Tests
{
	/// <summary>
	/// Runs the programmer stand-in (stubs/TiProgDevice, built beside the tests) under mono on a pty
	/// linked at linkPath (and at linkPath upper-cased); options go to its command line, e.g.
	/// "--firmware", "0.9.0". Stop or Dispose kills it and removes its links.
	/// </summary>
	public sealed class DeviceStandIn : IDisposable
	{
		private readonly Process m_process;
		private readonly StringBuilder m_log = new StringBuilder();

		public string LinkPath { get; private set; }

		public int ProcessId
		{
			get { return m_process.Id; }
		}

		/// <summary>What the stand-in has printed so far, one line per request.</summary>
		public string Log
		{
			get
			{
				lock (m_log)
				{
					return m_log.ToString();
				}
			}
		}

		/// <summary>
		/// Waits up to 10 s until the log holds text the given number of times (its output comes
		/// through a pipe, a little after the answer); false if it does not.
		/// </summary>
		public bool WaitForLog(string text, int times = 1)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (Log.Split(new[] { text }, StringSplitOptions.None).Length - 1 < times)
			{
				if (watch.ElapsedMilliseconds > 10000)
				{
					return false;
				}
				Thread.Sleep(20);
			}
			return true;
		}

		public DeviceStandIn(string linkPath, params string[] options)
		{
			LinkPath = linkPath;
			StringBuilder arguments = new StringBuilder("\"" + ExePath() + "\" \"" + linkPath + "\"");
			foreach (string option in options)
			{
				arguments.Append(" \"").Append(option).Append('"');
			}
			ProcessStartInfo start = new ProcessStartInfo("mono", arguments.ToString())
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			m_process = new Process { StartInfo = start };
			DataReceivedEventHandler append = (sender, e) =>
			{
				if (e.Data != null)
				{
					lock (m_log)
					{
						m_log.AppendLine(e.Data);
					}
				}
			};
			m_process.OutputDataReceived += append;
			m_process.ErrorDataReceived += append;
			m_process.Start();
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();

			Stopwatch watch = Stopwatch.StartNew();
			while (!Log.Contains("Listening on ") || !File.Exists(linkPath))
			{
				if (m_process.HasExited || watch.ElapsedMilliseconds > 30000)
				{
					Stop();
					throw new InvalidOperationException("The device stand-in did not start: " + Log);
				}
				Thread.Sleep(50);
			}
		}

		public void Stop()
		{
			if (!m_process.HasExited)
			{
				m_process.Kill();
				m_process.WaitForExit(10000);
			}
			foreach (string link in new[] { LinkPath, LinkPath.ToUpperInvariant() })
			{
				if (Directory.Exists(Path.GetDirectoryName(link)))
				{
					File.Delete(link);
				}
			}
			// Folders made only for the upper-cased link (e.g. /DEV) go when they are empty.
			for (string dir = Path.GetDirectoryName(LinkPath.ToUpperInvariant()); dir != null && dir != dir.ToLowerInvariant(); dir = Path.GetDirectoryName(dir))
			{
				if (!Directory.Exists(dir) || Directory.GetFileSystemEntries(dir).Length > 0)
				{
					break;
				}
				Directory.Delete(dir);
			}
		}

		public void Dispose()
		{
			Stop();
		}

		/// <summary>
		/// The stand-in's exe: stubs/TiProgDevice/bin/{configuration}/net48 of the repository that holds
		/// this test assembly (tests/bin/{configuration}/net48).
		/// </summary>
		static string ExePath()
		{
			string output = Path.GetDirectoryName(typeof(DeviceStandIn).Assembly.Location);
			for (string dir = output; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string project = Path.Combine(dir, "stubs", "TiProgDevice");
				if (Directory.Exists(project))
				{
					string relative = output.Substring(Path.Combine(dir, "tests").Length + 1);
					return Path.Combine(project, relative, "TiProgDevice.exe");
				}
			}
			throw new FileNotFoundException("stubs/TiProgDevice not found above " + output);
		}
	}
}
