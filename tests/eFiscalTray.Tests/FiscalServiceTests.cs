using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    // An ENU of this test run (ids 930000-930999, apart from other worktrees' runs on the same database):
    // its settings rows, a throw-away certificate and the service stand-in.
    public sealed class FiscalServiceFixture : IDisposable
    {
        /// <summary>
        /// The process id modulo 1000 keeps concurrent runs apart, e.g. pid 12345 gives run 345.
        /// </summary>
        static readonly int run = Process.GetCurrentProcess().Id % 1000;
        /// <summary>
        /// With run 345 this is 930345; requests, settings and fiscData are all cleaned up by this
        /// value.
        /// </summary>
        public static readonly int EnuId = 930000 + run;
        /// <summary>
        /// Formats run as three digits, so run 7 gives "zz930zz007" and the code keeps a fixed
        /// length.
        /// </summary>
        public static readonly string Tcr = "zz930zz" + run.ToString("000");
        /// <summary>
        /// Public because the offline test puts Service.Url back into the ServiceURL setting
        /// afterwards.
        /// </summary>
        public readonly EfiStub Service = new EfiStub(Tcr);

        public FiscalServiceFixture()
        {
            // Runs before the settings are added, so rows left by an earlier run with the same
            // process-derived id cannot disturb these tests.
            Cleanup();
            Service.AddSettings(EnuId, ("IssuerTIN", "93010001"));
        }

        static void Cleanup()
        {
            using (var db = new FiscalContext(false, false))
            {
                // Materialized with ToList so the IIC list below can be used inside the next
                // query's Contains.
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId).ToList();
                var iics = rows.Select(a => a.IKOF).ToList();
                // Data rows are matched by IIC rather than by ENU, so they are collected from this
                // ENU's requests before those requests are removed.
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => a.ENU == EnuId));
                // All three removals are saved together in one SaveChanges.
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            Cleanup();
            Service.Dispose();
        }
    }

    public class FiscalServiceTests : IClassFixture<FiscalServiceFixture>
    {
        readonly FiscalServiceFixture fixture;
        /// <summary>
        /// Only gives InvOrdNum a random six-digit value (100000-999998), so repeated invoices
        /// differ.
        /// </summary>
        static readonly Random random = new Random();

        public FiscalServiceTests(FiscalServiceFixture fixture)
        {
            this.fixture = fixture;
            // xUnit makes a new instance for each test, so these static values are set again
            // before every test.
            App.id = FiscalServiceFixture.EnuId;
            App.code = FiscalServiceFixture.Tcr;
        }

        // Items (quantity, price with VAT, VAT rate), paid in cash.
        static RegisterInvoiceRequest Invoice(params (double q, decimal upa, decimal vr)[] lines)
        {
            var items = lines.Select(l =>
            {
                // Line total with VAT, e.g. (2, 3.50, 21) gives 7.00; Math.Round on decimal rounds
                // halves to even.
                var pa = Math.Round(l.upa * (decimal)l.q, 2);
                // Base without VAT, e.g. 7.00 / 1.21 = 5.785... rounds to 5.79, which leaves VA =
                // 1.21 on the next line.
                var pb = Math.Round(pa / (1 + l.vr / 100), 2);
                return new InvoiceItemType { N = "Artikal " + l.vr, U = "kom", Q = l.q, UPA = l.upa, UPB = Math.Round(l.upa / (1 + l.vr / 100), 2), PA = pa, PB = pb, VA = pa - pb, VR = l.vr, VRSpecified = true, VASpecified = true };
            }).ToArray();
            // Sums the rounded line totals, so TotPrice, the BANKNOTE amount and the items always
            // agree.
            var total = items.Sum(a => a.PA);
            return new RegisterInvoiceRequest
            {
                Header = new RegisterInvoiceRequestHeaderType(),
                Invoice = new InvoiceType
                {
                    TypeOfInv = InvoiceSType.CASH, IssueDateTime = Common.forXML(DateTime.Now), InvOrdNum = random.Next(100000, 999999),
                    BusinUnitCode = "zz930zz930", TCRCode = FiscalServiceFixture.Tcr, SoftCode = "zz930zz931", OperatorCode = "zz930zz932", IsIssuerInVAT = true,
                    Seller = new SellerType { IDType = IDTypeSType.TIN, IDNum = "93010001", Name = "Test" },
                    Items = items,
                    SameTaxes = items.GroupBy(a => a.VR).Select(g => new SameTaxType { NumOfItems = g.Count(), PriceBefVAT = g.Sum(a => a.PB), VATRate = g.Key, VATRateSpecified = true, VATAmt = g.Sum(a => a.VA), VATAmtSpecified = true }).ToArray(),
                    PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE, Amt = total } },
                    TotPrice = total, TotPriceWoVAT = items.Sum(a => a.PB), TotVATAmt = items.Sum(a => a.VA), TotVATAmtSpecified = true,
                },
            };
        }

        /// <summary>
        /// Uses its own context, so the result shows what is saved and not an object still tracked
        /// elsewhere.
        /// </summary>
        static FiscalRequest Row(int id)
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Find(id);
        }

        [Fact]
        public void Invoice_of_two_tax_rates_is_registered_and_gets_its_FIC()
        {
            // Line totals are 7.00, 10.70 and 3.63, giving the 21.33 asserted below; SameTaxes
            // gets two groups, 21 and 7.
            var invoice = Invoice((2, 3.50m, 21), (1, 10.70m, 7), (3, 1.21m, 21));
            // The returned row supplies the ID under which the invoice is then sent.
            var row = FiscalMethods.CreateDbRequest(invoice, "S", "");
            var response = FiscalMethods.RegisterInvoiceFiscalize(invoice, row.ID, "S");

            Assert.True(response.Success, response.Error);
            row = Row(row.ID);
            Assert.True(Guid.TryParse(row.FIC, out _));
            // The invoice's IIC is read after the send and is expected on the stored row.
            Assert.Equal(invoice.Invoice.IIC, row.IKOF);
            Assert.Equal(21.33m, row.AMOUNT);
            // The FIC must also be inside the stored request, not only in its column.
            Assert.Equal(row.FIC, MutualMethods.DeserializeRequest(row).FIC);
            // Single also requires exactly one data row for this IIC.
            using (var db = new FiscalContext(false, false)) Assert.True(db.fiscData.Single(a => a.IKOF == row.IKOF).QR.Length > 100);
        }

        [Fact]
        public void Registered_cash_deposit_counts_for_its_day()
        {
            // Yesterday at 09:00; the first assertion requires that no deposit is recorded for
            // that date yet.
            var day = DateTime.Today.AddDays(-1).AddHours(9);
            Assert.False(Depozit.Unesen(day.Date, false));

            var response = FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(150m, CashDepositOperationSType.INITIAL, day));

            Assert.True(response.Success, response.Error);
            Assert.True(Depozit.Unesen(day.Date, false));
        }

        [Fact]
        public void Invoices_stored_at_the_same_time_from_several_threads_get_numbers_of_their_own()
        {
            var invoices = Enumerable.Range(0, 8).Select(i => Invoice((1, 5m, 21))).ToArray();
            var rows = new FiscalRequest[invoices.Length];
            // The barrier releases all eight threads at once, so their CreateDbRequest calls
            // overlap as much as possible.
            var barrier = new Barrier(invoices.Length);
            // Each thread writes only its own slot, so the array needs no lock.
            var threads = invoices.Select((invoice, i) => new Thread(() => { barrier.SignalAndWait(); rows[i] = FiscalMethods.CreateDbRequest(invoice, "S", ""); })).ToList();
            threads.ForEach(a => a.Start());
            // Join makes the writes of every thread visible before the results are read.
            threads.ForEach(a => a.Join());

            // Eight distinct INVNO values mean that no two concurrent stores got the same number.
            Assert.Equal(invoices.Length, rows.Select(a => a.INVNO).Distinct().Count());
        }

        [Fact]
        public void Request_whose_total_does_not_match_its_items_is_refused()
        {
            var invoice = Invoice((1, 5m, 21));
            // The items still sum to 5.00, so the header no longer matches them.
            invoice.Invoice.TotPrice = 6m;
            Assert.Null(FiscalMethods.CreateDbRequest(invoice, "S", ""));
        }

        [Fact]
        public void Refused_request_keeps_the_service_error_on_its_row()
        {
            var invoice = Invoice((1, 5m, 21));
            invoice.Invoice.TCRCode = "zz930zz999";
            var row = FiscalMethods.CreateDbRequest(invoice, "S", "");
            var response = FiscalMethods.RegisterInvoiceFiscalize(invoice, row.ID, "S");

            Assert.False(response.Success);
            row = Row(row.ID);
            Assert.Null(row.FIC);
            // The service's error text is expected on the row, next to an empty FIC.
            Assert.Contains("TCR unknown", row.ERROR);
        }

        [Fact]
        public void With_the_service_down_the_rows_of_a_bill_keep_the_offline_error_until_one_resend_gives_it_one_FIC()
        {
            var invoice = Invoice((1, 5m, 21));
            var row = FiscalMethods.CreateDbRequest(invoice, "S", "");
            // A second row for the same invoice; both are sent while the service is down.
            var again = FiscalMethods.CreateDbRequest(invoice, "S", "");
            Response response;
            using (var db = new FiscalContext(false, false))
            {
                var url = db.fiscSettings.Single(a => a.ENU == FiscalServiceFixture.EnuId && a.KEY == "ServiceURL");
                // Nothing is expected to listen on port 1, so both sends fail to connect.
                url.VALUE = "http://127.0.0.1:1/";
                db.SaveChanges();
                // The fourth argument is false on both calls, as in the resend below.
                try { response = FiscalMethods.RegisterInvoiceFiscalize(invoice, row.ID, "S", false); FiscalMethods.RegisterInvoiceFiscalize(invoice, again.ID, "S", false); }
                finally { url.VALUE = fixture.Service.Url; db.SaveChanges(); }
            }

            Assert.StartsWith("Offline Mode:", response.Error);
            row = Row(row.ID);
            Assert.Equal(invoice.Invoice.IIC, row.IKOF);
            Assert.Null(row.FIC);
            Assert.StartsWith("Offline Mode:", row.ERROR);

            // Wait blocks until the resend finishes, so the rows below are read after it.
            MutualMethods.ReSendAsync(false).Wait();
            row = Row(row.ID);
            Assert.Equal((true, null), (row.FIC != null, row.ERROR));
            // Of the two rows carrying this IIC, exactly one may end up with a FIC.
            using (var db = new FiscalContext(false, false)) Assert.Single(db.fiscRequests.Where(a => a.IKOF == row.IKOF && a.FIC != null));
        }
    }
}
