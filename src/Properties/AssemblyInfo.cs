using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("eFiscalTray.Tests")]
