/*
 * Repairs links between summary invoices and their orders in the fiscal database, loads the ENU
 * settings into fields, and hands room-charge, receipt and printing work to background threads so
 * the caller returns at once. LinkSummaries and CreateReceiptInThread each open their own
 * FiscalContext rather than sharing one. Of the thread helpers, only RoomCharge catches errors,
 * which it shows in a message box. GetFiscalSettings reads the Settings collection, which must
 * already be loaded.
 */
namespace eFiscalTray
{
  using eFiscal.Shared;
  using eFiscal.Shared.Fiscal;
  using eFiscal.Shared.FiscalService;
  using eFiscal.Shared.Models;
  using System;
  using System.Linq;
  using System.Threading;
  using System.Windows.Forms;
  internal partial class eFiscalTrayContext : ApplicationContext
  {

    /// <summary>Start-up: links the orders of the last two months' summaries whose links are missing.</summary>
    private void LinkSummaries()
    {
      using (var tmpDb = new FiscalContext())
      {
        var twoMonthsAgo = DateTime.Now.AddMonths(-2);
        // Candidates are SUMMARY rows that have both FIC and IKOF and are dated after this moment
        // two months ago; run on 15 May at 10:00, a summary from 15 March at 09:00 is excluded.
        var summaries = tmpDb.fiscRequests.Where(a => a.INVTYPE == "SUMMARY" && a.FIC != null && a.IKOF != null && a.DATUM_RACUNA > twoMonthsAgo);
        // ToList materialises the summaries before the loop writes through the same context; only
        // summaries that no row references through SUMMARY_REF are kept.
        foreach (var summaryCheck in summaries.Where(summary => tmpDb.fiscRequests.Where(a => a.SUMMARY_REF == summary.IKOF).Count() == 0).ToList())
        {
          // Sums the original (non-subsequent), fiscalized order rows already pointing at this
          // summary; GetValueOrDefault turns the null sum of no rows into 0.
          var amount = tmpDb.fiscRequests.Where(a => a.SUMMARY_REF == summaryCheck.IKOF && a.SUBSEQUENT == false && a.IKOF != null && a.ORDERS == true).Sum(a => a.AMOUNT).GetValueOrDefault();
          if (amount != summaryCheck.AMOUNT)
          {
            // The summary's stored request lists the IICs of its orders, and every row with a
            // matching IKOF is pointed at this summary.
            var iicRefs = MutualMethods.DeserializeRequest(summaryCheck).Invoice.IICRefs;
            foreach (var iicRef in iicRefs)
            {
              foreach (var order in tmpDb.fiscRequests.Where(a => a.IKOF == iicRef.IIC))
              {
                order.SUMMARY_REF = summaryCheck.IKOF;
                order.SUMMARY_DATE = summaryCheck.DATUM_RACUNA;
                // An order on the summary's calendar day is marked SUMMARIZED; one from the day
                // before gets the reference and date but not the flag.
                if (order.DATUM_RACUNA.Date == summaryCheck.DATUM_RACUNA.Date)
                  order.SUMMARIZED = true;
                // Saving inside the loop commits each order's link on its own.
                tmpDb.SaveChanges();
              }
            }
          }
        }
      }
    }

    private void GetFiscalSettings()
    {
      // FirstOrDefault yields null for a missing key, so .VALUE throws; each of these keys must
      // exist with TYPE "ENU".
      Business_unit_code = Settings.FirstOrDefault(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU").VALUE;
      operator_code = Settings.FirstOrDefault(a => a.KEY == "OperatorCode" && a.TYPE == "ENU").VALUE;
      tin = Settings.FirstOrDefault(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU").VALUE;
      company = Settings.FirstOrDefault(a => a.KEY == "Company" && a.TYPE == "ENU").VALUE;
      town = Settings.FirstOrDefault(a => a.KEY == "Town" && a.TYPE == "ENU").VALUE;
      address = Settings.FirstOrDefault(a => a.KEY == "Address" && a.TYPE == "ENU").VALUE;
    }

    private void RoomCharge(object o)
    {
      if (o == null)
      {
        return;
      }
      // Expects at least two elements, the second the room charges' "org,orgjed,rev" lines; a
      // shorter array throws here, on the calling thread.
      var args = (string[])o;
      // The charges string is taken before the thread starts, and the background thread does not
      // keep the process alive at exit.
      var roomCharges = args[1];
      new Thread(() =>
      {
        Thread.CurrentThread.IsBackground = true;
        try
        {
          Fiscalization.ReceiptFiscalization.CheckForStorno(roomCharges);
        }
        catch (Exception ex)
        {
          // The message box is shown from the worker thread, prefixed "Room charge:".
          MessageBox.Show("Room charge:" + ex.Message);
        }
      }).Start();
    }

    public void CreateReceiptInThread(eFiscal.Shared.FiscalService.RegisterInvoiceRequest req)
    {
      var db = new FiscalContext();
      {
        var res = "";
        new Thread(() =>
        {
          // Repeats while the fiscalized rows for this ORG, ORGJED and REV sum to a nonzero
          // amount; a null sum counts as 0, so with no such rows the body never runs.
          while ((db.fiscRequests.Where(a => a.ORG == req.MICROS_ID && a.ORGJED == req.MICROS_NO && a.REV == req.RevID && a.FIC != null).Sum(a => a.AMOUNT) ?? 0) != 0)
          {
            // Items are emptied and the ENU settings reassigned before each CalculateOrder call.
            req.Invoice.Items = new eFiscal.Shared.FiscalService.InvoiceItemType[] { };
            Micros.AssignENUSettings(req);
            res = Fiscalization.ReceiptFiscalization.CalculateOrder(req, false, true, true, false, false, false);
            if (res == "")
              res = "OK";
            MutualMethods.MarkOrdersAsNoSummary(req);
            // Each pass gets a new context, so the next check runs through a fresh one.
            db = new FiscalContext();
          }
        })
        { IsBackground = true }.Start();
      }
    }

    public static void PrintInThread(eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt)
    {
      new Thread(() =>
      {
        // Copies print first; the receipt with its second argument true is printed only when
        // printCopies contains "Copy".
        PrinterSettings.PrintCopies(receipt);
        if (eFiscal.Shared.Models.App.printCopies.Any(a => a == "Copy"))
        {
          PrinterSettings.PrintReceipt(receipt, true, "", false);
        }
      })
      { IsBackground = true }.Start();
    }
    public static void DiscountedPrintInThread(eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt)
    {
      new Thread(() =>
      {
        PrinterSettings.PrintCopies(receipt);
        if (eFiscal.Shared.Models.App.printCopies.Any(a => a == "Copy"))
        {
          PrinterSettings.PrintReceipt(receipt, true, "", false);
        }
      })
      { IsBackground = true }.Start();
    }
  }
}
