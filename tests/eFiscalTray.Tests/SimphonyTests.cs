// Simphony checks and the repairs the tray's start runs on its C:\Obnora files, as its start calls them.
// ENU 7100-7199 (one per test run) with a throw-away certificate and the service stand-in; checks are ORG/GUID "T7-...".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscal.Shared.Models.Simphony;
using eFiscalTray.Fiscalization;
using Xunit;

namespace eFiscalTray.Tests
{
    /// <summary>
    /// Tests the tray's Simphony start-up passes against the fiscal database, through the same
    /// calls the start makes. The fixture derives an ENU and TCR code from the process id,
    /// registers a SoftCode setting with the service stub and deletes earlier test rows before and
    /// after the class runs. The test constructor points App's static state at that ENU and loads
    /// its settings, so every fiscalization uses this configuration. Send fiscalizes a bill through
    /// the Micros path, and Rows and Row reread stored rows in fresh contexts so the assertions see
    /// what was saved.
    /// </summary>
    public sealed class SimphonyFixture : IDisposable
    {
        /// <summary>
        /// The id modulo 100 keeps run in 0..99; a pid of 12345 gives run 45, EnuId 7145 and Tcr
        /// "t7145aa001", while run 5 is padded to "t7105aa001".
        /// </summary>
        static readonly int run = Process.GetCurrentProcess().Id % 100;
        public static readonly int EnuId = 7100 + run;
        public static readonly string Tcr = "t71" + run.ToString("00") + "aa001";
        readonly EfiStub service = new EfiStub(Tcr);

        public SimphonyFixture()
        {
            // Cleanup runs before the setting is added, so rows left by an earlier run that landed
            // on the same ENU don't mix into this one.
            Cleanup();
            service.AddSettings(EnuId, ("SoftCode", "t7100sw001"));
        }

        static void Cleanup()
        {
            using (var db = new FiscalContext(false, false))
            {
                // Matches requests of this ENU and of any test org, whatever ENU they were stored
                // under.
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId || a.ORG.StartsWith("T7-")).ToList();
                var iics = rows.Select(a => a.IKOF).ToList();
                // Data rows are found by the IKOF of the matched requests and removed in the same
                // save as those requests.
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => a.ENU == EnuId));
                db.SaveChanges();
                // The raw deletes run after SaveChanges, on the fiscal context's connection, and
                // clear the check rows the Datastore test writes under T7- GUIDs.
                db.Database.ExecuteSqlCommand("DELETE FROM detailstrans WHERE guid LIKE 'T7-%'");
                db.Database.ExecuteSqlCommand("DELETE FROM checkstrans WHERE guid LIKE 'T7-%'");
            }
        }

        public void Dispose()
        {
            Cleanup();
            service.Dispose();
        }
    }

    public class SimphonyTests : IClassFixture<SimphonyFixture>
    {
        static readonly string NL = Environment.NewLine;

        public SimphonyTests(SimphonyFixture fixture)
        {
            // Runs before every test, so the ENU, TCR, operator and settings are reset even if a
            // test changed them; settings are read after the fixture stored SoftCode.
            App.id = SimphonyFixture.EnuId;
            App.code = SimphonyFixture.Tcr;
            App.PIB = "71000001";
            App.BUC = "t7100bu001";
            App.defaultOperator = "t7100op001";
            App.company = "T7 restoran";
            App.inVAT = true;
            App.hotelCode = null;
            using (var db = new FiscalContext(false, false))
                App.settings = db.fiscSettings.Where(a => a.ENU == SimphonyFixture.EnuId).ToList();
        }

        // A fiscalized invoice of check org (number 1, revenue centre 7) paid in cash; with corrects, a corrective of that IIC.
        static FiscalRequest Send(string org, string stornoRef, string corrects, params (string c, double q, decimal upa)[] lines)
        {
            var r = new RegisterInvoiceRequest { MICROS_ID = org, MICROS_NO = 1, RevID = "7", Group = "", Invoice = new InvoiceType
            {
                Items = lines.Select(l => new InvoiceItemType { C = l.c, N = "Artikal " + l.c, U = "kom", Q = l.q, UPA = l.upa, VR = 21 }).ToArray(),
                PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE } }
            } };
            // A non-null corrects turns the invoice into a corrective with that IIC reference;
            // negative quantities then give a partial correction.
            if (corrects != null)
            {
                r.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                r.Invoice.InvTypeSpecified = true;
                r.Invoice.CorrectiveInv = new CorrectiveInvType { IICRef = corrects, IssueDateTime = Common.forXML(DateTime.Now), Type = CorrectiveInvTypeSType.CORRECTIVE };
            }
            // The request is built first and Storno_ref set afterwards; Fiskalizuj must return an
            // empty string for the test to go on.
            Micros.CreateInvoiceRequest(r, "M");
            r.Storno_ref = stornoRef;
            Assert.Equal("", Micros.Fiskalizuj(r, "M"));
            // Rows is ordered by ID, so Last is the row this call stored.
            return Rows(org).Last();
        }

        static List<FiscalRequest> Rows(string org)
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Where(a => a.ORG == org).OrderBy(a => a.ID).ToList();
        }

        static FiscalRequest Row(int id)
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Find(id);
        }

        [Fact]
        public void AMOUNTS_check_is_rebuilt_from_the_Datastore_and_fiscalized()
        {
            SimphonyDatabase.Set();
            // SIFRA_SLUZBENIKA "71" matches the check's EMPLOYEEID 71, which the rebuilt invoice
            // should carry as operator code t7100op071.
            App.operators = new List<Operator> { new Operator { SIFRA_SLUZBENIKA = "71", KOD_OPERATORA = "t7100op071", IME_I_PREZIME = "Konobar T7" } };
            using (var s = new SimphonyServerContext())
            {
                // PAYMENT 17.70 is the sum of the sales lines, 2 × 3.50 + 1 × 10.70 = 17.70, also
                // paid in full by the card tender line.
                s.ChecksTrans.Add(new ChecksTrans { GUID = "T7-D1", CHECKNUMBER = 71, REVCTRID = 7, EMPLOYEEID = 71, CHECKCLOSE = DateTime.Now, PAYMENT = 17.70m });
                s.DetailsTrans.Add(new DetailsTrans { GUID = "T7-D1", DETAILTYPE = 1, OBJECTNUMBER = 101, NAME = "Kafa", QUANTITY = 2, PRICE = 3.50m, VATRATE = 21 });
                s.DetailsTrans.Add(new DetailsTrans { GUID = "T7-D1", DETAILTYPE = 1, OBJECTNUMBER = 102, NAME = "Pizza", QUANTITY = 1, PRICE = 10.70m, VATRATE = 7 });
                s.DetailsTrans.Add(new DetailsTrans { GUID = "T7-D1", DETAILTYPE = 4, NAME = "Visa", TOTAL = 17.70m, PAYMENTTYPE = "CARD" });
                s.SaveChanges();
            }

            // the start's AMOUNTS.txt pass
            var ctx = new SimphonyServerContext();
            var DS = SimphonyDatabase.Datastore;
            // Splitting on newlines reads the text as a file of GUIDs, one per line; here it
            // yields the single GUID T7-D1.
            foreach (var line in "T7-D1".Split(new[] { NL }, StringSplitOptions.None))
            {
                var check = ctx.ChecksTrans.Where(a => a.GUID == line.Trim()).FirstOrDefault();
                ReceiptFiscalization.CalculateOrder(DS.GetInvoiceFromDatastore(check, check.GUID, check.CHECKNUMBER, check.REVCTRID, check.EMPLOYEEID), true, false, false, true, true, false);
            }
            // Clears the operator list so later tests don't resolve waiters through it.
            App.operators = new List<Operator>();

            var row = Rows("T7-D1").Single();
            Assert.NotNull(row.FIC);
            Assert.Equal(17.70m, row.AMOUNT);
            // The whole 17.70 lands in PAYMENT_CC because the only tender line has PAYMENTTYPE
            // CARD.
            Assert.Equal(17.70m, row.PAYMENT_CC);
            Assert.Equal((71, "7", "Konobar T7"), (row.ORGJED.Value, row.REV, row.USER_NAME));
            var invoice = MutualMethods.DeserializeRequest(row).Invoice;
            Assert.Equal("t7100op071", invoice.OperatorCode);
            Assert.Equal(new[] { "101", "102" }, invoice.Items.Select(a => a.C).OrderBy(a => a));
        }

        [Fact]
        public void Storno_file_bill_is_voided_with_a_corrective()
        {
            var bill = Send("T7-S1", null, null, ("A", 1, 8m));
            var file = Path.GetTempFileName();
            // One line in the storno file format, the check's org followed by its number.
            File.WriteAllText(file, "T7-S1,1");

            var result = MutualMethods.StornoChecks(File.ReadAllLines(file).Select(a => StornoModel.ReadLines(a)).ToList(), "", false);
            File.Delete(file);

            Assert.Equal("OK", result);
            Assert.True(Row(bill.ID).VOIDED);
            var corrective = Rows("T7-S1").Single(a => a.CORRECTIVE_REF == bill.IKOF);
            Assert.NotNull(corrective.FIC);
            // The corrective cancels 1 × 8 in full, so its amount is -8.
            Assert.Equal(-8m, corrective.AMOUNT);
        }

        [Fact]
        public void StornoOrders_voids_the_open_orders_of_the_listed_checks_only()
        {
            var a1 = Send("T7-O1", "ORDER", null, ("A", 2, 3.5m));
            var a2 = Send("T7-O1", "ORDER", null, ("B", 1, 10.7m));
            var a3 = Send("T7-O1", "ORDER", null, ("C", 1, 5m));
            // a3 is voided beforehand, leaving a3 and its corrective as the already cancelled
            // pair.
            Assert.Equal("", MutualMethods.StornoRequests(new List<FiscalRequest> { a3 }, null, null));
            var other = Send("T7-O2", "ORDER", null, ("A", 1, 3.5m));

            // T7-O3 has no rows, and T7-O2 is not listed, so only T7-O1's open orders a1 and a2
            // should get correctives.
            MutualMethods.StornoOrders("T7-O1,1,7" + NL + "T7-O3,1,7");

            var rows = Rows("T7-O1");
            // the two open orders got a corrective each; the voided one and its corrective were left
            Assert.Equal(6, rows.Count);
            Assert.True(Row(a1.ID).VOIDED == true && Row(a2.ID).VOIDED == true);
            Assert.All(rows, a => Assert.NotNull(a.FIC));
            // 7 + 10.7 + 5 − 5 − 7 − 10.7 = 0, so every order is cancelled exactly once.
            Assert.Equal(0m, rows.Sum(a => a.AMOUNT));
            Assert.False(Rows("T7-O2").Single().VOIDED);
        }

        [Fact]
        public void CheckCorrection_links_correctives_and_voids_what_they_cancel_in_full()
        {
            var x = Send("T7-K1", null, null, ("A", 2, 5m));
            Assert.Equal("", MutualMethods.StornoRequests(new List<FiscalRequest> { x }, null, null));
            // The newest row of T7-K1 is the corrective StornoRequests just made for x.
            var y = Rows("T7-K1").Last();
            using (var db = new FiscalContext(false, false))
            {
                // stored without its link and the void mark
                db.fiscRequests.Find(y.ID).CORRECTIVE_REF = null;
                db.fiscRequests.Find(x.ID).VOIDED = false;
                db.SaveChanges();
            }
            var z = Send("T7-K2", null, null, ("A", 2, 5m));
            // w takes back one of z's two items, -5 of 10, so it cancels z only in part.
            var w = Send("T7-K2", null, z.IKOF, ("A", -1, 5m));

            // The list holds a full corrective with its link removed, a partial one and an IKOF
            // that matches no row.
            MutualMethods.CheckCorrection(y.IKOF + NL + w.IKOF + NL + "T7-none");

            Assert.Equal(x.IKOF, Row(y.ID).CORRECTIVE_REF);
            Assert.True(Row(x.ID).VOIDED);
            // y cancels x in full, so it is linked and x voided, while partial w is marked
            // DISCOUNT and z stays open.
            Assert.False(Row(y.ID).DISCOUNT);
            Assert.True(Row(w.ID).DISCOUNT);
            Assert.False(Row(z.ID).VOIDED);
        }

        [Fact]
        public void Admin_storno_row_is_voided_at_start()
        {
            var bill = Send("T7-A1", null, null, ("A", 1, 6m));
            using (var db = new FiscalContext(false, false))
            {
                db.fiscRequests.Find(bill.ID).IND = "C";
                db.fiscRequests.Find(bill.ID).STATUS = "ADMIN STORNO";
                db.SaveChanges();
            }

            // the start's ADMIN STORNO pass
            using (var ctx = new FiscalContext())
            {
                // Selects fiscalized rows of this TCR marked as admin storno; the VOIDED filter
                // runs in memory after ToList.
                foreach (var item in ctx.fiscRequests.Where(a => a.IND == "C" && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == App.code).ToList().Where(a => a.VOIDED == false))
                {
                    var resp = FiscalMethods.StornoCheck(item, false);
                    Assert.True(resp.Success, resp.Error);
                }
            }

            Assert.True(Row(bill.ID).VOIDED);
            var corrective = Rows("T7-A1").Single(a => a.CORRECTIVE_REF == bill.IKOF);
            Assert.NotNull(corrective.FIC);
            // The corrective cancels the 1 × 6 bill in full, giving -6.
            Assert.Equal(-6m, corrective.AMOUNT);
        }
    }
}
