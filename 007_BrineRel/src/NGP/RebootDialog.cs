/*
 * Runs an external control tool with a "reboot" argument in a progress window, shows the tool's
 * output and closes on success. Showing the form triggers Go, which starts the process with stdout
 * and stderr redirected and read asynchronously. Each non-empty line is marshalled to the UI
 * thread and appended to the text box, and a line containing "[ERROR]" sets _error. When the
 * process exits, ToolExited derives ExitCode and either closes the form or reveals the Close
 * button.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace BrineRel.NGP
{
	public class RebootDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox tbProgress;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnClose;
		private string _target;
		/// <summary>
		/// Any output line containing "[ERROR]" sets this, and it turns a zero exit code into 1.
		/// </summary>
		private bool _error;

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			// The process object belongs to the form and is released with it.
			if (disposing)
				_runProc.Dispose();
			base.Dispose(disposing);
		}
		#endregion

		#region Designer
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RebootDialog));
            this.tbProgress = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbProgress
            // 
            resources.ApplyResources(this.tbProgress, "tbProgress");
            this.tbProgress.Name = "tbProgress";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.Name = "btnClose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // RebootDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.tbProgress);
            this.Name = "RebootDialog";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region Construction/Destruction

		/// <summary>
		/// Used for the single run started in Go, and its data and Exited events arrive on worker
		/// threads.
		/// </summary>
		Process _runProc = new Process();

		public RebootDialog(string target)
		{
            InitializeComponent();
            if (!String.IsNullOrEmpty(target))
            {
                // A target containing spaces is quoted so it stays one argument; for example, my
                // kit becomes "my kit".
                this._target = target.Contains(" ") ? String.Format("\"{0}\"", target) : target;
            }
            else
            {
                this._target = "";
            }
            this.ExitCode = 0;
            // The tool starts only once the form is shown, so its progress is visible.
            this.Shown += new EventHandler(RebootDialog_Shown);
        }

		public Int32 ExitCode { get; set; }

		#endregion

		#region Operations
		void RebootDialog_Shown(object sender, EventArgs e)
		{
			Go();
		}

		private void Go()
		{
			tbProgress.Text = "Rebooting...\r\n\r\n";
			// Places the caret after the 12 characters of "Rebooting...", ahead of the blank
			// lines.
			tbProgress.Select(12,0);

			string rebootExe = this.ToolPath;
			// A target "dev1" gives the arguments "reboot dev1", and an empty target gives just
			// "reboot".
			string args = "reboot" + (!string.IsNullOrEmpty(_target) ? " " + _target : "");

			ProcessStartInfo si = new ProcessStartInfo(rebootExe, args);
			si.UseShellExecute = false;
			si.CreateNoWindow = true;
			si.RedirectStandardOutput = true;
			si.RedirectStandardError = true;
			si.StandardErrorEncoding = System.Text.Encoding.ASCII;
			si.StandardOutputEncoding = System.Text.Encoding.ASCII;
			try
			{
				_runProc.StartInfo = si;
				_runProc.ErrorDataReceived += new DataReceivedEventHandler(ReceiveStandardErrorData);
				_runProc.OutputDataReceived += new DataReceivedEventHandler(ReceiveStandardOutputData);
				// Exited is raised only when EnableRaisingEvents is true.
				_runProc.EnableRaisingEvents = true;
				_runProc.Exited += new EventHandler(Tool_Exited);
				_runProc.Start();
				// The asynchronous reads can begin only after Start.
				_runProc.BeginErrorReadLine();
				_runProc.BeginOutputReadLine();
			}
			catch (Exception)
			{
				// When the start fails, ExitCode becomes 1 and the form stays open with its Close
				// button shown.
				_runProc.Dispose();
				this.ExitCode = 1;
				btnClose.Visible = true;
			}
		}

		void ReceiveStandardErrorData(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			ReceiveStandardErrorOrOutputData(e);
		}

		void ReceiveStandardOutputData(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			ReceiveStandardErrorOrOutputData(e);
		}

		void ReceiveStandardErrorOrOutputData(System.Diagnostics.DataReceivedEventArgs e)
		{
			try
			{
				// A null Data value marks the end of a stream, so it and empty lines are skipped.
				if ((e.Data != null) && (!string.IsNullOrEmpty(e.Data)))
				{
					if (tbProgress.InvokeRequired)
					{
						// Invoke blocks the reader thread until the line has been appended on the
						// UI thread.
						Invoke(new UpdateProgressTextCallback(UpdateProgressText), e.Data);
					}
					else
					{
						// For controls which were created on the same thread as the form itself.
						UpdateProgressText(e.Data);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void UpdateProgressText(string Text)
		{
			// Text is appended by replacing an empty selection at the end, which leaves the caret
			// there so the box scrolls to the newest line.
			int spot = tbProgress.Text.Length;
			tbProgress.Focus();
			tbProgress.Select(spot, 0);
			tbProgress.SelectedText = Text + "\r\n";
			if (Text.Contains("[ERROR]"))
			{
				_error = true;
			}
		}

		private void ToolExited()
		{
			try
			{
				if (_runProc != null)
				{
					int code = _runProc.ExitCode;
					// A zero exit code becomes 1 when an error line was seen; a code of 3 stays 3.
					this.ExitCode = ((_error) && (code == 0)) ? 1 : code;
				}
				if (ExitCode == 0)
				{
					Close();
				}
				else
				{
					btnClose.Visible = true;
				}
			}
			catch (System.Exception)
			{
				this.Close();
				this.ExitCode = 1;
			}
		}

		private void Tool_Exited(object sender, EventArgs e)
		{
			// Waits until the redirected output has been read to its end, so an error line seen
			// just before the exit is counted.
			_runProc.WaitForExit();
			// A workaround for threading issue since processing data requires
			// modifying Windows UI elements, which must be done on the main GUI thread.
			// Control.Invoke is used to marshal the call to the correct thread.
			if (this.InvokeRequired)
			{
				// ToolExited touches controls and closes the form, so it runs on the UI thread.
				this.Invoke(new ToolExitedCallback(ToolExited), null);
			}
			else
			{
				ToolExited();
			}
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion

		#region Use these to call into delegates on the GUI thread
		private delegate void UpdateProgressTextCallback(string Text);
		private delegate void ToolExitedCallback();
		#endregion

		#region Convenience predicates and methods

		/// <summary>
		/// Path to executable to be run
		/// </summary>
		private string ToolPath
		{
			// Without BELRAVEL_ROOT_DIR the path is relative, and starting the tool fails.
			get { return Path.Combine(Environment.GetEnvironmentVariable("BELRAVEL_ROOT_DIR") ?? "", @"PSP2\Tools\Target Manager Server\bin\psp2ctrl.exe"); }
		}
		#endregion
	}
}
