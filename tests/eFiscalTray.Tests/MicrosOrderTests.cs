// Micros orders: first order, reconciliation of a changed check, the summary and storno repairs.
// An ENU of this test run (5000-5099, apart from other worktrees' runs on the same database) with a throw-away
// certificate and the service stand-in; its checks are ORG "T5-<run>-...".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Fiscalization;
using Xunit;

namespace eFiscalTray.Tests
{
    public sealed class MicrosFixture : IDisposable
    {
        /// <summary>
        /// The process id modulo 100 keeps concurrent runs apart, e.g. pid 4321 gives run 21.
        /// </summary>
        static readonly int run = Process.GetCurrentProcess().Id % 100;
        /// <summary>
        /// With run 21 this is 5021, and the ENU stays within 5000-5099.
        /// </summary>
        public static readonly int EnuId = 5000 + run;
        /// <summary>
        /// Formats run as two digits, so the TCR code keeps a fixed length.
        /// </summary>
        public static readonly string Tcr = "t5000aa0" + run.ToString("00");
        /// <summary>
        /// With run 21 this gives "T5-21-"; every ORG and IIC the tests create starts with it.
        /// </summary>
        public static readonly string Org = "T5-" + run + "-";
        readonly EfiStub service = new EfiStub(Tcr);

        public MicrosFixture()
        {
            Cleanup();
            service.AddSettings(EnuId, ("SoftCode", "t5001sw001"));
        }

        /// <summary>
        /// Public and static so the same removal can run both before the tests and in Dispose.
        /// </summary>
        public static void Cleanup()
        {
            using (var db = new FiscalContext(false, false))
            {
                // Rows are matched by ENU or by ORG prefix, so rows found by either one are
                // removed.
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId || a.ORG.StartsWith(Org)).ToList();
                // Rows without an IIC are skipped, so the Contains list holds only real IICs.
                var iics = rows.Where(a => a.IKOF != null).Select(a => a.IKOF).ToList();
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => a.ENU == EnuId));
                db.SaveChanges();
            }
            using (var mc = new MicrosContext())
            {
                // Also clears the Micros checks the transfer and state tests add, which live in a
                // separate database.
                mc.Checks.RemoveRange(mc.Checks.Where(c => c.chk_id.StartsWith(Org)));
                mc.SaveChanges();
            }
        }

        public void Dispose()
        {
            Cleanup();
            service.Dispose();
        }
    }

    public class MicrosOrderTests : IClassFixture<MicrosFixture>, IDisposable
    {
        static readonly string Org = MicrosFixture.Org;
        /// <summary>
        /// Its Texts are read by the storno-check test; it is disposed after every test.
        /// </summary>
        readonly MessageBoxCloser closer = new MessageBoxCloser(200);
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the App values from
        /// before this test changes them.
        /// </summary>
        readonly (int, string, string, string, string, string, bool, List<Setting>) app = (App.id, App.code, App.PIB, App.BUC, App.defaultOperator, App.company, App.inVAT, App.settings);

        public MicrosOrderTests(MicrosFixture fixture)
        {
            App.id = MicrosFixture.EnuId;
            App.code = MicrosFixture.Tcr;
            // The constructor sets App's issuer, business unit, operator, company and VAT values
            // for this test; Dispose restores them from the tuple.
            App.PIB = "50010001";
            App.BUC = "t5001bu001";
            App.defaultOperator = "t5001op001";
            App.company = "T5 restoran";
            App.inVAT = true;
            // The class fixture is built before this instance, so the settings it registered for
            // the ENU can be loaded here.
            using (var db = new FiscalContext(false, false))
                App.settings = db.fiscSettings.Where(a => a.ENU == MicrosFixture.EnuId).ToList();
        }

        public void Dispose()
        {
            closer.Dispose();
            (App.id, App.code, App.PIB, App.BUC, App.defaultOperator, App.company, App.inVAT, App.settings) = app;
        }

        static InvoiceItemType Item(string code, double q, decimal upa, decimal vr = 21)
        {
            var i = new InvoiceItemType { C = code, N = "Artikal " + code, U = "kom", Q = q, UPA = upa, VR = vr };
            // Lets CalculateItemValues fill in the derived amounts before they are rounded through
            // text below.
            MutualMethods.CalculateItemValues(1, i);
            // UPB, PA and VA go through App.ci text and Micros.ParseDecimal, the parser the Micros
            // code uses.
            i.UPB = Micros.ParseDecimal(i.UPB.ToString(App.ci));
            i.PA = Micros.ParseDecimal(i.PA.ToString(App.ci));
            i.VA = Micros.ParseDecimal(i.VA.ToString(App.ci));
            // PB is derived last from PA minus VA, so the three item values stay consistent after
            // conversion.
            i.PB = i.PA - i.VA;
            return i;
        }

        // The check as the POS sends it: an order of table 12 paid later (ORDER).
        static RegisterInvoiceRequest Check(string org, params InvoiceItemType[] items)
        {
            // MICROS_NO 1 and RevID "5" are the check number and revenue centre that the storno
            // tests later pass as "org,1,5".
            var pos = new RegisterInvoiceRequest { MICROS_ID = org, MICROS_NO = 1, RevID = "5", TableNo = "12", Group = "", Operator = "Konobar",
                Invoice = new InvoiceType { PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.ORDER } } } };
            // AssignENUSettings fills in the POS request before CreateEmptyInvoice builds the
            // invoice from the items.
            var check = Micros.CreateEmptyInvoice(items.ToList(), Micros.AssignENUSettings(pos));
            // Storno_ref is set to "ORDER" on every check built here.
            check.Storno_ref = "ORDER";
            return check;
        }

        static List<FiscalRequest> Rows(string org)
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Where(a => a.ORG == org).OrderBy(a => a.ID).ToList();
        }

        static void FirstOrder(string org)
        {
            // A gives 2 × 3.50 = 7.00 and B gives 10.70, so the first order totals 17.70; "" is
            // the success result.
            Assert.Equal("", Micros.Fiskalizuj(Check(org, Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7)), "M", ""));
        }

        // The repairs the tray's start runs on the text of their C:\Obnora files (internal to the tray).
        static void Internal(string name, string text)
        {
            // GetMethod returns null if the method is renamed, so Invoke then throws
            // NullReferenceException; exceptions from the method itself come wrapped in
            // TargetInvocationException.
            typeof(ReceiptFiscalization).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { text });
        }

        static string Reconcile(RegisterInvoiceRequest check)
        {
            // Each reconciliation in these tests goes through this one call with the same fixed
            // flags.
            return ReceiptFiscalization.CalculateOrder(check, false, false, false, true, false, false);
        }

        [Fact]
        public void First_order_of_a_table_is_fiscalized_as_an_order()
        {
            FirstOrder(Org + "1");

            var row = Rows(Org + "1").Single();
            Assert.NotNull(row.FIC);
            Assert.Equal(17.70m, row.AMOUNT);
            Assert.Equal("ORDER", row.INVTYPE);
            Assert.True(row.ORDERS);
            Assert.Equal(new[] { "A", "B" }, MutualMethods.DeserializeRequest(row).Invoice.Items.Select(a => a.C));
        }

        [Fact]
        public void Item_added_to_the_check_is_fiscalized_alone()
        {
            FirstOrder(Org + "2");

            // The same check as before, plus C at 2.50.
            Assert.Equal("", Reconcile(Check(Org + "2", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7), Item("C", 1, 2.50m))));

            var added = Rows(Org + "2").Last();
            Assert.NotNull(added.FIC);
            Assert.Equal(2.50m, added.AMOUNT);
            Assert.Equal("C", MutualMethods.DeserializeRequest(added).Invoice.Items.Single().C);
            // Reconciling the unchanged check again must add no row, so the count stays at two.
            Assert.Equal("", Reconcile(Check(Org + "2", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7), Item("C", 1, 2.50m))));
            Assert.Equal(2, Rows(Org + "2").Count);
        }

        [Fact]
        public void Item_removed_from_the_check_gets_a_corrective_of_its_order()
        {
            FirstOrder(Org + "3");
            // Adds C as its own order, rows[1], which the corrective below must refer to.
            Reconcile(Check(Org + "3", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7), Item("C", 1, 2.50m)));

            Assert.Equal("", Reconcile(Check(Org + "3", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7))));

            var rows = Rows(Org + "3");
            var corrective = rows.Last();
            Assert.Equal(3, rows.Count);
            Assert.NotNull(corrective.FIC);
            Assert.Equal("CORRECTIVE", corrective.INVTYPE);
            Assert.Equal(rows[1].IKOF, corrective.CORRECTIVE_REF);
            // Takes off only C's 2.50, as one line of quantity -1.
            Assert.Equal(-2.50m, corrective.AMOUNT);
            var line = MutualMethods.DeserializeRequest(corrective).Invoice.Items.Single();
            Assert.Equal(("C", -1d), (line.C, line.Q));
        }

        [Fact]
        public void Partial_void_of_an_item_leaves_the_rest_open_on_its_order()
        {
            // The order holds A three times, 10.50 in all.
            Assert.Equal("", Micros.Fiskalizuj(Check(Org + "15", Item("A", 3, 3.50m)), "M", ""));
            var order = Rows(Org + "15").Single();
            var voided = Item("A", -1, 3.50m);
            voided.R = 100;
            // Recalculates the item values after R is set to 100 on the voided line.
            MutualMethods.CalculateItemValues(4, voided);
            using (var db = new FiscalContext(false, false))
                Stored(db, Org + "15", Org + "V15", "CORRECTIVE", voided);

            // A drop from three to two is already covered by the stored void, so reconciling adds
            // no row.
            Assert.Equal("", Reconcile(Check(Org + "15", Item("A", 2, 3.50m))));
            Assert.Equal(2, Rows(Org + "15").Count);

            Assert.Equal("", Reconcile(Check(Org + "15", Item("A", 1, 3.50m))));
            var corrective = Rows(Org + "15").Last();
            // The next drop from two to one adds a corrective of one A (-3.50) against the first
            // order.
            Assert.Equal((order.IKOF, -3.50m), (corrective.CORRECTIVE_REF, corrective.AMOUNT));
        }

        [Fact]
        public void Cancelled_check_whose_invoice_cannot_be_voided_returns_the_error()
        {
            string result;
            using (var db = new FiscalContext(false, false))
            {
                // Status is set on the tracked row and saved together with the URL change below.
                Stored(db, Org + "16", Org + "I16", "INVOICE", Item("A", 2, 3.50m)).Status = Status.Voided;
                var url = db.fiscSettings.Single(a => a.ENU == MicrosFixture.EnuId && a.KEY == "ServiceURL");
                var service = url.VALUE;
                // Points the ENU at a port where nothing is expected to listen, so the void cannot
                // be sent.
                url.VALUE = "http://127.0.0.1:1/";
                db.SaveChanges();
                // A check with no items is reconciled.
                try { result = Reconcile(Check(Org + "16")); }
                finally { url.VALUE = service; db.SaveChanges(); }
            }

            // The error comes back prefixed with the IIC of the invoice that could not be voided.
            Assert.StartsWith(Org + "I16: Offline Mode:", result);
            // NotEqual(true, ...) also accepts null, so VOIDED can be null or false.
            Assert.NotEqual(true, Rows(Org + "16").First().VOIDED);
        }

        [Fact]
        public void Summary_storno_of_a_weighed_item_nets_against_its_order()
        {
            // 0.35 kg at 12 per kg gives 4.20.
            var kg = Item("K", 0.35, 12m);
            kg.U = "kg";
            using (var db = new FiscalContext(false, false))
            {
                Stored(db, Org + "14", Org + "S14", "SUMMARY", Item("A", 2, 3.50m), kg);
                // The order points at the summary through SUMMARY_REF; this second SaveChanges
                // stores that link.
                Stored(db, Org + "14", Org + "O14", "ORDER", Item("A", 2, 3.50m), kg).SUMMARY_REF = Org + "S14";
                db.SaveChanges();
            }
            var back = Item("K", -0.35, 12m);
            back.U = "kg";
            var appType = App.appType;
            // The storno runs under the Opera5 application type; finally restores the previous
            // type even if the assertion fails.
            App.appType = App.AppType.Opera5;
            try
            {
                var r = ReceiptFiscalization.SummaryStorno(Check(Org + "14", back), Org + "S14");
                Assert.Equal((true, ""), (r.Success, r.Error));
            }
            finally
            {
                App.appType = appType;
            }
            // The storno takes off exactly the weighed item's 4.20.
            Assert.Equal(-4.20m, Rows(Org + "14").Last().AMOUNT);
        }

        [Fact]
        public void Storno_of_an_order_with_a_corrective_takes_off_what_is_left()
        {
            FirstOrder(Org + "12");
            // Removes one A, so a corrective of -3.50 is stored after the 17.70 order.
            Reconcile(Check(Org + "12", Item("A", 1, 3.50m), Item("B", 1, 10.70m, 7)));

            // "org,1,5" is the check's ORG, check number and revenue centre as Check sets them.
            MutualMethods.StornoOrders(Org + "12,1,5");

            var rows = Rows(Org + "12");
            var storno = MutualMethods.DeserializeRequest(rows.Last()).Invoice;
            // 17.70 - 3.50 - 14.20 = 0, so the storno takes off only what the corrective left; the
            // first order is marked voided.
            Assert.Equal((3, 0m, true), (rows.Count, rows.Sum(a => a.AMOUNT), rows[0].VOIDED));
            Assert.NotNull(rows.Last().FIC);
            Assert.Equal(new[] { ("A", -1d), ("B", -1d) }, storno.Items.Select(a => (a.C, a.Q)));
            // The single payment is 3.50 + 10.70 = 14.20, the one A and one B still left.
            Assert.Equal(-14.20m, storno.PayMethods.Single().Amt);
        }

        [Fact]
        public void Room_charge_of_a_check_after_a_reconciliation_that_took_an_item_off_brings_it_to_0()
        {
            FirstOrder(Org + "13");
            Reconcile(Check(Org + "13", Item("A", 1, 3.50m), Item("B", 1, 10.70m, 7)));
            using (var db = new FiscalContext(false, false))
            {
                // Adds a cash deposit row for the ENU dated today.
                db.fiscRequests.Add(new FiscalRequest { REQUEST_TYPE = "RegisterCashDepositInitial", ENUCODE = App.code, ENU = App.id, FCDC = "T5-FCDC", AMOUNT = 0,
                    DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now, ORDERS = false, SUBSEQUENT = false });
                // Runs at once, before the pending deposit row is saved; {0} is sent as a
                // parameter and moves this check's rows one day back (PostgreSQL interval syntax).
                db.Database.ExecuteSqlCommand("update fiscalrequests set datum_racuna = datum_racuna - interval '1 day' where org = {0}", Org + "13");
                db.SaveChanges();
            }

            Internal("CheckForStorno", Org + "13,1,5");

            var rows = Rows(Org + "13");
            Assert.All(rows, a => Assert.NotNull(a.FIC));
            // Every row has a FIC and the amounts sum to 0, so the check is fully taken back.
            Assert.Equal(0m, rows.Sum(a => a.AMOUNT));
        }

        // A stored request (ORG, IIC, items) that the tax service answered, as the program leaves it.
        static FiscalRequest Stored(FiscalContext db, string org, string iic, string type, params InvoiceItemType[] items)
        {
            var request = Check(org, items);
            // The IIC is set before serializing, so it is inside the stored request as well as in
            // IKOF.
            request.Invoice.IIC = iic;
            var xml = new StringWriter();
            App.serializer.Serialize(xml, request);
            var row = new FiscalRequest { IND = "M", ORG = org, ORGJED = 1, REV = "5", INVTYPE = type, REQUEST_TYPE = "RegisterInvoice", ENUCODE = App.code, ENU = App.id,
                IKOF = iic, FIC = Guid.NewGuid().ToString(), ORDERS = type == "ORDER", SUBSEQUENT = false, DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now,
                AMOUNT = request.Invoice.TotPrice, REQUEST = xml.ToString() };
            db.fiscRequests.Add(row);
            // Saved at once so the row has its ID; callers that change the returned row save again
            // on the same context, which still tracks it.
            db.SaveChanges();
            return row;
        }

        [Fact]
        public void Booked_twice_repair_sends_a_corrective_under_the_next_number()
        {
            var check = Check(Org + "11", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7));
            // Banknotes 10.00 and card 7.70 give the same 17.70 as the items.
            check.Invoice.PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE, Amt = 10m }, new PayMethodType { Type = PaymentMethodTypeSType.CARD, Amt = 7.70m } };
            Assert.Equal("", Micros.Fiskalizuj(check, "M", ""));
            var original = Rows(Org + "11").Single();
            using (var db = new FiscalContext(false, false))
            {
                db.fiscRequests.Add(new FiscalRequest { REQUEST_TYPE = "RegisterCashDepositInitial", ENUCODE = App.code, ENU = App.id, FCDC = "T5-FCDC", AMOUNT = 0,
                    DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now, ORDERS = false, SUBSEQUENT = false });
                db.SaveChanges();
            }

            // The repair reads lines of "ORG,invoice number,1".
            Internal("DoubleValues", Org + "11," + original.INVNO + ",1" + Environment.NewLine);

            var corrective = Rows(Org + "11").Last();
            // -8.85 is half of 17.70, under the INVNO right after the original's.
            Assert.Equal((original.IKOF, original.INVNO + 1, -8.85m), (corrective.CORRECTIVE_REF, corrective.INVNO, corrective.AMOUNT));
            Assert.NotNull(corrective.FIC);
            // Each payment is halved as well: 10.00 gives -5.00 and 7.70 gives -3.85.
            Assert.Equal(new[] { -5.00m, -3.85m }, MutualMethods.DeserializeRequest(corrective).Invoice.PayMethods.Select(a => a.Amt));
        }

        [Fact]
        public void Summary_whose_orders_differ_writes_the_difference_file()
        {
            var file = @"C:\Intel\" + Org + "S4.txt";
            var kg = Item("K", 0.35, 12m);
            kg.U = "kg";
            using (var db = new FiscalContext(false, false))
            {
                Stored(db, Org + "4", Org + "S4", "SUMMARY", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7), kg);
                Stored(db, Org + "4", Org + "O4a", "ORDER", Item("A", 2, 3.50m), Item("B", 1, 10.70m, 7), kg).SUMMARY_REF = Org + "S4";
                // The second order holds C, which the summary lacks, so C at 2.50 is the only
                // difference.
                Stored(db, Org + "4", Org + "O4b", "ORDER", Item("C", 1, 2.50m)).SUMMARY_REF = Org + "S4";
                db.SaveChanges();
            }
            try
            {
                // The first line names summary S0, which has no stored rows; only S4 is expected
                // to give a file.
                Internal("CheckSummary", Org + "S0" + Environment.NewLine + Org + "S4" + Environment.NewLine);

                var json = File.ReadAllText(file);
                // The file's last line comes after the JSON, so only the part before the last
                // newline is parsed.
                var diff = Newtonsoft.Json.JsonConvert.DeserializeObject<RegisterInvoiceRequest>(json.Substring(0, json.LastIndexOf('\n')));
                var line = diff.Invoice.Items.Single();
                Assert.Equal(("C", 1d, 2.50m), (line.C, line.Q, line.PA));
            }
            finally
            {
                // Deleted in finally, so a failed assertion leaves no file behind for the next
                // run.
                File.Delete(file);
            }
        }

        [Fact]
        public void Storno_check_links_the_orders_to_their_fiscalized_summary()
        {
            using (var db = new FiscalContext(false, false))
            {
                db.fiscRequests.Add(new FiscalRequest { REQUEST_TYPE = "RegisterCashDepositInitial", ENUCODE = App.code, ENU = App.id, FCDC = "T5-FCDC", AMOUNT = 0,
                    DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now, ORDERS = false, SUBSEQUENT = false });
                Stored(db, Org + "5", Org + "O5a", "ORDER", Item("A", 2, 3.50m));
                // The second order is dated the day before, while the summary is dated today.
                Stored(db, Org + "5", Org + "O5b", "ORDER", Item("C", 1, 2.50m)).DATUM_RACUNA = DateTime.Now.AddDays(-1);
                Stored(db, Org + "5", Org + "S5", "SUMMARY", Item("A", 2, 3.50m), Item("C", 1, 2.50m));
                db.SaveChanges();
            }

            Internal("CheckForStorno", Org + "5,1,5" + Environment.NewLine);

            var orders = Rows(Org + "5").Where(a => a.INVTYPE == "ORDER").ToList();
            Assert.All(orders, o => Assert.Equal(Org + "S5", o.SUMMARY_REF));
            // Rows are in ID order: the first order gets SUMMARIZED true, the day-old one keeps
            // null.
            Assert.Equal(new bool?[] { true, null }, orders.Select(o => o.SUMMARIZED));
            Assert.Contains("No more missions.", closer.Texts);
        }

        [Fact]
        public void Orders_of_a_check_transferred_in_the_POS_move_to_the_new_check()
        {
            using (var db = new FiscalContext(false, false))
            {
                Stored(db, Org + "6", Org + "O6", "ORDER", Item("A", 2, 3.50m));
                // An order already linked to a summary; it is expected to stay on the old check.
                Stored(db, Org + "6", Org + "O6s", "ORDER", Item("C", 1, 2.50m)).SUMMARY_REF = Org + "S";
                db.SaveChanges();
            }
            using (var mc = new MicrosContext())
            {
                // Check 6 points to check 7 through xfer_to_chk_id; check 7 has number 4 and
                // revenue centre "6".
                mc.Checks.Add(new MicrosCheck { chk_id = Org + "6", chk_num = 1, rvc = "5", xfer_to_chk_id = Org + "7" });
                mc.Checks.Add(new MicrosCheck { chk_id = Org + "7", chk_num = 4, rvc = "6" });
                mc.SaveChanges();
            }

            Micros.CheckIfXferedTestRES();

            var moved = Rows(Org + "7").Single();
            // The moved order takes the target check's number and revenue centre.
            Assert.Equal((Org + "O6", 4, "6"), (moved.IKOF, moved.ORGJED, moved.REV));
            Assert.Equal(Org + "O6s", Rows(Org + "6").Single().IKOF);
        }

        [Fact]
        public void Check_state_and_tender_from_the_POS_go_onto_its_orders()
        {
            using (var db = new FiscalContext(false, false))
                Stored(db, Org + "8", Org + "O8", "ORDER", Item("A", 2, 3.50m));
            using (var mc = new MicrosContext())
            {
                // tmed_type 3 is expected to come out as the order's PAYTYPE.
                mc.Checks.Add(new MicrosCheck { chk_id = Org + "8", chk_num = 1, rvc = "5", chk_status = (int)Status.Voided, tmed_type = 3 });
                mc.SaveChanges();
            }

            Micros.UpdateOrders();

            var order = Rows(Org + "8").Single();
            Assert.Equal((Status.Voided, (int?)3), (order.Status, order.PAYTYPE));
        }

        [Fact]
        public void Columns_missing_on_a_stored_corrective_are_worked_out_from_its_request()
        {
            int id;
            using (var db = new FiscalContext(false, false))
            {
                var original = Stored(db, Org + "9", Org + "O9", "ORDER", Item("A", 2, 3.50m));
                // A null type, and SUBSEQUENT is cleared below, so those columns must be recovered
                // from the request.
                var corrective = Stored(db, Org + "9", Org + "C9", null, Item("A", -2, 3.50m));
                var request = MutualMethods.DeserializeRequest(corrective);
                // The link to the original exists only inside the request XML, through IICRef.
                request.Invoice.CorrectiveInv = new CorrectiveInvType { IICRef = original.IKOF, IssueDateTime = original.DATUM_RACUNA };
                var xml = new StringWriter();
                App.serializer.Serialize(xml, request);
                // The request is serialized again so the stored XML carries the corrective link.
                corrective.REQUEST = xml.ToString();
                corrective.SUBSEQUENT = null;
                db.SaveChanges();
                id = corrective.ID;
            }

            Micros.UpdateColumns(Rows(Org + "9").Where(a => a.ID == id));

            var rows = Rows(Org + "9");
            var fixedRow = rows.Single(a => a.ID == id);
            Assert.Equal(("CORRECTIVE", Org + "O9", true, false), (fixedRow.INVTYPE, fixedRow.CORRECTIVE_REF, fixedRow.ORDERS, fixedRow.SUBSEQUENT));
            // -2 × 3.50 = -7.00 with a base of -5.79, so the VAT is -1.21.
            Assert.Equal(-1.21m, fixedRow.TAX_A);
            // Filling the columns also marks the referenced original as voided.
            Assert.True(rows.Single(a => a.ID != id).VOIDED);
        }

        [Fact]
        public void Room_charge_backup_file_is_fiscalized_and_marked_done()
        {
            using (var db = new FiscalContext(false, false))
            {
                db.fiscRequests.Add(new FiscalRequest { REQUEST_TYPE = "RegisterCashDepositInitial", ENUCODE = App.code, ENU = App.id, FCDC = "T5-FCDC", AMOUNT = 0,
                    DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now, ORDERS = false, SUBSEQUENT = false });
                db.SaveChanges();
            }
            var check = Check(Org + "10", Item("A", 2, 3.50m));
            // The "ROOM" table number is expected to be stored on the row.
            check.TableNo = "ROOM";
            // The till's backup folder as the code names it (a folder of that name in the working folder under Mono).
            var file = Path.Combine(Directory.CreateDirectory("C:\\Intel\\").FullName, "ROOM_" + Org + "10.txt");
            // JSON, a newline and a timestamp are written to the file.
            File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(check) + "\n" + DateTime.Now);
            try
            {
                ReceiptFiscalization.CheckForRoomCharge();

                var row = Rows(Org + "10").Single();
                // 2 × 3.50 = 7.00, stored as a subsequent delivery.
                Assert.Equal(("ROOM", true, 7.00m), (row.TABLE_NUMBER, row.SUBSEQUENT, row.AMOUNT));
                Assert.NotNull(row.FIC);
                // A file of the same name without the underscore marks the backup as done.
                Assert.True(File.Exists(file.Replace("_", "")));
            }
            finally
            {
                // Both names are removed so a later run starts without either file.
                File.Delete(file);
                File.Delete(file.Replace("_", ""));
            }
        }

        // The storno form closes itself on its timer (here shortened), on its own thread; once closed, the timer is off.
        [Fact]
        public void Storno_form_closes_itself_at_its_timeout_and_keeps_its_status_once_closed()
        {
            // The private timer field is read by reflection so its interval can be shortened.
            var timer = typeof(MicrosStorno).GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic);
            // The first pass leaves the form open to time out; the second closes it first.
            foreach (var closed in new[] { false, true })
            {
                var form = new MicrosStorno();
                form.Show();
                ((System.Timers.Timer)timer.GetValue(form)).Interval = 200;
                if (closed)
                {
                    // A status set before closing must survive the timer.
                    form.status = "OK";
                    form.Close();
                }
                // Up to 40 rounds of 50 ms pump the message loop; an open form stops the loop once
                // it hides, a closed one waits all 40 rounds so a timer tick would have time to
                // fire.
                for (int i = 0; i < 40 && (closed || form.Visible); i++)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Equal(closed ? "OK" : "Timeout! Neuspjesno storniranje racuna!", form.status);
                form.Dispose();
            }
        }
    }
}
