using System;
using Microsoft.VisualBasic;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace FunzioniComuni
{
	public class FormattaNumeri
	{
		#region Oggetto lanciato per la formattazione delle stringhe

		// <summary>
		// Creazione dell'oggetto che permette di formattare i numeri
		// </summary>
		public FormattaNumeri()
		{

		}

		/// <summary>
		/// ToString uses the current culture; replacing the comma gives a dot decimal, e.g. 3,5
		/// becomes '3.5'.
		/// </summary>
		public string Numero_to_SQL(double NumeroConv)
		{
			return "'" + NumeroConv.ToString().Replace(",", ".") + "'";
		}
		#endregion
	}
}
