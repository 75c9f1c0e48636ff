using System;
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FunzioniComuni
{
	/// <summary>
	/// Builds SQL Server CONVERT expressions or bare date text. dtData is shared instance state, so
	/// one object should not be used from several threads at once.
	/// </summary>
	public class FormattaDate
	{

		#region Oggetto lanciato per la formattazione delle stringhe

		private System.DateTime dtData;

		// <summary>
		// Creazione dell'oggetto che permette di formattare le date
		// </summary>
		public FormattaDate()
		{
		}

		/// <summary>
		/// Convert.ToDateTime parses with the current culture. An empty string maps to the
		/// 1800-01-01 sentinel, not NULL.
		/// </summary>
		public string Converti_to_SQL(string Data)
		{
			//QUERY
			string retVal;
			if (Data.Length == 0)
			{
				retVal = "CONVERT(DATETIME, '1800-01-01' , 102)";
			}
			else
			{
				//Utilizzo questo metodo perchč con la formattazione di SQL la data viene passata 01/10/2001 invece di 1-10-2001
				dtData = Convert.ToDateTime(Data);
				//Controllo se ci sono secondi altrimenti non vengono messi in query
				if (dtData.Hour > 0 || dtData.Minute > 0 || dtData.Second > 0)
				{
					// With any time part, the text is M-d-yyyy H:m:s; a midnight value uses
					// yyyy-M-d. No component is zero-padded.
					retVal = "CONVERT(DATETIME,'" + dtData.Month + "-" + dtData.Day + "-" + dtData.Year + " " + dtData.Hour + ":" + dtData.Minute + ":" + dtData.Second + "', 102)";
				}
				else
				{
					retVal = "CONVERT(DATETIME,'" + dtData.Year + "-" + dtData.Month + "-" + dtData.Day + "', 102)";
				}
			}
			return retVal;
		}

		/// <summary>
		/// Gives the same output as the string overload, without parsing.
		/// </summary>
		public string Converti_to_SQL(DateTime Data)
		{
			//Funzione per poter utilizzare questo oggetto globale.

			dtData = Data;
			//QUERY
			string retVal;
			//Controllo se ci sono secondi altrimenti non vengono messi in query
			if (dtData.Hour > 0 || dtData.Minute > 0 || dtData.Second > 0)
			{
				retVal = "CONVERT(DATETIME,'" + dtData.Month + "-" + dtData.Day + "-" + dtData.Year + " " + dtData.Hour + ":" + dtData.Minute + ":" + dtData.Second + "', 102)";
			}
			else
			{
				retVal = "CONVERT(DATETIME,'" + dtData.Year + "-" + dtData.Month + "-" + dtData.Day + "', 102)";
			}
			return retVal;
		}

		/// <summary>
		/// Uses the same formats and sentinel as Converti_to_SQL, but returns bare text with no
		/// CONVERT and no quotes.
		/// </summary>
		public string Converti_to_SQL_SP(string Data)
		{
			string retVal;
			if (Data.Length == 0)
			{
				retVal = "1800-01-01";
			}
			else
			{
				//Utilizzo questo metodo perchč con la formattazione di SQL la data viene passata 01/10/2001 invece di 1-10-2001
				dtData = Convert.ToDateTime(Data);
				//Controllo se ci sono secondi altrimenti non vengono messi in query
				if (dtData.Hour > 0 || dtData.Minute > 0 || dtData.Second > 0)
				{
					retVal = dtData.Month + "-" + dtData.Day + "-" + dtData.Year + " " + dtData.Hour + ":" + dtData.Minute + ":" + dtData.Second;
				}
				else
				{
					retVal = dtData.Year + "-" + dtData.Month + "-" + dtData.Day;
				}
			}
			return retVal;
		}

		public string Converti_to_SQL_SP(DateTime Data)
		{
			//Funzione per poter utilizzare questo oggetto globale.

			dtData = Data;
			string retVal;
			//Controllo se ci sono secondi altrimenti non vengono messi in query
			if (dtData.Hour > 0 || dtData.Minute > 0 || dtData.Second > 0)
			{
				retVal = dtData.Month + "-" + dtData.Day + "-" + dtData.Year + " " + dtData.Hour + ":" + dtData.Minute + ":" + dtData.Second;
			}
			else
			{
				retVal = dtData.Year + "-" + dtData.Month + "-" + dtData.Day;
			}
			return retVal;
		}
		#endregion

	}
}
