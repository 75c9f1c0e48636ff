/*
 * Cell formatting, column naming and workbook display helpers for SpreadsheetGear sheets.
 * FormatCell applies one named format to a range per call, so callers chain several calls to build
 * up a style; it uses ColoreBordi as the colour for every border it draws. StringaColonna turns a
 * zero-based column index into the letter form that range addresses use. ShowWorkbook opens a
 * workbook in a SpreadsheetGear designer window.
 */
using System;
using System.Drawing;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using System.Windows.Forms;

using Configurazioni;


namespace Excel
{
    public class FunzioniExcel
    {
        /// <summary>
        /// Border colour as an ARGB integer for Color.FromArgb; the value 0 leaves each border at
        /// the colour the library already gives it.
        /// </summary>
        private int _ColoreBordi = 0;
        public int ColoreBordi
        {
            get
            {
                return _ColoreBordi;
            }
            set
            {
                _ColoreBordi = value;
            }
        }

        /// <summary>
        /// Applies the single format named by Formato to CellaAttiva; formats not handled by the
        /// switch leave the range unchanged.
        /// </summary>
        public void FormatCell(IRange CellaAttiva, ExcelEnum.tFormat Formato)
        {
            try
            {
                IRange MyCell = CellaAttiva;
                switch (Formato)
                {
                    case ExcelEnum.tFormat.AlineamentoVerticale_Centrato:
                        {
                            MyCell.VerticalAlignment = VAlign.Center;
                            break;
                        }
                    case ExcelEnum.tFormat.Font_Bold:
                        {
                            MyCell.Font.Bold = true;
                            break;
                        }
                    case ExcelEnum.tFormat.Format_Text:
                        {
                            // "@" is the spreadsheet text number format, so later values are kept
                            // as text instead of being parsed as numbers or dates.
                            MyCell.NumberFormat = "@";
                            break;
                        }
                    case ExcelEnum.tFormat.ACapoAutomatico:
                        {
                            MyCell.WrapText = true;
                            break;
                        }
                    case ExcelEnum.tFormat.AlineamentoOrizzontale_Sinistra:
                        {
                            MyCell.HorizontalAlignment = HAlign.Left;
                            break;
                        }
                    case ExcelEnum.tFormat.AlineamentoOrizzontale_Centrato:
                        {
                            MyCell.HorizontalAlignment = HAlign.Center;
                            break;
                        }

                    case ExcelEnum.tFormat.AlineamentoOrizzontale_Destra:
                        {
                            MyCell.HorizontalAlignment = HAlign.Right;
                            break;
                        }

                    // Both bordered formats draw thin continuous lines on the four outer edges and
                    // an inner vertical line; the grey variant also fills the range with solid
                    // light grey first.
                    case ExcelEnum.tFormat.Format_Bordato:
                    case ExcelEnum.tFormat.Format_BordatoGrigio:
                        {
                            IBorder MyBorder;

                            if (Formato == ExcelEnum.tFormat.Format_BordatoGrigio)
                            {
                                MyCell.Interior.Color = (SpreadsheetGear.Drawing.Color)Color.LightGray;
                                MyCell.Interior.Pattern = Pattern.Solid;
                            }

                            //AlEstremoSX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeLeft];
                            MyBorder.LineStyle = LineStyle.Continous;
                            MyBorder.Weight = BorderWeight.Thin;
                            // Every border block here repeats this check, so colouring depends
                            // only on ColoreBordi and never on the format chosen.
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlBordoSuperiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeTop];
                            MyBorder.LineStyle = LineStyle.Continous;
                            MyBorder.Weight = BorderWeight.Thin;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlBordoInferiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeBottom];
                            MyBorder.LineStyle = LineStyle.Continous;
                            MyBorder.Weight = BorderWeight.Thin;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlEstremoDX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeRight];
                            MyBorder.LineStyle = LineStyle.Continous;
                            MyBorder.Weight = BorderWeight.Thin;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlCentro in Orizzontale
                            MyBorder = MyCell.Borders[BordersIndex.InsideVertical];
                            MyBorder.Weight = BorderWeight.Thin;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }
                    // Same edges as the bordered format, including the inner vertical line, but
                    // dotted and hairline, with no fill.
                    case ExcelEnum.tFormat.Format_BordatoLeggero:
                        {
                            IBorder MyBorder;

                            //AlEstremoSX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeLeft];
                            MyBorder.LineStyle = LineStyle.Dot;
                            MyBorder.Weight = BorderWeight.Hair;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlBordoSuperiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeTop];
                            MyBorder.LineStyle = LineStyle.Dot;
                            MyBorder.Weight = BorderWeight.Hair;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlBordoInferiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeBottom];
                            MyBorder.LineStyle = LineStyle.Dot;
                            MyBorder.Weight = BorderWeight.Hair;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlEstremoDX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeRight];
                            MyBorder.LineStyle = LineStyle.Dot;
                            MyBorder.Weight = BorderWeight.Hair;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;

                            //AlCentro in Orizzontale
                            MyBorder = MyCell.Borders[BordersIndex.InsideVertical];
                            MyBorder.LineStyle = LineStyle.Dot;
                            MyBorder.Weight = BorderWeight.Hair;
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }

                    // Each line format draws one edge only: the Spessa variant is thick, the plain
                    // one thin, and both are continuous.
                    case ExcelEnum.tFormat.Linea_Alto:
                    case ExcelEnum.tFormat.Linea_Alto_Spessa:
                        {
                            IBorder MyBorder;

                            //AlBordoSuperiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeTop];
                            MyBorder.LineStyle = LineStyle.Continous;
                            if (Formato == ExcelEnum.tFormat.Linea_Alto_Spessa)
                            {
                                MyBorder.Weight = BorderWeight.Thick;
                            }
                            else
                            {
                                MyBorder.Weight = BorderWeight.Thin;
                            }
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }
                    case ExcelEnum.tFormat.Linea_Basso:
                    case ExcelEnum.tFormat.Linea_Basso_Spessa:
                        {
                            IBorder MyBorder;
                            //AlBordoInferiore
                            MyBorder = MyCell.Borders[BordersIndex.EdgeBottom];
                            MyBorder.LineStyle = LineStyle.Continous;
                            if (Formato == ExcelEnum.tFormat.Linea_Basso_Spessa)
                            {
                                MyBorder.Weight = BorderWeight.Thick;
                            }
                            else
                            {
                                MyBorder.Weight = BorderWeight.Thin;
                            }
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }

                    case ExcelEnum.tFormat.Linea_Destra:
                    case ExcelEnum.tFormat.Linea_Destra_Spessa:
                        {
                            IBorder MyBorder;
                            //AlEstremoDX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeRight];
                            MyBorder.LineStyle = LineStyle.Continous;
                            if (Formato == ExcelEnum.tFormat.Linea_Destra_Spessa)
                            {
                                MyBorder.Weight = BorderWeight.Thick;
                            }
                            else
                            {
                                MyBorder.Weight = BorderWeight.Thin;
                            }
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }

                    case ExcelEnum.tFormat.Linea_Sinistra:
                    case ExcelEnum.tFormat.Linea_Sinistra_Spessa:
                        {
                            IBorder MyBorder;
                            //AlEstremoSX
                            MyBorder = MyCell.Borders[BordersIndex.EdgeLeft];
                            MyBorder.LineStyle = LineStyle.Continous;
                            if (Formato == ExcelEnum.tFormat.Linea_Sinistra_Spessa)
                            {
                                MyBorder.Weight = BorderWeight.Thick;
                            }
                            else
                            {
                                MyBorder.Weight = BorderWeight.Thin;
                            }
                            if (ColoreBordi != 0)
                            {
                                MyBorder.Color = (SpreadsheetGear.Drawing.Color)Color.FromArgb(ColoreBordi);
                            }
                            MyBorder = null;
                            break;
                        }
                    // Colour formats change the font colour only, not the fill.
                    case ExcelEnum.tFormat.Color_Verde:
                        {
                            MyCell.Font.Color = (SpreadsheetGear.Drawing.Color)Color.Green;
                            break;
                        }
                    case ExcelEnum.tFormat.Color_Rosso:
                        {
                            MyCell.Font.Color = (SpreadsheetGear.Drawing.Color)Color.Red;
                            break;
                        }
                }

                MyCell = null;
                return;
            }
            catch (Exception ex)
            {
                // Any exception from the formatting calls is recorded in the Visual Basic error
                // state and cleared at once, so a failed format is skipped silently and the caller
                // goes on.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Turns a zero-based column index into its letter name: 0 gives "A", 25 gives "Z", and
        /// larger values give two letters.
        /// </summary>
        public string StringaColonna(int nCol)
        {
            string stringResult;
            if (65 + nCol <= 90)
            {
                stringResult = Conversions.ToString(Strings.ChrW(65 + nCol));
            }
            else
            {
                // For two letters the first comes from nCol / 26 and the second from (nCol - 26) %
                // 26; for example 26 gives "AA", 51 gives "AZ" and 52 gives "BA".
                stringResult = Conversions.ToString(Strings.ChrW((int)Math.Round(Conversion.Int((65 + nCol - 65) / 26.0) + 64.0))) + Conversions.ToString(Strings.ChrW((65 + nCol - 91) % 26 + 65));
            }

            return stringResult;
        }

        /// <summary>
        /// Shows Workbook in a WorkbookDesigner built on the workbook set of a new WorkbookView;
        /// ConfigurazioniSoftware gets the designer before it is shown.
        /// </summary>
        public void ShowWorkbook(ref IWorkbook Workbook, ConfigurazioniSoftware ConfigurazioniSoftware)
        {
            WorkbookView ExcelView = new WorkbookView();
            ExcelView.ActiveWorkbook = Workbook;
            // The workbook set lock is held while the designer is created and configured, and the
            // finally block releases it even if that setup throws.
            ExcelView.GetLock();
            try
            {
                IWorkbookSet ExcelWorkbookSet = ExcelView.ActiveWorkbookSet;
                WorkbookDesigner ExcelDesigner = new WorkbookDesigner(ExcelWorkbookSet);

                ConfigurazioniSoftware.DefinizioneObjStd(ExcelDesigner, "");
                // Show opens the designer without blocking, so the lock is released as soon as the
                // window appears and not when it closes.
                ExcelDesigner.Show();
            }
            finally
            {
                ExcelView.ReleaseLock();
            }
        }

        
    }
}
