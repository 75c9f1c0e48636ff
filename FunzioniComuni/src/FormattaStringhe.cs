using System;
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FunzioniComuni
{
	public class FormattaStringhe
	{
		#region Oggetto lanciato per la formattazione delle stringhe

		// <summary>
		// Creazione dell'oggetto che permette di formattare le stringhe
		// </summary>
		public FormattaStringhe()
		{
		}

		/// <summary>
		/// Returns the last nChar characters. Throws if nChar is negative or larger than the
		/// length.
		/// </summary>
		public string Stringa_Destra(string strConversione, int nChar)
		{
			return strConversione.Substring(strConversione.Length - nChar);
		}

		/// <summary>
		/// Parses "year-month-day" split on the first and last dash, e.g. "yyyy-M-d". InStr and
		/// InStrRev are 1-based, hence the -1 offsets. For a four-digit year, InStr returns 5 and
		/// the year substring has length 4.
		/// </summary>
		public DateTime StringaWeb_Data(string strConversione)
		{
			int nGiorno, nMese, nAnno;

			nGiorno = int.Parse(Stringa_Destra(strConversione, strConversione.Length - Strings.InStrRev(strConversione, "-")));
			nMese = int.Parse(strConversione.Substring(Strings.InStr(strConversione, "-"), (Strings.InStrRev(strConversione, "-") - Strings.InStr(strConversione, "-")) - 1));
			nAnno = int.Parse(strConversione.Substring(0, Strings.InStr(strConversione, "-") - 1));

			return new DateTime(nAnno, nMese, nGiorno);
		}

		/// <summary>
		/// Reads fixed positions dd?MM?yyyy?HH?mm?ss, which is the layout written by
		/// GetDataEstesaToString. Separators are not checked, and the input needs at least 19
		/// characters.
		/// </summary>
		public DateTime GetDataEstesa_FromString(string strConversione)
		{
			return new DateTime(int.Parse(strConversione.Substring(6, 4)), int.Parse(strConversione.Substring(3, 2)), int.Parse(strConversione.Substring(0, 2)), int.Parse(strConversione.Substring(11, 2)), int.Parse(strConversione.Substring(14, 2)), int.Parse(strConversione.Substring(17, 2)));
		}

		/// <summary>
		/// Stripping dots, @ and &amp; cannot be reversed.
		/// </summary>
		public string Mail_to_String(string strMail)
		{
			//Funzione per convertire le mail in un formato corretto per la memorizzazione in database
			return strMail.Replace(".", string.Empty).Replace("@", string.Empty).Replace("&", string.Empty);
		}

		public string String_Repeat(string CarattereParola, int NumeroDiRipetizioni)
		{
			return Strings.StrDup(NumeroDiRipetizioni, CarattereParola);
		}
		#endregion


		public string HTML_Replace_Apice_Singolo_Doppio(string strIniziale)
		{
			//Rimpiazzo il singolo apice con il doppio apice
			return strIniziale.Replace("'", "\"");
		}

		public string GetDataRidottaToString(DateTime Data)
		{
			//Restituisce la data in formato stringa
			return Data.Day.ToString().PadLeft(2, '0') + "-" + Data.Month.ToString().PadLeft(2, '0') + "-" + Data.Year;
		}

		/// <summary>
		/// Always 19 characters, matching the positions read by GetDataEstesa_FromString.
		/// </summary>
		public string GetDataEstesaToString(DateTime Data)
		{
			//Restituisce la data estesa ed ore in formato stringa
			return GetDataRidottaToString(Data) + "*" + Data.Hour.ToString().PadLeft(2, '0') + "-" + Data.Minute.ToString().PadLeft(2, '0') + "-" + Data.Second.ToString().PadLeft(2, '0');
		}

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal.
		/// </summary>
		public string Stringa_to_SQL(string StringaConv)
		{
			return StringaConv.Replace("'", "''");
		}
	}
}
