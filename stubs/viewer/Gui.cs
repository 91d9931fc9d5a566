// Stand-in for the viewer application's managed GUI toolkit as the bridge calls it:
// help, message boxes, recent files, commands and the interfaces they share, on real Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Pelvotor.Api.Interop;
using Autodesk.Pelvotor.Gui.Interface;

namespace Autodesk.Pelvotor.Gui.Interface
{
	public interface IHelp
	{
		string HelpID { get; set; }
		string HelpFile { get; set; }
		void ShowHelp();
	}

	public class OverrideHelpArgs : EventArgs
	{
		public bool Handled { get; set; }
	}

	public delegate void OverrideHelpHandler(object sender, OverrideHelpArgs e);

	// Values as MessageBoxButtons.
	public enum DialogButtons { OK, OKCancel, AbortRetryIgnore, YesNoCancel, YesNo, RetryCancel }

	// The default button, counted from the left.
	public enum DialogButtonID { Button1, Button2, Button3 }

	public enum AlignH { Left, Center, Right }

	public interface IDock
	{
		bool Closed { get; set; }
	}

	public interface IDockWindow : IDock
	{
		void Activate();
	}

	public interface ICommand
	{
		string Id { get; }
	}

	public interface IToggleCommand : ICommand
	{
		bool Checked { get; }
		void Execute(object parameter, LcUCIPExecutionContext context);
	}

	public interface ITooltipCB
	{
	}
}

namespace Autodesk.Pelvotor.Gui
{
	public static class NWHelp
	{
		public static bool IgnoreHelpRequest { get; set; }

		// The topic last shown, as "file::id"; help requests are dropped while ignored.
		public static string LastShown { get; private set; }

		public static void ShowHelp(IHelp help)
		{
			if (!IgnoreHelpRequest)
			{
				LastShown = help.HelpFile + "::" + help.HelpID;
			}
		}
	}

	public static class NWMessageBox
	{
		// Values as MessageBoxIcon.
		public enum Icon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

		// When nobody can click (the host says so, or VIEWER_UNATTENDED=1), the box is not shown and
		// the default button answers.
		public static bool Unattended = Environment.GetEnvironmentVariable("VIEWER_UNATTENDED") == "1";

		public static DialogResult Show(string message, string caption)
		{
			return Show(message, caption, DialogButtons.OK, Icon.None, DialogButtonID.Button1, "", "", "", "", null, null, null);
		}

		public static DialogResult Show(string message, string caption, DialogButtons buttons, Icon icon, DialogButtonID defaultButton, string s1, string details, string s2, string helpTopic)
		{
			return Show(message, caption, buttons, icon, defaultButton, s1, details, s2, helpTopic, null, null, null);
		}

		public static DialogResult Show(string message, string caption, DialogButtons buttons, Icon icon, string s1, string helpTopic, string button1, string button2, string button3)
		{
			return Show(message, caption, buttons, icon, DialogButtonID.Button1, s1, "", "", helpTopic, button1, button2, button3);
		}

		public static DialogResult Show(string message, string caption, DialogButtons buttons, Icon icon, DialogButtonID defaultButton, string s1, string details, string s2, string helpTopic, string button1, string button2, string button3)
		{
			DialogResult[] results = Results(buttons);
			int def = Math.Min((int)defaultButton, results.Length - 1);
			if (Unattended)
			{
				return results[def];
			}
			string[] labels = { button1, button2, button3 };
			using (Form box = new Form())
			{
				box.Text = caption;
				box.FormBorderStyle = FormBorderStyle.FixedDialog;
				box.StartPosition = FormStartPosition.CenterParent;
				box.ClientSize = new Size(360, string.IsNullOrEmpty(details) ? 120 : 200);
				if (!string.IsNullOrEmpty(details))
				{
					box.Controls.Add(new TextBox { Text = details, Multiline = true, ReadOnly = true, Dock = DockStyle.Fill });
				}
				box.Controls.Add(new Label { Text = message, Dock = DockStyle.Top, Height = 60, Padding = new Padding(8) });
				FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
				for (int i = results.Length - 1; i >= 0; i--)
				{
					Button b = new Button { Text = string.IsNullOrEmpty(labels[i]) ? results[i].ToString() : labels[i], DialogResult = results[i] };
					row.Controls.Add(b);
					if (i == def)
					{
						box.AcceptButton = b;
					}
				}
				box.Controls.Add(row);
				return box.ShowDialog(Autodesk.Pelvotor.Gui.ToolkitWrappers.NWForm.ApplicationMainWnd);
			}
		}

		private static DialogResult[] Results(DialogButtons buttons)
		{
			switch (buttons)
			{
			case DialogButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
			case DialogButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
			case DialogButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
			case DialogButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
			case DialogButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
			default: return new[] { DialogResult.OK };
			}
		}
	}
}

namespace Autodesk.Pelvotor.Gui.Command
{
	// Most recent first; pinned files stay when the list is cut to MaxLength.
	public class MRUFileList
	{
		private readonly List<string> m_files = new List<string>();
		private readonly HashSet<string> m_pinned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private int m_max = 10;

		public int Count => m_files.Count;

		public int MaxLength
		{
			get { return m_max; }
			set { m_max = value; Trim(); }
		}

		public string GetAt(int idx) => m_files[idx];

		public void Add(string file)
		{
			int at = m_files.FindIndex(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase));
			if (at >= 0)
			{
				m_files.RemoveAt(at);
			}
			m_files.Insert(0, file);
			Trim();
		}

		public bool GetIsPinned(string path) => m_pinned.Contains(path);

		public void SetIsPinned(string path, bool value)
		{
			if (!value)
			{
				m_pinned.Remove(path);
				Trim();
			}
			else if (m_files.Exists(f => string.Equals(f, path, StringComparison.OrdinalIgnoreCase)))
			{
				m_pinned.Add(path);
			}
		}

		private void Trim()
		{
			for (int i = m_files.Count - 1; i >= 0 && m_files.Count > m_max; i--)
			{
				if (!m_pinned.Contains(m_files[i]))
				{
					m_files.RemoveAt(i);
				}
			}
		}
	}

	public class ToggleCommand : IToggleCommand
	{
		private readonly Action<bool> m_changed;

		public ToggleCommand(string id, Action<bool> changed)
		{
			Id = id;
			m_changed = changed;
		}

		public string Id { get; }
		public bool Checked { get; private set; }

		public void Execute(object parameter, LcUCIPExecutionContext context)
		{
			Checked = !Checked;
			m_changed?.Invoke(Checked);
		}
	}

	public static class CommandManager
	{
		private static readonly Dictionary<string, ICommand> s_commands = new Dictionary<string, ICommand>();

		public static void Add(ICommand command)
		{
			s_commands[command.Id] = command;
		}

		public static ICommand FindCommand(string id)
		{
			ICommand command;
			return s_commands.TryGetValue(id, out command) ? command : null;
		}
	}
}
