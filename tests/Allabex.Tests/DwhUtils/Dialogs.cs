using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// Shows 006's dialogs in real windows: on an X display (Xvfb started here when DISPLAY is unset,
	/// ended with the test process), each on a UI thread of its own, answered by a timer on that thread.
	/// </summary>
	[CollectionDefinition("Dialogs", DisableParallelization = true)]
	public class DialogsCollection { }

	internal static class Dialogs
	{
		static readonly object gate = new object();
		static Process xvfb;

		static void EnsureDisplay()
		{
			lock (gate)
			{
				if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
					return;
				int n = 90;
				while (File.Exists("/tmp/.X" + n + "-lock")) n++;
				xvfb = Process.Start(new ProcessStartInfo("Xvfb", ":" + n + " -screen 0 1024x768x24 -nolisten tcp -terminate") { UseShellExecute = false });
				AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { xvfb.Kill(); } catch { } };
				for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++) Thread.Sleep(100);
				Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
			}
		}

		/// <summary>Runs show; when its form is up, answer reads it and clicks a button.</summary>
		public static T Run<T>(Func<T> show, Action<Form> answer)
		{
			EnsureDisplay();
			T result = default(T);
			Exception error = null;
			var thread = new Thread(() =>
			{
				var timer = new System.Windows.Forms.Timer { Interval = 300 };
				timer.Tick += (s, e) =>
				{
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
					if (form == null) return;
					timer.Stop();
					try { answer(form); }
					catch (Exception ex) { error = ex; form.Close(); }
				};
				timer.Start();
				try { result = show(); }
				catch (Exception ex) { error = error ?? ex; }
				timer.Dispose();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the dialog was not answered");
			if (error != null) throw new Exception("dialog", error);
			return result;
		}

		public static IEnumerable<Control> All(Control root)
		{
			foreach (Control c in root.Controls)
			{
				yield return c;
				foreach (Control inner in All(c)) yield return inner;
			}
		}

		public static void Click(Form form, string text)
		{
			All(form).OfType<Button>().Single(b => b.Visible && b.Text == text).PerformClick();
		}
	}
}
