/*
 * Checks text conversions for SQL and web use. Dates with a time come out month-day-year with
 * unpadded parts, dates without a time come out year-month-day, and the empty string gives a fixed
 * default in both the CONVERT form and the bare form.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace FunzioniComuni.Tests
{
	public class FormattaTests
	{
		[Fact]
		public void FormattaDate_ConESenzaOra_EDataVuota()
		{
			var f = new FormattaDate();
			Assert.Equal("CONVERT(DATETIME, '1800-01-01' , 102)", f.Converti_to_SQL(""));
			Assert.Equal("1800-01-01", f.Converti_to_SQL_SP(""));

			Assert.Equal("CONVERT(DATETIME,'3-5-2024 14:7:9', 102)", f.Converti_to_SQL("2024-03-05 14:07:09"));
			Assert.Equal("CONVERT(DATETIME,'2024-3-5', 102)", f.Converti_to_SQL("2024-03-05"));
			Assert.Equal("CONVERT(DATETIME,'12-25-2024 0:0:1', 102)", f.Converti_to_SQL(new DateTime(2024, 12, 25, 0, 0, 1)));
			Assert.Equal("CONVERT(DATETIME,'2024-12-25', 102)", f.Converti_to_SQL(new DateTime(2024, 12, 25)));

			Assert.Equal("3-5-2024 14:7:9", f.Converti_to_SQL_SP("2024-03-05 14:07:09"));
			Assert.Equal("2024-3-5", f.Converti_to_SQL_SP("2024-03-05"));
			Assert.Equal("12-25-2024 0:30:0", f.Converti_to_SQL_SP(new DateTime(2024, 12, 25, 0, 30, 0)));
			Assert.Equal("2024-12-25", f.Converti_to_SQL_SP(new DateTime(2024, 12, 25)));
		}

		[Fact]
		public void FormattaNumeri_VirgolaDiventaPunto()
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// Italian culture writes 3.5 with a comma, so this checks that the comma becomes a
			// point. The old culture is restored in finally so that later tests keep their own.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
			try
			{
				Assert.Equal("'3.5'", new FormattaNumeri().Numero_to_SQL(3.5));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FormattaStringhe_Conversioni()
		{
			var f = new FormattaStringhe();
			Assert.Equal("ndo", f.Stringa_Destra("mondo", 3));
			Assert.Equal(new DateTime(2024, 3, 5), f.StringaWeb_Data("2024-3-5"));
			Assert.Equal(new DateTime(2024, 12, 25), f.StringaWeb_Data("2024-12-25"));

			var date = new DateTime(2024, 3, 5, 7, 8, 9);
			Assert.Equal("05-03-2024", f.GetDataRidottaToString(date));
			Assert.Equal("05-03-2024*07-08-09", f.GetDataEstesaToString(date));
			// Reading back the extended string must give the same DateTime, down to the second.
			Assert.Equal(date, f.GetDataEstesa_FromString(f.GetDataEstesaToString(date)));

			Assert.Equal("mariorossiexampleit", f.Mail_to_String("mario.ross&i@example.it"));
			Assert.Equal("---", f.String_Repeat("-", 3));
			Assert.Equal("l\"acqua", f.HTML_Replace_Apice_Singolo_Doppio("l'acqua"));
			// For SQL a single quote is doubled, while the HTML form swaps it for a double quote.
			Assert.Equal("l''acqua", f.Stringa_to_SQL("l'acqua"));
		}
	}
}
