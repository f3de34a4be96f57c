using System.Drawing;

namespace CustomUI
{
	/// <summary>
	/// 	Color values for button styled objects
	/// </summary>
	public class ButtonColours
	{
		/// <summary>Standard</summary>
		private static readonly Color Primary = Color.FromArgb(255, 55, 71, 79);
		/// <summary>
		/// Static fields initialise in textual order, so Primary must stay above anything blended
		/// from it.
		/// </summary>
		private static readonly Color Primary_light = WhiteOverlay(Primary, 0.32);
		private static readonly Color Primary_dark = Overlay(Primary, Color.Black, 0.32);

		/// <summary>Standard button</summary>
		public static Brush ButtonColor => new SolidBrush(Primary);
		/// <summary>Clicked button</summary>
		public static Brush ClickedButtonColor => new SolidBrush(Primary_light);
		/// <summary>Standard border</summary>
		public static Color BorderColour => Primary_dark;
		/// <summary>Clicked border</summary>
		public static Color ClickedBorderColour => Primary;
		/// <summary>Grey</summary>
		public static Color SpacerColour => Color.DarkGray;
		/// <summary>Dark text</summary>
		public static Brush AnnotationTextDark => Brushes.Black;
		/// <summary>Bright text</summary>
		public static Brush AnnotationTextBright => Brushes.White;
		/// <summary> Active clicked button </summary>
		public static Brush ClickedButtonColour => new SolidBrush(Primary_light);
		/// <summary>Mouse hover default button</summary>
		public static Brush HoverButtonColour => new SolidBrush(Overlay(Primary, Color.Black, 0.04));
		/// <summary>Mouse hover default border</summary>
		public static Color HoverBorderColour => WhiteOverlay(Primary, 0.86);

		/// <summary>Create an opaque color blended toward white</summary>
		/// <param name="original">Source color</param>
		/// <param name="ratio">Ratio to shift toward target (0 = source, 1 = white)</param>
		public static Color WhiteOverlay(Color original, double ratio)
		{
			var overlay = Color.White;
			// Alpha is always forced to 255 and the cast truncates. With Primary and a ratio of
			// 0.32, red becomes 0.32 * 255 + 0.68 * 55 = 119. Ratios outside 0..1 can leave
			// 0..255, which FromArgb rejects.
			return Color.FromArgb(255,
				(int)(ratio * overlay.R + (1 - ratio) * original.R),
				(int)(ratio * overlay.G + (1 - ratio) * original.G),
				(int)(ratio * overlay.B + (1 - ratio) * original.B));
		}

		/// <summary>Create an opaque color blended toward an overlay color</summary>
		/// <param name="original">Source color</param>
		/// <param name="overlay">Target overlay color</param>
		/// <param name="ratio">Ratio to shift toward target (0 = source, 1 = overlay)</param>
		public static Color Overlay(Color original, Color overlay, double ratio)
		{
			// Blending Primary toward black at 0.32 scales each channel by 0.68, giving 37, 48 and
			// 53.
			return Color.FromArgb(255,
				(int)(ratio * overlay.R + (1 - ratio) * original.R),
				(int)(ratio * overlay.G + (1 - ratio) * original.G),
				(int)(ratio * overlay.B + (1 - ratio) * original.B));
		}

	}
}
