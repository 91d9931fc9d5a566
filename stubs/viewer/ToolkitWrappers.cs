// Stand-in for the viewer application's Windows Forms toolkit as the bridge calls it:
// the main form with its status bar, application button and dock windows, and the status-bar
// progress control.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Pelvotor.Gui.Interface;

namespace Autodesk.Pelvotor.Gui.ToolkitWrappers
{
	public class NWForm : Form, Autodesk.Pelvotor.OdViewDll.IMainWindow
	{
		private readonly Panel m_statusBar = new Panel { Dock = DockStyle.Bottom, Height = 24 };
		private readonly Label m_statusText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
		private readonly Button m_appButton = new Button { Text = "App", Dock = DockStyle.Top, Height = 28 };
		private readonly ToolTip m_tooltip = new ToolTip();
		private readonly Dictionary<string, DockWindow> m_docks = new Dictionary<string, DockWindow>();
		private FormBorderStyle m_restoreBorder;
		private FormWindowState m_restoreState;
		private Rectangle m_restoreBounds;
		private bool m_fullScreen;

		public NWForm()
		{
			Text = "Viewer";
			ClientSize = new Size(800, 500);
			m_statusBar.Controls.Add(m_statusText);
			Controls.Add(m_statusBar);
			Controls.Add(m_appButton);
			ApplicationMainWnd = this;
		}

		public static NWForm ApplicationMainWnd { get; private set; }

		public string StatusBarText
		{
			get { return m_statusText.Text; }
			set { m_statusText.Text = value; }
		}

		// The controls on the status bar besides its text.
		public int StatusControlCount => m_statusBar.Controls.Count - 1;

		public bool AppButtonTooltipShown { get; private set; }

		public void AddStatusControl(Control control, AlignH align)
		{
			control.Dock = align == AlignH.Left ? DockStyle.Left : DockStyle.Right;
			if (control.Parent != m_statusBar)
			{
				m_statusBar.Controls.Add(control);
			}
		}

		public DockWindow AddDockWindow(string id, string title)
		{
			DockWindow dock = new DockWindow(title);
			m_docks[id] = dock;
			Controls.Add(dock);
			return dock;
		}

		public IDockWindow GetDockWindow(string id)
		{
			DockWindow dock;
			return m_docks.TryGetValue(id, out dock) ? dock : null;
		}

		public void ShowAppButtonTooltip()
		{
			m_tooltip.Show("Open, save and export files", m_appButton, 0, m_appButton.Height);
			AppButtonTooltipShown = true;
		}

		public void CloseAppButtonTooltip()
		{
			m_tooltip.Hide(m_appButton);
			AppButtonTooltipShown = false;
		}

		// Full screen drops the border and fills the screen; leaving it restores both.
		public bool FullScreen
		{
			get { return m_fullScreen; }
			set
			{
				if (value == m_fullScreen)
				{
					return;
				}
				m_fullScreen = value;
				if (value)
				{
					m_restoreBorder = FormBorderStyle;
					m_restoreState = WindowState;
					m_restoreBounds = Bounds;
					FormBorderStyle = FormBorderStyle.None;
					WindowState = FormWindowState.Maximized;
					Bounds = Screen.FromControl(this).Bounds;
				}
				else
				{
					FormBorderStyle = m_restoreBorder;
					WindowState = m_restoreState;
					Bounds = m_restoreBounds;
				}
			}
		}
	}

	public class DockWindow : Panel, IDockWindow
	{
		private bool m_closed;

		public DockWindow(string title)
		{
			Dock = DockStyle.Right;
			Width = 180;
			BorderStyle = BorderStyle.FixedSingle;
			Controls.Add(new Label { Text = title, Dock = DockStyle.Top });
		}

		public bool Closed
		{
			get { return m_closed; }
			set { m_closed = value; Visible = !value; }
		}

		public bool IsActive { get; private set; }

		public void Activate()
		{
			BringToFront();
			Focus();
			IsActive = true;
		}
	}

	// A bar filled to Value of Maximum, with a state square drawn in the colour of image
	// BaseImageIndex + IconOffset.
	public class ProgressCustom : Control
	{
		private static readonly Color[] s_images = { Color.SteelBlue, Color.SeaGreen, Color.Goldenrod, Color.Firebrick };
		private int m_value;

		public ProgressCustom()
		{
			Width = 120;
			DoubleBuffered = true;
		}

		public int Maximum { get; set; } = 100;

		public int Value
		{
			get { return m_value; }
			set { m_value = Math.Max(0, Math.Min(Maximum, value)); }
		}

		public int IconOffset { get; set; }
		public int BaseImageIndex { get; set; }

		public void ForcePaint()
		{
			Invalidate();
			Update();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			int icon = Height - 4;
			int image = ((BaseImageIndex + IconOffset) % s_images.Length + s_images.Length) % s_images.Length;
			using (Brush b = new SolidBrush(s_images[image]))
			{
				e.Graphics.FillRectangle(b, 2, 2, icon, icon);
			}
			Rectangle bar = new Rectangle(icon + 6, 4, Width - icon - 10, Height - 8);
			e.Graphics.DrawRectangle(Pens.Gray, bar);
			if (Maximum > 0)
			{
				e.Graphics.FillRectangle(Brushes.SteelBlue, bar.X + 1, bar.Y + 1, (bar.Width - 1) * Value / Maximum, bar.Height - 1);
			}
		}
	}
}
