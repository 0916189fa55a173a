// Stand-in for the third-party MRG LoadingCircle control (a spinning "busy" circle of spokes,
// here with a line of text under it). Holds only the members DeviceInstaller calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MRG.Controls.UI
{
	public class LoadingCircle : Control
	{
		public enum StylePresets
		{
			Custom,
			MacOSX
		}

		private readonly Timer m_timer = new Timer();
		private int m_position;
		private Color m_color = Color.DarkGray;
		private int m_innerCircleRadius = 5;
		private int m_outerCircleRadius = 11;
		private int m_numberSpoke = 12;
		private int m_spokeThickness = 2;
		private StylePresets m_stylePreset = StylePresets.Custom;
		private string m_loadingText = "";
		private Font m_loadingTextFont;

		public LoadingCircle()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			m_timer.Interval = 80;
			m_timer.Tick += (s, e) => { m_position = (m_position + 1) % m_numberSpoke; Invalidate(); };
		}

		public bool Active
		{
			get { return m_timer.Enabled; }
			set { m_timer.Enabled = value; Invalidate(); }
		}

		public Color Color
		{
			get { return m_color; }
			set { m_color = value; Invalidate(); }
		}

		public int InnerCircleRadius
		{
			get { return m_innerCircleRadius; }
			set { m_innerCircleRadius = value; Invalidate(); }
		}

		public int OuterCircleRadius
		{
			get { return m_outerCircleRadius; }
			set { m_outerCircleRadius = value; Invalidate(); }
		}

		public int NumberSpoke
		{
			get { return m_numberSpoke; }
			set { m_numberSpoke = Math.Max(1, value); m_position %= m_numberSpoke; Invalidate(); }
		}

		public int SpokeThickness
		{
			get { return m_spokeThickness; }
			set { m_spokeThickness = Math.Max(1, value); Invalidate(); }
		}

		/// <summary>Milliseconds per step of the rotation.</summary>
		public int RotationSpeed
		{
			get { return m_timer.Interval; }
			set { m_timer.Interval = Math.Max(1, value); }
		}

		public StylePresets StylePreset
		{
			get { return m_stylePreset; }
			set
			{
				m_stylePreset = value;
				if (value == StylePresets.MacOSX)
				{
					m_innerCircleRadius = 5;
					m_outerCircleRadius = 11;
					NumberSpoke = 12;
					SpokeThickness = 2;
				}
			}
		}

		public string LoadingText
		{
			get { return m_loadingText; }
			set { m_loadingText = value ?? ""; Invalidate(); }
		}

		public Font LoadingTextFont
		{
			get { return m_loadingTextFont ?? Font; }
			set { m_loadingTextFont = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var centre = new PointF(Width / 2f, Height / 2f);
			for (int i = 0; i < m_numberSpoke; i++)
			{
				// The spoke at the current position is solid; the ones behind it fade out.
				int age = (m_position - i + m_numberSpoke) % m_numberSpoke;
				int alpha = Active ? 255 - age * 200 / m_numberSpoke : 80;
				double angle = 2 * Math.PI * i / m_numberSpoke;
				float cos = (float) Math.Cos(angle), sin = (float) Math.Sin(angle);
				using (var pen = new Pen(Color.FromArgb(alpha, m_color), m_spokeThickness))
				{
					pen.StartCap = pen.EndCap = LineCap.Round;
					g.DrawLine(pen, centre.X + cos * m_innerCircleRadius, centre.Y + sin * m_innerCircleRadius,
						centre.X + cos * m_outerCircleRadius, centre.Y + sin * m_outerCircleRadius);
				}
			}
			if (m_loadingText.Length > 0)
			{
				var size = g.MeasureString(m_loadingText, LoadingTextFont);
				using (var brush = new SolidBrush(ForeColor))
					g.DrawString(m_loadingText, LoadingTextFont, brush, centre.X - size.Width / 2, centre.Y + m_outerCircleRadius + 6);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
