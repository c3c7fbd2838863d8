namespace eFiscal.Shared.Fiscal
{
    /// <summary>Result of a call to the tax service: Success, or the error text (Error is "" on success).</summary>
    public class Response
    {
        public bool Success { get; set; }
        public string Error { get; set; } = "";
    }
}
