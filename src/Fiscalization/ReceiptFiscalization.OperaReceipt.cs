/*
 * Fiscalizes one Opera PMS receipt by its number through a chain of guard checks, each of which
 * shows a message box and stops on failure. It rejects receipts already started on another ENU,
 * makes sure a daily cash deposit exists (registering one automatically when configured), and
 * loads the receipt rows from the fiskalizacija table with raw SQL on a FiscalContext. The rows
 * are checked for a single customer, for age and for prior fiscalization. They are adjusted for
 * refunds and discounts by Opera helpers and passed to FiscalizeReceipt together with an earlier
 * copy of the list. A background thread then rechecks admin-cancelled requests for this ENU.
 */
using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Common;
using System.Runtime.Remoting.Contexts;
using Newtonsoft.Json;
using System.Data;
using CrystalDecisions.CrystalReports.Engine;
using System.Xml.Serialization;
using System.Data.SqlTypes;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Metoda za poziv fiskalizacije racuna za Opera PMS
        /// </summary>
        /// <param name="number">Broj operskog racuna za fiskalizaciju</param>
        public static void ProcessOperaReceipt(int number)
        {
            FiscalContext db = new FiscalContext();

            // Provjerava da li je račun započeo fiskalizaciju na drugom ENU
            string enuCode = eFiscal.Shared.Models.App.code;
            string hotelCode = eFiscal.Shared.Models.App.hotelCode;
            // Matches current-year requests whose ORGJED equals the receipt number, that are not
            // fiscalized, have IND "O" or "F", and belong to another ENU code without a "+". The
            // hotel code must also match unless it is null or empty, in which case every hotel
            // matches.
            var otherEnu = db.fiscRequests.Where(a => a.DATUM_RACUNA.Year == DateTime.Now.Year && a.ORGJED != null && a.ORGJED == number && a.ENUCODE != enuCode && a.FISCALIZED == false && !a.ENUCODE.Contains("+") && (a.IND == "O" || a.IND == "F") && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null));
            if (otherEnu.Any())
            {
                // Only the first conflicting request is reported, and its ENU row supplies the
                // description and code shown to the user.
                ENU otherEnuInfo = db.fiscENU.Where(a => a.CODE == otherEnu.FirstOrDefault().ENUCODE).FirstOrDefault();
                MessageBox.Show($"Fiskalizacija ovog računa je započeta na drugom ENU. Zapise:{otherEnu.FirstOrDefault().ID}{Environment.NewLine}{otherEnuInfo.DESCR}({otherEnuInfo.CODE})", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // provjera da li je unesen depozit i automatsko unosenje depozita
            bool autoDep = eFiscal.Shared.Models.App.autoDeposit;
            decimal myDep = eFiscal.Shared.Models.App.deposit;
            // There are three cases: with no deposit and autoDeposit on, an INITIAL deposit of the
            // configured amount is registered and the method stops only if that fails; with no
            // deposit and autoDeposit off, the user is prompted and the method stops; with a
            // deposit already entered, both branches are skipped.
            if (!Depozit.Unesen() && autoDep)
            {
                if (!FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(myDep, CashDepositOperationSType.INITIAL)).Success)
                {
                    MessageBox.Show("Neuspješna registracija depozita!");
                    return;
                }
            }
            else if (!Depozit.Unesen())
            {
                MessageBox.Show("Molimo unesite dnevni depozit.");
                return;
            }

            // Priprema upita za dohvat Opera racuna 
            string query = "";
            object[] queryParameters = new object[0];
            // Only for these two PIB values with a non-empty hotel code does the query also filter
            // on HOTELCODE, passed as parameter {0} (the doubled braces yield a literal
            // placeholder). Every other case queries by receipt number alone with an empty
            // parameter array.
            if (eFiscal.Shared.Models.App.PIB == "02005328" || eFiscal.Shared.Models.App.PIB == "02335433")
                if (eFiscal.Shared.Models.App.hotelCode != null && eFiscal.Shared.Models.App.hotelCode != "")
                {
                    query = $"select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {number} and HOTELCODE={{0}}";
                    queryParameters = new object[] { eFiscal.Shared.Models.App.hotelCode };
                }
                else
                    query = $"select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {number}";
            else
                query = $"select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {number}";

            // dohvat Opera racuna
            List<Fiskalizacija> OperaReceiptPreview = new List<Fiskalizacija>();
            try
            {
                // Any query failure shows the exception text and ends processing.
                OperaReceiptPreview = db.Database.SqlQuery<Fiskalizacija>(query, queryParameters).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            if (OperaReceiptPreview.Count == 0)
            {
                MessageBox.Show($"Ne postoje fiskalni podaci o ovom računu. {Environment.NewLine}Molimo provjerite da li je upisana adresa na profilu kupca ovog računa.", "Greška",
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The List copy holds the same Fiskalizacija objects, so property edits made to rows
            // below also appear in this list, but replacing OperaReceiptPreview later does not.
            List<Fiskalizacija> OperaReceiptPreviewUpdate = new List<Fiskalizacija>(OperaReceiptPreview);

            bool enuSplit = false;
            // More than one distinct KUPAC and ADRESA pair across the rows counts as several
            // customers and is refused.
            if (OperaReceiptPreview.Select(a => new { a.KUPAC, a.ADRESA }).Distinct().Count() > 1)
            {
                MessageBox.Show("Racun ima vise od jednog kupca, molimo ispravite.", "Greška",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            //Ispitivanje da li ima zapisa na koje ne treba da se mogu fiskalizovati (Provjera starosti računa)
            if (eFiscal.Shared.Models.App.olderThan48 == false && OperaReceiptPreview.Count > 0 && (DateTime.Now.Date - OperaReceiptPreview.Where(a => a.DATUM != null).FirstOrDefault().DATUM.Value.Date).TotalDays > 2
            && !(OperaReceiptPreview.Where(a => a.DATUM != null).FirstOrDefault().DATUM.Value.Date.Year == 2022 && OperaReceiptPreview.Where(a => a.DATUM != null).FirstOrDefault().DATUM.Value.Date.Month == 8))
            {
                // Reached when olderThan48 is false and the first dated row is more than two days
                // old, unless it is dated August 2022. For example, a receipt dated the 1st and
                // processed on the 4th gives 3 days and is refused, while one processed on the 3rd
                // gives 2 days and passes.
                MessageBox.Show("Račun nije moguće fiskalizovati jer je prošlo više od 2 dana od njegovog izdavanja.", "Greška",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // More than 999 rows sets enuSplit, which is passed on to FiscalizeReceipt.
            if (OperaReceiptPreview.Count > 999)
                enuSplit = true;

            if (OperaReceiptPreview.FirstOrDefault() != null)
            {
                string ind = OperaReceiptPreview.FirstOrDefault().IND;
                // A result of -1 leads to the "does not exist" message, and 4 or 5 triggers the
                // refund sign adjustment below.
                int receiptType = Opera.ReceiptType(OperaReceiptPreview);
                string myORG = "1";
                if (receiptType == 4 || receiptType == 5)
                {
                    foreach (Fiskalizacija f in OperaReceiptPreview.Where(a => a.VRSTA_PLACANJA == "R"))
                    {
                        // Rows with payment type "R" get a negative quantity and a positive gross
                        // price, so quantity 2 at price -50 becomes -2 at 50.
                        f.KOLICINA = Math.Abs(f.KOLICINA.Value) * (-1);
                        f.CIJENA_BRUTO = Math.Abs(f.CIJENA_BRUTO.Value);
                    }
                }
                // A null result from discount processing ends the method silently here, before the
                // background check.
                OperaReceiptPreview = Opera.PopustiProMaxUltra(OperaReceiptPreview);
                if (OperaReceiptPreview == null)
                    return;
                int godinaIzdavanja = OperaReceiptPreview.Where(b => b.DATUM != null).FirstOrDefault().DATUM.Value.Year;
                // Treats the receipt as fiscalized when a request exists with IND O or F, ORG "1",
                // a FIC, no error and ORDERS false. It must match the number through ORGJED, or
                // through INVNO when ORGJED is null. It must be dated in the receipt's issue year
                // or the current year, and match the hotel code when one is set.
                if (!db.fiscRequests.Any(x => (x.IND == "O" || x.IND == "F") && (x.ORGJED == null && x.INVNO == number || x.ORGJED != null && x.ORGJED == number) && (x.DATUM_RACUNA.Year == godinaIzdavanja || x.DATUM_RACUNA.Year == DateTime.Now.Year)
                    && x.ORG == myORG && x.FIC != null && x.ERROR == null && x.ORDERS == false
                    && (hotelCode == null || hotelCode == "" || x.HOTELCODE == hotelCode)))
                {
                    if (receiptType != -1)
                        FiscalizeReceipt(OperaReceiptPreview, OperaReceiptPreviewUpdate, ind, receiptType, number, enuSplit);
                    else
                        MessageBox.Show("Račun sa ovim brojem ne postoji.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                    MessageBox.Show("Račun nije moguće fiskalizovati jer je već fiskalizovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
                MessageBox.Show("Račun sa ovim brojem ne postoji.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Runs on every path that gets past the early returns, whether or not fiscalization
            // happened, and reuses the same db context from another thread.
            new Thread(() =>
            {
                if (db.fiscRequests.Any(a => a.IND != null && a.IND == "C" && a.STATUS != null && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == eFiscal.Shared.Models.App.code))
                {
                    // VOIDED is filtered in memory after ToList. For each admin-cancelled request
                    // of this ENU with a FIC, StornoCheck is called.
                    foreach (FiscalRequest fRAsync in db.fiscRequests.Where(a => a.IND == "C" && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == eFiscal.Shared.Models.App.code).ToList().Where(a => a.VOIDED == false))
                    {
                        if (fRAsync.VOIDED != true)
                        {
                            Response response = FiscalMethods.StornoCheck(fRAsync);

                            // A null response is ignored. Only an explicit failure shows the IKOF,
                            // the amount and the returned error.
                            if (response != null && !response.Success)
                            {

                                MessageBox.Show($"Račun {fRAsync.IKOF} sa iznosom {fRAsync.AMOUNT} nije storniran! {Environment.NewLine}{response.Error}.");
                            }
                        }
                    }
                }
            }).Start();
        }
    }
}
