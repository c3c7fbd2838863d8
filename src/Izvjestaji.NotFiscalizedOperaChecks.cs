/*
 * Lists the invoices of one day that were never reported for fiscalization and shows them in a
 * message box. The method goes through the configured connection strings and uses each one named
 * FiscalDbContext that has no Initial Catalog key as an Oracle connection. It collects the invoice
 * numbers from every such database into one list. When App.hotelCode is set, it also limits both
 * tables to that hotel.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Oracle.ManagedDataAccess.Client;
using System.Windows.Forms;
using System.Linq;
using eFiscal.Shared.Models;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {

        /// <summary>
        /// Only the calendar day of from is used, because the time part is dropped when the key is
        /// formatted.
        /// </summary>
        private void NotFiscalizedOperaChecks(DateTime from)
        {
            // Builds a DDMMYYYY key to compare against to_char(..., 'DDMMYYYY'). For example, day
            // 5 of month 3 gives "0503" followed by the four-digit year.
            string date = from.Day.ToString("00") + from.Month.ToString("00") + from.Year.ToString("0000");
            List<string> notFic = new List<string>();
            foreach (ConnectionStringSettings css in ConfigurationManager.ConnectionStrings)
            {
                // Strings that contain Initial Catalog are skipped, so only connections without
                // that key are opened as Oracle.
                if (css.Name == "FiscalDbContext" && !css.ConnectionString.Contains("Initial Catalog"))
                {
                    using (OracleConnection con = new OracleConnection(css.ConnectionString))
                    {
                        con.Open();
                        string str = "";
                        using (OracleCommand command = con.CreateCommand())
                        {
                            // Name binding is needed because :datum and :hotelCode each appear
                            // twice in the SQL. The parameters are also added in a different order
                            // than they appear in the text.
                            command.BindByName = true;
                            if (App.hotelCode != null && App.hotelCode != "")
                            {
                                // An invoice counts as reported when fiscalrequests has a row for it with
                                // ind 'O', a fic and the same receipt day; POS and QUASANIX customers are
                                // excluded.
                                str = @"select distinct(racun)
                            from fiskalizacija
                            where to_char(datum, 'DDMMYYYY') = :datum
                            and hotelcode = :hotelCode
                            and racun not in ((select orgjed
                            from fiscalrequests
                            where ind = 'O'
                            and fic is not null
                            and orgjed is not null
                            and HOTELCODE = :hotelCode
                            and to_char(datum_racuna, 'DDMMYYYY') = :datum))
                            and kupac not like 'POS %'
                            and kupac not like 'QUASANIX %'";
                                // One parameter fills both :hotelCode placeholders, since binding
                                // is by name.
                                command.Parameters.Add(new OracleParameter("hotelCode", App.hotelCode));
                            }
                            else
                            {
                                str = @"select distinct(racun)
                            from fiskalizacija
                            where to_char(datum, 'DDMMYYYY') = :datum
                            and racun not in ((select orgjed
                            from fiscalrequests
                            where ind = 'O'
                            and fic is not null
                            and orgjed is not null
                            and to_char(datum_racuna, 'DDMMYYYY') = :datum))
                            and kupac not like 'POS %'
                            and kupac not like 'QUASANIX %'";
                            }
                            // This is added after hotelCode on purpose; name binding makes the
                            // order irrelevant.
                            command.Parameters.Add(new OracleParameter("datum", date));
                            command.CommandText = str;
                            using (OracleDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    notFic.Add(reader.GetString(0));
                                }
                            }
                        }
                        con.Close();
                        con.Dispose();
                    }
                }
            }
            // When no invoices are found, no message is shown.
            if (notFic.Count() > 0)
            {
                string notficracuni = "";
                foreach (string n in notFic)
                {
                    notficracuni += n + ",";
                }
                // Drops the trailing comma. The list is non-empty here, so the string has at least
                // one character.
                notficracuni = notficracuni.Remove(notficracuni.Length - 1);
                MessageBox.Show("Nefiskalizovani racuni ovog dana su: " + notficracuni + ".");

            }
        }
    }
}
