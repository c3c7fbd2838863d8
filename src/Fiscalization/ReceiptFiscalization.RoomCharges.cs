/*
 * Finds invoice backup text files that are waiting in C:\Intel\, pulls the JSON invoice out of
 * each one, and fiscalizes or recalculates it according to the fiscRequests rows already stored in
 * FiscalContext. After that it deletes the file or renames it. Because of that step, the same file
 * is not picked up again. AutoOrderStorno runs separately. It collects older fiscalized order
 * groups whose amounts do not net to zero, and copies a ROOM or PM table number onto every
 * fiscalized row of a group that already has one.
 */
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscal.Shared;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Processes each matching backup file in its own try/catch, so a failure on one file is
        /// logged and the scan moves on to the next file.
        /// </summary>
        public static void CheckForRoomCharge()
        {
            // One context is shared by every duplicate and history check below, and those checks
            // read fiscRequests directly.
            var fc = new FiscalContext();

            DirectoryInfo d = new DirectoryInfo("C:\\Intel\\");
            FileInfo[] Files = null;
            // If the folder is missing or cannot be read, the method returns without logging
            // anything.
            try
            {
                Files = d.GetFiles("*.txt"); //Getting Text files
            }
            catch (Exception)
            {
                return;
            }

            App.Log(string.Format("{0} length", Files.Length), "CheckForRoom");

            var offline = false;
            App.Log("Start", "CheckForRoom");
            // Pending requests are resent before the scan begins, so the fiscRequests checks below
            // see their results.
            eFiscal.Shared.Fiscal.MutualMethods.ReSendAsync(false);
            App.Log("Resend", "CheckForRoom");

            // Only files written in the last two days are considered. The window widens to thirty
            // days for two hard-coded PIB and code pairs.
            DateTime oldestBackupDate = DateTime.Now.AddDays(-2);
            if (App.PIB == "00000001" && App.code == "xx000xx001")
            {
                oldestBackupDate = DateTime.Now.AddDays(-30);
            }
            else
            if ((App.code == "xx000xx002" && App.PIB == "00000002"))
            {
                oldestBackupDate = DateTime.Now.AddDays(-30);
            }

            // Rows still carrying an underscore have not been processed yet. Processed files are
            // renamed without it, for example ROOM_12.txt becomes ROOM12.txt.
            foreach (var file in from a in Files
                                 where a.Name.StartsWith("ROOM") || a.Name.StartsWith("PM")
                                 where a.Name.Contains("_")
                                 where a.LastWriteTime > oldestBackupDate
                                 select a)
            {
                try
                {
                    var backupFile = file.FullName;

                    if (!backupFile.Contains("_"))
                    {
                        continue;
                    }

                    var backupText = File.ReadAllText(backupFile);

                    // Skips any backup that contains this fixed message text.
                    if (backupText.Contains("Molimo dodajte sve ordere pa zatim napravite sumarni sa popustom."))
                    {
                        continue;
                    }


                    // The offline flag is set again for every file, and it later allows the ORDER
                    // check to pass and stops printing.
                    if (backupText.Contains("Offline Mode:"))
                    {
                        offline = true;
                    }
                    else
                    {
                        offline = false;
                    }

                    // reverseIndex acts as the count of characters after the last '}'. For
                    // "ab{x}cd", the length is 7, the first '{' is at 2 and reverseIndex is 2. The
                    // substring length is 7-2-2=3, which gives "{x}".
                    var reverseIndex = Micros.Reverse(backupText).IndexOf('}');

                    string json = backupText.Substring(backupText.IndexOf('{'), backupText.Length - reverseIndex - backupText.IndexOf('{'));

                    RegisterInvoiceRequest inv = null;
                    try
                    {
                        inv = JsonConvert.DeserializeObject<RegisterInvoiceRequest>(json);
                    }
                    catch (Exception)
                    {
                        // When deserialization fails, the file is left unchanged and is retried on
                        // the next scan.
                        continue;
                        //neuspjesna deserijalizacija 
                    }

                    var invID = inv.MICROS_ID;
                    var invNo = inv.MICROS_NO;
                    var revID = inv.RevID;


                    // Skips the invoice when a fiscalized row with the same ORG, ORGJED and REV
                    // already has a SUMMARY_REF containing "NONE".
                    if (fc.fiscRequests.Any(a => a.ORG == invID && a.ORGJED == invNo && a.REV == revID && a.ENUCODE != null && a.IKOF != null && a.SUMMARY_REF != null && a.SUMMARY_REF.Contains("NONE")))
                    {
                        continue;
                    }

                    if (backupText.Contains("Stavke racuna nisu u redu, molimo provjerite."))
                    {
                        // An invoice with this item-problem message still goes ahead when room or
                        // PM fiscalization is set to YES for its table type.
                        if (!(App.roomCharge == App.Fiscalization.YES && inv.TableNo == "ROOM" || App.PM == App.Fiscalization.YES && inv.TableNo == "PM"))
                        {
                            App.Log($"Račun {file.Name} nije fiskalizovan jer stavke računa nisu u redu.", "", true);
                            continue;
                        }
                    }

                    // Skips any ORG and ORGJED pair that got a request within the last minute,
                    // whatever its REV.
                    var minuteAgo = DateTime.Now.AddMinutes(-1);
                    if (fc.fiscRequests.Any(a => a.ORG == inv.MICROS_ID && a.ORGJED == inv.MICROS_NO && a.DATUM > minuteAgo))
                        continue;

                    App.Log("Start " + inv.MICROS_ID, "CheckForRoom");

                    //Start code from remaining-script-fiscalization
                    if ((DateTime.Now - inv.Invoice.IssueDateTime).TotalDays > 2 && App.PIB != "00000001" && App.code != "xx000xx001" && App.code != "xx000xx002" && App.PIB != "00000002")
                        continue;

                    // Both branches stamp the current send time and mark the invoice as a
                    // subsequent delivery. The Specified flag makes the XML serializer emit
                    // SubseqDelivType.
                    if (App.PIB == "00000001" && App.code == "xx000xx001" || (App.code == "xx000xx002" && App.PIB == "00000002"))
                    {
                        inv.Header.SendDateTime = Common.forXML(DateTime.Now);
                        inv.Header.SubseqDelivType = SubseqDelivTypeSType.BUSINESSNEEDS;
                        inv.Header.SubseqDelivTypeSpecified = true;
                    }
                    else
                    {
                        inv.Header.SendDateTime = Common.forXML(DateTime.Now);
                        inv.Header.SubseqDelivType = SubseqDelivTypeSType.NOINTERNET;
                        inv.Header.SubseqDelivTypeSpecified = true;
                    }

                    if (inv.Invoice.PayMethods == null && backupText.StartsWith("backup"))
                    {
                        // A backup that begins with "backup" and has no payment methods is deleted
                        // outright.
                        File.Delete(backupFile);
                        continue;
                    }

                    // Continues only if the receipt has an ORDER payment method or the backup came
                    // from offline mode.
                    if (!inv.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ORDER)
                        && offline == false)
                    {
                        continue;
                    }

                    var autoDepTrue = App.autoDeposit;
                    var depoziti = App.deposit;
                    // The single & always evaluates Depozit.Unesen. An INITIAL cash deposit is
                    // registered for the invoice date when automatic deposits are on and none is
                    // recorded yet.
                    if (autoDepTrue & !Depozit.Unesen(inv.Invoice.IssueDateTime.Date, false))
                    {
                        #region Provjera da li je depizit fiskalizovan
                     
                            
                            eFiscal.Shared.Fiscal.FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(depoziti, CashDepositOperationSType.INITIAL, inv.Invoice.IssueDateTime.Date));
                    


                        #endregion

                    }

                    // This checks the deposit again after the possible registration, and the file
                    // is kept until a deposit exists for that date.
                    if (!Depozit.Unesen(inv.Invoice.IssueDateTime.Date, false))
                    {
                        App.Log("Racun na sobu nije fiskalizovan jer depozit nije podesen", "", true);
                        continue;
                    }

                    // Work happens only when no fiscalized non-order INVOICE and no SUMMARY exists
                    // yet for this ORG, ORGJED and REV.
                    if (!fc.fiscRequests.Any(a => a.ORG == invID && a.ORGJED == invNo && a.REV == revID && a.ENUCODE != null && a.IKOF != null && (a.INVTYPE == "INVOICE" && a.ORDERS == false || a.INVTYPE == "SUMMARY")))
                    {
                        //postoji order s istim revid, orgno, orgjed
                        if (fc.fiscRequests.Any(a => a.ORG == invID && a.ORGJED == invNo && a.REV == revID && a.IKOF != null && a.ENUCODE != null))
                        {
                            if (App.roomCharge == App.Fiscalization.YES && inv.TableNo == "ROOM" || App.PM == App.Fiscalization.YES && inv.TableNo == "PM")
                            {
                                // Each pass sends an empty-item order through CalculateOrder and
                                // marks the orders as having no summary. The loop repeats while
                                // the fiscalized AMOUNT total for the check is nonzero.
                                while (fc.fiscRequests.Where(a => a.ORG == inv.MICROS_ID && a.ORGJED == inv.MICROS_NO && a.REV == inv.RevID && a.IKOF != null && a.FIC != null).Sum(a => a.AMOUNT) != 0)
                                {
                                    App.Log("Items 0 " + inv.MICROS_ID, "CheckForRoom");
                                    inv.Invoice.Items = new InvoiceItemType[0];

                                    Micros.AssignENUSettings(inv);
                                    CalculateOrder(inv, false, true, true, false, false, false);

                                    eFiscal.Shared.Fiscal.MutualMethods.MarkOrdersAsNoSummary(inv);
                                }
                            }
                            else
                            {
                                // When a row is grouped as VOID CLOSED CHECK, the order
                                // calculation is skipped.
                                var hasVoidClosedCheck = fc.fiscRequests.Any(a => a.ORG == invID && a.ORGJED == invNo && a.REV == revID && a.IKOF != null && a.ENUCODE != null && a.GROUP_CODE != null && a.GROUP_CODE.Contains("VOID CLOSED CHECK"));
                                if (!hasVoidClosedCheck)
                                {

                                    Micros.AssignENUSettings(inv);
                                    CalculateOrder(inv, false, true, false, false, false, true);
                                }
                            }
                        }
                        else
                        {

                            // Nothing is fiscalized yet, and room or PM fiscalization is NO for
                            // this table, so the invoice is fiscalized and then printed on "" or
                            // "OK".
                            if ((App.roomCharge == App.Fiscalization.NO && inv.TableNo == "ROOM") || (App.PM == App.Fiscalization.NO && inv.TableNo == "PM"))
                            {
                                Micros.AssignENUSettings(inv);
                                var fiscStatus = Micros.Fiskalizuj(inv, "M", "");
                                if (fiscStatus == "" || fiscStatus == "OK")
                                {
                                    PrinterSettings.PrintReceipt(inv);
                                }
                            }
                            else
                            {

                                // With the setting at YES, ROOM and PM invoices are not fiscalized
                                // here, and only other tables go through Fiskalizuj.
                                if (inv.TableNo != "ROOM" && inv.TableNo != "PM")
                                {
                                    Micros.AssignENUSettings(inv);
                                    var fiscStatus = Micros.Fiskalizuj(inv, "M", "");
                                    if (fiscStatus == "" || fiscStatus == "OK")
                                    {
                                        // Offline backups are fiscalized without printing.
                                        if (!offline)
                                        {
                                            PrinterSettings.PrintReceipt(inv);
                                        }
                                    }
                                }


                            }
                        }
                    }

                    // Any failure to delete or rename is ignored, so the file keeps its underscore
                    // and is processed again on the next scan.
                    try
                    {
                        if (backupText.Contains("BackupCheck"))
                        {
                            File.Delete(backupFile);
                        }
                        else
                        {
                            // Removing every underscore keeps the file out of the
                            // Name.Contains("_") filter on later scans.
                            File.Move(backupFile, backupFile.Replace("_", ""));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    //End code from remaining-script-fiscalization

                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the loop moves on to the next file.
                    App.Log(ex.Message, "CheckForRoom", true);
                }
            }
        }


        /// <summary>
        /// Fills in the missing ROOM or PM table numbers on older order groups and saves once per
        /// group that changed.
        /// </summary>
        public static void AutoOrderStorno()
        {
            var fc = new FiscalContext();

            var today = DateTime.Now;
            // Rows whose ORG starts with today's six-digit yyMMdd prefix are excluded, so only
            // orders from earlier days are considered.
            var todayOrg = today.ToString("yyMMdd") ?? "";

            //Izbacio samo ROOM jer je kada nema dnevnog promet izbacivao da je ordered deleted
            var openOrders = fc.fiscRequests.Where(a => a.ORDERS == true && a.FIC != null && a.IND == "M" && a.ENUCODE != null && (a.TABLE_NUMBER == null || (a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM")) && a.ORG != null && !a.ORG.StartsWith(todayOrg) && (a.SUMMARY_REF == null || a.SUMMARY_REF == "NONE")).GroupBy(a => new { a.ORG, a.ORGJED, a.REV }).Select(g => new { ORG = g.FirstOrDefault().ORG, ORGJED = g.FirstOrDefault().ORGJED, REV = g.FirstOrDefault().REV, AMOUNT = g.Sum(x => x.AMOUNT) }).Where(y=> y.AMOUNT != default(int)).ToList().Select(b => new FiscalRequest() { ORG = b.ORG, ORGJED = b.ORGJED, REV = b.REV, AMOUNT = b.AMOUNT }).ToList();

            // openOrders holds fiscalized "M" order rows that are not on ROOM or PM tables and
            // have no summary or a "NONE" summary. They are grouped by ORG, ORGJED and REV, and a
            // group is kept only if its AMOUNT sum is nonzero. For example, +50 and -50 sum to 0,
            // and that group is dropped.
            foreach (var order in openOrders)
            {
                #region Start code from Shared.FiscalizeRoomCharge
                // When another fiscalized row of the same group already has ROOM or PM, that table
                // number is copied onto every fiscalized row of the group.
                if (fc.fiscRequests.Any(a => a.ORG == order.ORG && a.ORGJED == order.ORGJED && a.REV == order.REV && a.IKOF != null && a.TABLE_NUMBER != null && (a.TABLE_NUMBER == "ROOM" || a.TABLE_NUMBER == "PM")))//Ako je napravljen racun na sobu vec u invoice registeru onda ucitavamo table number ovdje
                {
                    foreach (var request in fc.fiscRequests.Where(a => a.ORG == order.ORG && a.ORGJED == order.ORGJED && a.REV == order.REV && a.IKOF != null))
                    {
                        request.TABLE_NUMBER = fc.fiscRequests.Where(a => a.ORG == order.ORG && a.ORGJED == order.ORGJED && a.REV == order.REV && a.IKOF != null && a.TABLE_NUMBER != null && (a.TABLE_NUMBER == "ROOM" || a.TABLE_NUMBER == "PM")).FirstOrDefault().TABLE_NUMBER;
                    }
                    // Saves the copied table numbers for this group before the loop moves to the
                    // next order.
                    fc.SaveChanges();
                }
                #endregion End code from Shared.FiscalizeRoomCharge
            }
        } 
    }
}
