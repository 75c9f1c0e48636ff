/*
 * Checks ImageClass scaling, saving as a bitmap and resizing through an external convert program,
 * and checks GestioneImmagini rotation. Each test works on small PNGs drawn by Picture. Every
 * picture is blue with one red pixel in its top-left corner, so a test can tell where that corner
 * lands after rotating or mirroring. The expected sizes show the scaling rule. The longer side is
 * brought to the given limit and the other side keeps the ratio. With no limit, the size is
 * unchanged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace FunzioniComuni.Tests
{
	public class ImmaginiTests
	{
		/// <summary>
		/// Writes a width-by-height PNG named after its size into dir and returns its path. The red
		/// pixel at (0,0) marks the top-left corner.
		/// </summary>
		private static string Picture(string dir, int width, int height)
		{
			string file = Path.Combine(dir, $"foto{width}x{height}.png");
			using(var bmp = new Bitmap(width, height))
			{
				using(var g = Graphics.FromImage(bmp))
					g.Clear(Color.Blue);
				bmp.SetPixel(0, 0, Color.Red);
				bmp.Save(file, ImageFormat.Png);
			}
			return file;
		}

		[Fact]
		public void ImageClass_Scala_Landscape_Portrait_Nessuna()
		{
			string dir = Temp.Dir();
			// For 120x80 with a limit of 30, the longer side goes to 30 and 80 scales by 30/120 to
			// 20.
			var landscape = new ImageClass(Picture(dir, 120, 80), 30);
			Assert.Equal((30, 20), (landscape.Width, landscape.Height));
			var portrait = new ImageClass(Picture(dir, 80, 120), 30);
			Assert.Equal((20, 30), (portrait.Width, portrait.Height));
			var none = new ImageClass(Picture(dir, 80, 120));
			Assert.Equal((80, 120), (none.Width, none.Height));
		}

		[Fact]
		public void ImageClass_SaveToFile_Bmp()
		{
			string dir = Temp.Dir();
			string bmp = Path.Combine(dir, "out.bmp");
			new ImageClass(Picture(dir, 120, 80), 30).SaveToFile(bmp);
			// A bitmap file starts with the two characters BM, so this checks the written format
			// and not just the extension.
			Assert.Equal("BM", File.ReadAllText(bmp).Substring(0, 2));
			using(var saved = Image.FromFile(bmp))
				Assert.Equal(new Size(30, 20), saved.Size);
			var portrait = new ImageClass(Picture(dir, 80, 120), 30);
			portrait.SaveToFile(bmp);
			using(var saved = Image.FromFile(bmp))
				Assert.Equal(new Size(20, 30), saved.Size);
			// Saving into a folder that does not exist must throw rather than create the folder.
			Assert.ThrowsAny<Exception>(() => portrait.SaveToFile(Path.Combine(dir, "manca", "out.bmp")));
		}

		/// <summary>The code starts ImageMagick as imagemagik/convert under the current folder.</summary>
		[Fact]
		public void ImageClass_Resize_ConImageMagick()
		{
			string work = Temp.Dir();
			Directory.CreateDirectory(Path.Combine(work, "imagemagik"));
			// Links the system convert into that folder with ln. The current directory is switched
			// to work only around the Resize calls and restored in finally, even if a resize
			// throws.
			Process.Start("ln", $"-s /usr/bin/convert \"{Path.Combine(work, "imagemagik", "convert")}\"").WaitForExit();
			string previous = Environment.CurrentDirectory;
			Environment.CurrentDirectory = work;
			string target = Path.Combine(work, "uscita", "piccola.png"), square = Path.Combine(work, "uscita", "quadrata.png"), tall = Path.Combine(work, "uscita", "alta.png");
			try
			{
				var image = new ImageClass(Picture(work, 120, 80), 30);
				image.Resize(target);
				// With the second argument true, the output is a 30x30 square whose top-left pixel
				// must be white, so the 30x20 picture is padded with white rather than stretched.
				image.Resize(square, true);
				image.Resize(tall);
				// tall is written twice, first from the landscape picture and then from the
				// portrait one. The later check expects 20x30, so the second resize replaces the
				// first file.
				new ImageClass(Picture(work, 80, 120), 30).Resize(tall);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
			using(var resized = Image.FromFile(target))
				Assert.Equal(new Size(30, 20), resized.Size);
			using(var resized = new Bitmap(square))
			{
				Assert.Equal(new Size(30, 30), resized.Size);
				Assert.Equal(Color.White.ToArgb(), resized.GetPixel(0, 0).ToArgb());
			}
			using(var resized = Image.FromFile(tall))
				Assert.Equal(new Size(20, 30), resized.Size);
			// The test never creates uscita, so Resize must create the output folder. Three files
			// confirm that writing tall twice left no extra file.
			Assert.Equal(3, Directory.GetFiles(Path.Combine(work, "uscita")).Length);
		}

		[Fact]
		public void GestioneImmagini_Rotate90_ERotateOnX()
		{
			string dir = Temp.Dir();
			string src = Picture(dir, 40, 20);
			string rotated = Path.Combine(dir, "r.png"), mirrored = Path.Combine(dir, "m.png");
			new GestioneImmagini().Rotate(src, RotationTypeEnum.Rotate90, rotated);
			new GestioneImmagini().Rotate(src, RotationTypeEnum.RotateOnX, mirrored);
			using(var r = new Bitmap(rotated))
			{
				Assert.Equal(new Size(20, 40), r.Size);
				// Turning 40x20 by 90 degrees gives 20x40 and moves the red top-left pixel to the
				// top-right at (19,0), which is a clockwise turn.
				Assert.Equal(Color.Red.ToArgb(), r.GetPixel(19, 0).ToArgb());
			}
			using(var m = new Bitmap(mirrored))
			{
				Assert.Equal(new Size(40, 20), m.Size);
				// RotateOnX keeps the size and moves the red pixel from the left edge to (39,0),
				// so it mirrors left and right.
				Assert.Equal(Color.Red.ToArgb(), m.GetPixel(39, 0).ToArgb());
			}
		}
	}
}
