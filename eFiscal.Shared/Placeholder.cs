namespace eFiscal.Shared { }
