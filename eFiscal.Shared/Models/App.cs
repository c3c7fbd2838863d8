/*
 * Holds the application's configuration in static fields. Set fills them from the settings rows of
 * the current ENU id, the fiscENU table and the operators table. Set depends on id: with
 * readConfig it first reads id and ADMIN from the exe's appSettings, otherwise id must already
 * hold the wanted value. Value reads only rows whose ENU equals id; rows stored under ENU 0 are
 * used just for the hotel code fallback. AddRows creates any missing default rows so that Value
 * finds each key, and Log appends to a monthly file under a lock.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The application's state: this ENU's settings rows (fiscSettings, loaded by <see cref="Set(bool)"/>), its
    /// fiscENU row and the exe's appSettings (ENU id, ADMIN).
    /// </summary>
    public static class App
    {
        /// <summary>Which POS/PMS integration this ENU runs.</summary>
        public enum AppType
        {
            /// <summary>
            /// Set parses the AppType setting by member name, case-sensitively.
            /// </summary>
            unknown, Autograf, B0, B1, BOSAPOS, ERP, EmarksPay, FILE, LOCALFILE, MB, Micros, MicrosFiscalPrinter, Niss,
            Opera, OPERATablet, Opera5, OSCAR, POS, PRINTANDBASIC, PRINTANDBASICINVOICEONLY, PoePDV, RESTAPI, SPAREFILE,
            STANDALONE, Simphony, Spareceipts, Std, TEA, Tremol, bookingmest, mOPERA_FCDC, mOPERA_FCDC_TOPOL, microsZimmer,
            postec, recepcija, sol, spasoft, sxtourist, tis, winequipment
        }

        /// <summary>Whether checks of a kind (room charge, PM) are fiscalized.</summary>
        public enum Fiscalization { NO, YES }

        /// <summary>Settings rows every ENU has (TYPE, KEY, default VALUE); the code reads them without a null check.</summary>
        private static readonly string[,] defaults =
        {
            { "ENU", "Company", "" }, { "ENU", "Town", "" }, { "ENU", "Address", "" }, { "ENU", "IssuerTIN", "" },
            { "ENU", "BusinessUnitCode", "" }, { "ENU", "OperatorCode", "" }, { "ENU", "AppType", "unknown" },
            { "ENU", "InVAT", "True" }, { "ENU", "AutoDeposit", "False" }, { "ENU", "Deposit", "0" },
            { "ENU", "ListenerPort", "" }, { "ENU", "FileFolder", "" }, { "ENU", "HeaderLines", "" },
            { "ENU", "PrintCopies", "" }, { "ENU", "Errors", "" }, { "ENU", "Logging", "False" }, { "ENU", "Order", "" },
            { "ENU", "OlderThan48", "False" }, { "ENU", "Date", "0" }, { "ENU", "WrongAmounts", "False" },
            { "ENU", "FixAmount", "False" }, { "ENU", "MicrosDbConnection", "False" }, { "ENU", "SimphonyChecks", "False" },
            { "ENU", "RoomCharge", "NO" }, { "ENU", "PM", "NO" }, { "ENU", "License", "" },
            { "Objekat", "NameO", "" }, { "Objekat", "TownO", "" }, { "Objekat", "AddressO", "" }, { "Objekat", "LogoO", "" },
            { "Objekat", "HotelCode", "" },
            { "Stampaci", "PrinterType", "" }, { "Stampaci", "IPAdress", "" }, { "Stampaci", "TCPPort", "" },
            { "Stampaci", "ComPort", "" }, { "Stampaci", "BaudRate", "" }, { "Stampaci", "PaperWidth", "" },
            { "Stampaci", "Name", "" },
            { "OperatorsSummary", "Reports", "False" }
        };

        /// <summary>
        /// Serializes appends from concurrent Log calls, so that lines written from different
        /// threads don't collide on the same file.
        /// </summary>
        private static readonly object logLock = new object();

        /// <summary>
        /// The ENU whose settings Set reads; it is -1 when appSettings names no ENU or names one
        /// that is not an integer.
        /// </summary>
        public static int id;
        /// <summary>
        /// The fiscENU CODE of this ENU; Set marks the ENU as registered when this is non-empty.
        /// </summary>
        public static string code;
        public static string name;
        public static string host;
        public static bool admin;
        public static bool registered;
        public static AppType appType;
        public static string PIB;
        public static string BUC;
        public static string company;
        public static string town;
        public static string companyAddress;
        public static string defaultOperator;
        public static string objectName;
        public static string objectTown;
        public static string objectAddress;
        /// <summary>
        /// Stored without any "*" suffix. When it is null or empty, StornoChecks accepts requests
        /// of every hotel code.
        /// </summary>
        public static string hotelCode;
        public static string mealPlan;
        public static string headerLines = "";
        public static string listenerPort;
        public static string fileFolder;
        public static bool autoDeposit;
        public static decimal deposit;
        public static bool inVAT;
        public static bool logging;
        public static string order;
        public static bool olderThan48;
        public static int date;
        public static bool wrongAmounts;
        public static bool fixAmount;
        public static bool microsDbConnection;
        public static bool simphonyChecks;
        public static bool operatorsSummary;
        public static Fiscalization roomCharge;
        public static Fiscalization PM;
        /// <summary>The licence as stored in the License setting; null when there is none.</summary>
        public static string license;
        /// <summary>Copy printers' addresses, and "Copy" for a second receipt on the main printer.</summary>
        public static List<string> printCopies = new List<string>();
        /// <summary>ORG values of requests left out of printing and reports.</summary>
        public static List<string> errors = new List<string>();
        /// <summary>
        /// This ENU's rows plus the rows stored under ENU 0, as of the last Set.
        /// </summary>
        public static List<Setting> settings = new List<Setting>();
        public static List<ENU> enus = new List<ENU>();
        public static List<Operator> operators = new List<Operator>();
        /// <summary>
        /// Invariant culture, used by Set to parse Deposit and by StornoOrders to parse check
        /// numbers, independent of the machine's regional settings.
        /// </summary>
        public static CultureInfo ci = CultureInfo.InvariantCulture;
        /// <summary>
        /// A plain serializer that includes the program's own attributes. DeserializeRequest reads
        /// stored REQUEST values with it, while Common.ServiceSerializer is the one that leaves
        /// those attributes out.
        /// </summary>
        public static XmlSerializer serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));

        /// <summary>The ENU id of the exe's appSettings, or -1 when it has none (a meal-registration station).</summary>
        public static int getENUId()
        {
            var enu = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ENU"];
            int value;
            // A value that is not an integer, such as "abc", also gives -1.
            return enu != null && int.TryParse(enu.Value, out value) ? value : -1;
        }

        /// <summary>Whether this ENU has its code from the tax authority's TCR registration.</summary>
        public static bool enuRegistered()
        {
            using (var db = new FiscalContext(false, false))
            {
                // Queries the database on each call, unlike registered, which reflects the last
                // Set. Returns true only when this id's row has a non-empty CODE.
                return db.fiscENU.Any(a => a.ID == id && a.CODE != null && a.CODE != "");
            }
        }

        /// <summary>Adds the settings rows the ENU lacks, with their default values.</summary>
        public static void AddRows(int enuId)
        {
            using (var db = new FiscalContext(false, false))
            {
                // Existing (TYPE, KEY) pairs are loaded once and compared in memory with ordinal,
                // case-sensitive equality. A row stored as "enu"/"company" therefore does not
                // count as present.
                var have = db.fiscSettings.Where(a => a.ENU == enuId).Select(a => new { a.TYPE, a.KEY }).ToList();
                for (int i = 0; i < defaults.GetLength(0); i++)
                {
                    string type = defaults[i, 0], key = defaults[i, 1];
                    // Example: an ENU that has only the Company row gets the other 38 default
                    // rows, each with its default VALUE, and existing rows keep their values.
                    if (!have.Any(a => a.TYPE == type && a.KEY == key))
                        db.fiscSettings.Add(new Setting { TYPE = type, KEY = key, VALUE = defaults[i, 2], ENU = enuId });
                }
                db.SaveChanges();
            }
        }

        public static void AddSettings(string key, string value, string type, int enu)
        {
            using (var db = new FiscalContext(false, false))
            {
                // Adds the row as given, without looking for an existing one. If a (TYPE, KEY)
                // pair then exists twice for the ENU, Value returns whichever one FirstOrDefault
                // meets first.
                db.fiscSettings.Add(new Setting { KEY = key, VALUE = value, TYPE = type, ENU = enu });
                db.SaveChanges();
            }
        }

        /// <summary>Loads the state from the database; with <paramref name="readConfig"/> the ENU id and ADMIN
        /// come first from the exe's appSettings.</summary>
        public static void Set(bool readConfig = true)
        {
            // With readConfig false, id and admin keep whatever they hold, so a caller can set id
            // to load another ENU's settings.
            if (readConfig)
            {
                id = getENUId();
                var adminSetting = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ADMIN"];
                // ADMIN counts only when it reads True, in any letter case.
                admin = adminSetting != null && IsTrue(adminSetting.Value);
            }
            using (var db = new FiscalContext(false, false))
            {
                int enuId = id;
                // Rows of ENU 0 are loaded too, but Value filters on id, so they are read only for
                // the hotel code fallback below.
                settings = db.fiscSettings.Where(a => a.ENU == enuId || a.ENU == 0).ToList();
                enus = db.fiscENU.ToList();
                operators = db.fiscOperators.ToList();
            }
            // When there is no row for id (for example, id -1), code, name and host stay null and
            // registered is false.
            ENU enu = enus.FirstOrDefault(a => a.ID == id);
            code = enu?.CODE;
            name = enu?.DESCR;
            host = enu?.HOST;
            registered = !string.IsNullOrEmpty(code);

            company = Value("ENU", "Company");
            town = Value("ENU", "Town");
            companyAddress = Value("ENU", "Address");
            PIB = Value("ENU", "IssuerTIN");
            BUC = Value("ENU", "BusinessUnitCode");
            defaultOperator = Value("ENU", "OperatorCode");
            AppType type;
            // Enum.TryParse also accepts numbers: "3" gives B1, the fourth member. A text that is
            // neither a member name nor a number gives unknown.
            appType = Enum.TryParse(Value("ENU", "AppType"), out type) ? type : AppType.unknown;
            inVAT = IsTrue(Value("ENU", "InVAT"));
            autoDeposit = IsTrue(Value("ENU", "AutoDeposit"));
            decimal amount;
            // Parsed with the invariant culture: "250.5" gives 250.5, and an unparsable or missing
            // value gives 0.
            deposit = decimal.TryParse(Value("ENU", "Deposit"), NumberStyles.Number, ci, out amount) ? amount : 0;
            listenerPort = Value("ENU", "ListenerPort");
            fileFolder = Value("ENU", "FileFolder");
            // headerLines stays non-null even when the setting row is missing, unlike the other
            // string fields.
            headerLines = Value("ENU", "HeaderLines") ?? "";
            // Example: "Copy; PRN2,PRN3" gives Copy, PRN2 and PRN3.
            printCopies = List(Value("ENU", "PrintCopies"));
            errors = List(Value("ENU", "Errors"));
            logging = IsTrue(Value("ENU", "Logging"));
            order = Value("ENU", "Order");
            olderThan48 = IsTrue(Value("ENU", "OlderThan48"));
            int day;
            date = int.TryParse(Value("ENU", "Date"), out day) ? day : 0;
            wrongAmounts = IsTrue(Value("ENU", "WrongAmounts"));
            fixAmount = IsTrue(Value("ENU", "FixAmount"));
            microsDbConnection = IsTrue(Value("ENU", "MicrosDbConnection"));
            simphonyChecks = IsTrue(Value("ENU", "SimphonyChecks"));
            // Only the exact text YES turns it on; "yes" or "Y" count as NO.
            roomCharge = Value("ENU", "RoomCharge") == "YES" ? Fiscalization.YES : Fiscalization.NO;
            PM = Value("ENU", "PM") == "YES" ? Fiscalization.YES : Fiscalization.NO;
            string licence = Value("ENU", "License");
            license = string.IsNullOrEmpty(licence) ? null : licence;
            operatorsSummary = IsTrue(Value("OperatorsSummary", "Reports"));

            objectName = Value("Objekat", "NameO");
            objectTown = Value("Objekat", "TownO");
            objectAddress = Value("Objekat", "AddressO");
            // The hotel code is this ENU's, else the one stored for every ENU (ENU 0); "CODE*3" / "CODE*4"
            // also carry the meal plan.
            string hotel = Value("Objekat", "HotelCode");
            // Falls back to the ENU 0 row only when this ENU's own HotelCode is null or empty.
            if (string.IsNullOrEmpty(hotel))
                hotel = settings.FirstOrDefault(a => a.TYPE == "Objekat" && a.KEY == "HotelCode" && a.ENU == 0)?.VALUE;
            if (hotel != null && hotel.Contains("*"))
            {
                // Example: "HOT1*3" gives mealPlan 3 and hotelCode HOT1, while "HOT1*x" gives
                // mealPlan 4. The code is cut at the first "*", but the plan is tested at the end
                // of the string.
                mealPlan = hotel.EndsWith("*3") ? "3" : "4";
                hotel = hotel.Substring(0, hotel.IndexOf('*'));
            }
            hotelCode = hotel;
        }

        /// <summary>Appends a line to this month's log file in the working folder ("{year}{month}LOG.txt").
        /// Written when logging is on, or always with <paramref name="debug_specific"/>.</summary>
        public static void Log(string msg, string tag = "", bool debug_specific = false)
        {
            // StornoOrders and CheckCorrection pass debug_specific true, so their failures are
            // written even when logging is off.
            if (!logging && !debug_specific)
                return;
            lock (logLock)
            {
                // The path is relative, so the file lands in the current working folder. The month
                // is not zero-padded: month 5 writes {year}5LOG.txt and month 12 writes
                // {year}12LOG.txt. Each line ends with a space and \n, whatever the platform's
                // newline.
                File.AppendAllText($"{DateTime.Now.Year}{DateTime.Now.Month}LOG.txt",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + (string.IsNullOrEmpty(tag) ? "" : tag + ": ") + msg + " \n");
            }
        }

        private static string Value(string type, string key)
        {
            // Null when this ENU has no row for the pair; rows of other ENUs, ENU 0 included, are
            // never returned.
            return settings.FirstOrDefault(a => a.TYPE == type && a.KEY == key && a.ENU == id)?.VALUE;
        }

        private static bool IsTrue(string value)
        {
            // Null, "1" and "yes" all give false.
            return string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
        }

        private static List<string> List(string value)
        {
            // Null gives an empty list. A whitespace-only entry survives the split and becomes "",
            // so "a, ,b" gives a, "" and b.
            return (value ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToList();
        }
    }
}
