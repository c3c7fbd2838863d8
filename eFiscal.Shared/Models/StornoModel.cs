namespace eFiscal.Shared.Models
{
    /// <summary>
    /// A bill to be voided: <see cref="toBeVoided"/> is its number (or IIC), <see cref="checkNo"/>
    /// the POS check number, -1 for any.
    /// </summary>
    public class StornoModel
    {
        public string toBeVoided { get; set; }
        public int checkNo { get; set; } = -1;

        /// <summary>
        /// One line of a storno list file: "toBeVoided[,checkNo]".
        /// </summary>
        public static StornoModel ReadLines(string line)
        {
            var parts = line.Split(',');
            var model = new StornoModel { toBeVoided = parts[0].Trim() };
            if (parts.Length > 1 && int.TryParse(parts[1].Trim(), out int no))
            {
                model.checkNo = no;
            }
            return model;
        }
    }
}
