using System;
using Microsoft.VisualBasic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FunzioniComuni
{
	/// <summary>
	/// Holds an image loaded from disk with its original size and a target size that is scaled so
	/// the longer side equals the requested dimension.
	/// </summary>
	public class ImageClass
	{
		readonly int dimWidthOri;
		readonly int dimWidth;
		readonly int dimHeightOri;
		readonly int dimHeight;
		string FileName = string.Empty;
		private Image _Image;

		public int Width { get { return dimWidth; } }
		public int Height { get { return dimHeight; } }
		public Image Image { get { return _Image; } }

		#region Inizializza e ridimensiona

		public ImageClass(string FileName, int DimensioneImmagine = 0)
		{
			this.FileName = FileName;
			// A copy of the image is kept, so the file is not held open after loading.
			using(Image ImmagineFile = Image.FromFile(this.FileName))
				_Image = new Bitmap(ImmagineFile);

			dimWidthOri = _Image.Width;
			dimWidth = _Image.Width;
			dimHeightOri = _Image.Height;
			dimHeight = _Image.Height;

			// Worked example: 1200x800 with DimensioneImmagine 300 gives a ratio of 0.25, so
			// 300x200. A portrait 800x1200 gives 200x300. A square image takes the portrait
			// branch, and zero or less keeps the original size.
			if(DimensioneImmagine > 0)
			{
				double Rapporto;
				if(dimWidth > dimHeight)
				{
					//Lanscape Mode
					Rapporto = DimensioneImmagine / (double)dimWidth;
					dimWidth = DimensioneImmagine;
					dimHeight = (int)Math.Round(dimHeight * Rapporto);
				}
				else
				{
					//Portrait Mode
					Rapporto = DimensioneImmagine / (double)dimHeight;
					dimWidth = (int)Math.Round(dimWidth * Rapporto);
					dimHeight = DimensioneImmagine;
				}
			}
		}

		public void SaveToFile(string FileToSave)
		{
			Bitmap BitMapDest;
			Graphics GraphDest;

			// The bitmap takes the target size. For example, a 1200x800 original with a target of
			// 300 gives 300x200, and an 800x1200 one gives 200x300.
			BitMapDest = new Bitmap(dimWidth, dimHeight, PixelFormat.Format32bppRgb);
			GraphDest = Graphics.FromImage(BitMapDest);

			GraphDest.CompositingMode = CompositingMode.SourceCopy;
			GraphDest.CompositingQuality = CompositingQuality.HighQuality;
			GraphDest.InterpolationMode = InterpolationMode.HighQualityBicubic;
			GraphDest.SmoothingMode = SmoothingMode.HighQuality;
			GraphDest.PixelOffsetMode = PixelOffsetMode.HighQuality;

			// The pixel format has no alpha channel, so the canvas is filled with white before the
			// image is copied over it.
			GraphDest.Clear(Color.White);
			GraphDest.DrawImage(_Image, 0, 0, BitMapDest.Width, BitMapDest.Height);
			GraphDest.Dispose();

			try
			{
				//Salvataggio in formato BMP
				BitMapDest.Save(FileToSave, ImageFormat.Bmp);

				//Mi accerto del salvataggio effettivo su disco
				do
				{
				} while(!File.Exists(FileToSave));
			}
			finally
			{
				BitMapDest.Dispose();
			}

			//Svuoto la memoria
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Copies the source to a TEMP- file next to the destination and runs ImageMagick convert
		/// on it. The output is then renamed to the file name of FileNameNew. Any failure is
		/// swallowed.
		/// </summary>
		public void Resize(string FileNameNew, bool RendiQuadrata = false)
		{
			try
			{
				//Riscrittura su file temporaneo del file da resizzare
				string PercorsoAssName = Path.GetDirectoryName(FileNameNew) + Path.DirectorySeparatorChar;

				if(!Directory.Exists(PercorsoAssName))
				{
					Directory.CreateDirectory(PercorsoAssName);
				}

				// Rnd is in [0,1) and the seconds factor is 15 to 74, so the name is a number from
				// 0 to about 2812. For example, 0.5*38 = 19, and at second 5 this gives 19*20 =
				// 380. An old temp file with the same name is deleted first.
				float fRnd = VBMath.Rnd() * 38;
				int RndName = (int)Math.Round(fRnd * (DateTime.Now.Second + 15));
				string NewName = RndName + Path.GetExtension(FileName);
				string TempFileName = PercorsoAssName + "TEMP-" + NewName;
				if(File.Exists(TempFileName))
				{
					File.Delete(TempFileName);
				}
				File.Copy(FileName, TempFileName);
				//Mi accerto del salvataggio effettivo su disco prima del resize
				do
				{
				} while(!File.Exists(TempFileName));

				// The geometry follows SaveToFile: the target size. For example, a 1200x800
				// original with dimImg 300 gives "300x200", and an 800x1200 one "200x300".
				int dimImg = Math.Max(dimHeight, dimWidth);

				//Comando per effettuare il resize

				//"convert Immagine.png -background white -gravity center -extent 300x300 ImmagineNew.png"

				string Programma = Path.Combine(Microsoft.VisualBasic.FileIO.FileSystem.CurrentDirectory, "imagemagik", "convert");
				string Comando = string.Empty;
				if(RendiQuadrata)
				{
					Comando += "-background white -gravity center ";
				}
				Comando += "\"" + TempFileName + "\" -resize " + dimWidth.ToString().Trim() + "x" + dimHeight.ToString().Trim();
				// With RendiQuadrata, -extent pads the result to a square of dimImg per side,
				// centred by -gravity.
				if(RendiQuadrata)
				{
					Comando += " -extent " + dimImg.ToString().Trim() + "x" + dimImg.ToString().Trim();
				}
				Comando += " \"" + PercorsoAssName + NewName + "\"";

				// The convert executable must sit under imagemagik in the current directory.
				ProcessStartInfo InfoProcesso = new ProcessStartInfo(Programma, Comando);
				InfoProcesso.UseShellExecute = false;
				InfoProcesso.CreateNoWindow = true;
				InfoProcesso.WindowStyle = ProcessWindowStyle.Hidden;
				using(Process Processo = Process.Start(InfoProcesso))
				{
					Processo.WaitForExit();
				}

				//Attendo la creazione del file appena generato
				Stopwatch stTimer = new Stopwatch();
				stTimer.Start();
				// Waits up to three rounds of about five seconds for the output. If the file
				// exists, each round ends at once.
				for(int Tentativi = 1; Tentativi <= 3; Tentativi++)
				{
					stTimer.Reset();
					stTimer.Start();
					while(!File.Exists(PercorsoAssName + NewName))
					{
						if(stTimer.Elapsed.TotalSeconds > 5)
						{
							break;
						}
					}
				}
				if(File.Exists(PercorsoAssName + NewName))
				{
					// The result stays in the destination folder and replaces an earlier one.
					Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(PercorsoAssName + NewName, PercorsoAssName + Path.GetFileName(FileNameNew), true);
				}
				//Faccio il delete del file temp creato sopra
				File.Delete(TempFileName);
			}
			catch (Exception ex)
			{
			}
		}
		#endregion
	}

	public enum RotationTypeEnum
	{
		Rotate90,
		RotateOnX
	}
}
