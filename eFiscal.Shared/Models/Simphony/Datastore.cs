using System;
using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models.Simphony
{
    /// <summary>Simphony's enterprise Datastore (<see cref="SimphonyServerContext"/>), from which a closed check is fiscalized again.</summary>
    public class Datastore
    {
        /// <summary>
        /// The check's invoice as the POS sends it: its menu items and tenders, with the check's id, number,
        /// revenue centre and the operator of the employee who closed it, made ready to send as
        /// <see cref="Micros.CreateInvoiceRequest"/> makes a POS invoice.
        /// </summary>
        public RegisterInvoiceRequest GetInvoiceFromDatastore(ChecksTrans check, string guid, int checkNo, int rvc, int emp)
        {
            List<DetailsTrans> lines;
            using (var db = new SimphonyServerContext())
            {
                lines = db.DetailsTrans.Where(a => a.GUID == guid).OrderBy(a => a.ID).ToList();
            }
            var employee = emp.ToString();
            var closed = check.CHECKCLOSE.Date;
            var op = App.operators.FirstOrDefault(a => a.SIFRA_SLUZBENIKA == employee && (a.VAZI_DO == null || a.VAZI_DO >= closed));
            var receipt = new RegisterInvoiceRequest
            {
                MICROS_ID = guid,
                MICROS_NO = checkNo,
                RevID = rvc.ToString(),
                Group = "",
                Operator = op != null ? op.IME_I_PREZIME : employee,
                Total = check.PAYMENT ?? 0,
                Invoice = new InvoiceType
                {
                    InvType = InvoiceTSType.INVOICE,
                    InvTypeSpecified = true,
                    TypeOfInv = InvoiceSType.CASH,
                    IsIssuerInVAT = App.inVAT,
                    OperatorCode = op?.KOD_OPERATORA,
                    Items = lines.Where(a => a.DETAILTYPE == DetailsTrans.MenuItem).Select(a => new InvoiceItemType
                    {
                        C = a.OBJECTNUMBER.ToString(),
                        N = a.NAME,
                        U = "kom",
                        Q = (double)(a.QUANTITY ?? 0),
                        UPA = a.PRICE ?? 0,
                        VR = a.VATRATE ?? 0
                    }).ToArray(),
                    PayMethods = lines.Where(a => a.DETAILTYPE == DetailsTrans.Tender).Select(a => new PayMethodType
                    {
                        Type = Enum.TryParse(a.PAYMENTTYPE, out PaymentMethodTypeSType type) ? type : PaymentMethodTypeSType.BANKNOTE,
                        Amt = a.TOTAL ?? 0
                    }).ToArray()
                }
            };
            return Micros.CreateInvoiceRequest(receipt, "M");
        }
    }
}
