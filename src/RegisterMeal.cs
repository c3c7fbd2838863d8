/*
 * Runs a meal counter with an on-screen keypad. A shift is opened for breakfast, lunch or dinner,
 * the expected guests for that meal are loaded from a meal-plan view, and each meal served is
 * stored as a row in the fiscMisc set. ReloadGuests builds the guest list, writes the day's
 * expected total as a TYPE "E" record, saves a JSON snapshot and subtracts the TYPE "U" records
 * already registered today, so that guests holds what each room may still eat. The keypad writes
 * into whichever text box last took focus, and any non-zero count in the meal box saves a
 * registration at once. The period string drives the queries, the records (PLACEHOLDER1) and the
 * file names, and tabs other than the shift tab stay locked until StartShift sets shiftOpened.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Models;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;

namespace eFiscalTray
{
    public partial class RegisterMeal : Form
    {
        /// <summary>
        /// Holds the TabIndex of the text box the keypad writes into. TextFieldFocusChanged sets
        /// it, and PromijenjenTab resets it to 0, which is txtSoba's TabIndex; txtObrok is 1 and
        /// the two packet boxes are 202 and 203.
        /// </summary>
        int focused;
        /// <summary>
        /// Expected number of meals for the period, summed over the raw query rows before grouping.
        /// It stays -1 until ReloadGuests first finishes and is shown as the second number of the
        /// "X od Y." counter.
        /// </summary>
        int totalAmountOfMeals = -1;
        /// <summary>
        /// Set by UpdateRegisteredInfo to the sum of ADULTS over periodGuests.
        /// </summary>
        int usedMeals = 0;
        /// <summary>
        /// Holds "Dorucak", "Rucak", "Vecera" or an empty string. It picks the query in
        /// ReloadGuests, is stored in PLACEHOLDER1 of every record written and is part of the JSON
        /// file name, so all of these must use the same spelling.
        /// </summary>
        string period = "";
        /// <summary>
        /// Gates every tab except the shift tab through PromijenjenTab; StartShift sets it and
        /// EndShift clears it.
        /// </summary>
        bool shiftOpened = false;
        /// <summary>
        /// Expected guests grouped by room and name, with ADULTS reduced by each meal already
        /// registered. Entries that reach zero are dropped, so the list also tells which rooms may
        /// still eat.
        /// </summary>
        List<MealPlan> guests = new List<MealPlan>();
        /// <summary>
        /// Today's TYPE "U" records for this period, hotel and meal type. Each successful save
        /// appends to it, and it is rebound to the registered grid.
        /// </summary>
        List<FiscalMisc> periodGuests = new List<FiscalMisc>();
        /// <summary>
        /// Keypad targets, looked up by TabIndex against focused, so every box in this list needs a
        /// distinct TabIndex.
        /// </summary>
        List<TextBox> textFields = new List<TextBox>();
        /// <summary>
        /// Result of the latest room search in SobaEdited. It is the room grid's data source, so a
        /// row index in dgvGuestsInRoom is also an index into this list.
        /// </summary>
        List<MealPlan> filtered = new List<MealPlan>();
        /// <summary>
        /// Wires the keypad boxes, colours the room box as active, picks the period from the clock
        /// and loads guests for it. All of this happens before any shift is open, so the
        /// expected-total record is written as soon as the form is created.
        /// </summary>
        public RegisterMeal()
        {
            InitializeComponent();
            textFields.Add(txtSoba);
            textFields.Add(txtObrok);
            textFields.Add(txtLunchPackets);
            textFields.Add(txtPersonalMeals);
            lblShiftNotOpen.Visible = true;
            lblShiftInfo.Visible = false;
            this.txtSoba.GotFocus += TxtSoba_GotFocus;
            this.txtObrok.GotFocus += TxtObrok_GotFocus;
            txtSoba.Focus();
            txtSoba.BackColor = Color.LightGreen;
            txtObrok.BackColor = Color.IndianRed;
            // Drops the designer binding, so the grid shows nothing until ReloadGuests binds
            // periodGuests.
            dgvRegisteredGuests.DataSource = null;
            var now = DateTime.Now;
            var currentDate = now.Date;
            var currentTime = DateTime.Now;
            // Hour 0–10 selects breakfast, 11–15 lunch and 16–23 dinner. At 14:30, for example,
            // the hour is 14, so index 1 and "Rucak" are chosen. StartShift later reads this combo
            // index, so the meal that matches the clock is preselected.
            if (currentTime.Hour >= 00 && currentTime.Hour <= 10)
            {
                cmbPeriod.SelectedIndex = 0;
                period = "Dorucak";
            }
            else if (currentTime.Hour >= 11 && currentTime.Hour <= 15)
            {
                cmbPeriod.SelectedIndex = 1;
                period = "Rucak";
            }
            else if (currentTime.Hour >= 16 && currentTime.Hour <= 23)
            {
                cmbPeriod.SelectedIndex = 2;
                period = "Vecera";
            }
            else
                period = "";
            ReloadGuests();
        }

        /// <summary>
        /// Focus colouring: the box that will receive keypad input turns light green and the other
        /// box turns red. TxtSoba_GotFocus does the reverse.
        /// </summary>
        private void TxtObrok_GotFocus(object sender, EventArgs e)
        {
            txtObrok.BackColor = Color.LightGreen;
            txtSoba.BackColor = Color.IndianRed;
        }

        private void TxtSoba_GotFocus(object sender, EventArgs e)
        {
            txtObrok.BackColor = Color.IndianRed;
            txtSoba.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Builds Oracle parameters for the placeholders that appear in the query text.
        /// ":hotelCode2" is tested first because ":hotelCode" is a substring of it; testing the
        /// shorter name first would return one parameter for a query that needs two. Both
        /// parameters carry the same value, and a null hotel code is sent as DBNull.
        /// </summary>
        private object[] HotelCodeParameters(string query)
        {
            object hotelCode = App.hotelCode ?? (object)DBNull.Value;
            if (query.Contains(":hotelCode2"))
                return new object[] { new OracleParameter("hotelCode", hotelCode), new OracleParameter("hotelCode2", hotelCode) };
            if (query.Contains(":hotelCode"))
                return new object[] { new OracleParameter("hotelCode", hotelCode) };
            return new object[0];
        }

        /// <summary>
        /// Rebuilds everything the registration screen works from: the expected guests, the stored
        /// expected total, the JSON snapshot, the expected-guests grid, today's registered meals
        /// and the counter. It opens its own context on each call, so the refresh button and
        /// StartShift can call it at any time.
        /// </summary>
        private void ReloadGuests()
        {
            FiscalContext fc = new FiscalContext(false, false);

            string query;
            var now = DateTime.Now;
            var currentDate = now.Date;
            var currentTime = DateTime.Now;
            query = "";
            // Each period has three query shapes chosen by hotel code. One code splits rows by
            // reservation-type prefix according to App.mealPlan. One code also takes rows of a
            // second resort and appends "LUX" to their room numbers, which needs the second
            // parameter. Every other code filters on its own resort only. An empty period matches
            // no case and leaves the query empty.
            switch (period)
            {
                // For breakfast, every variant keeps only reservations whose arrival date is not
                // today. Dates are compared as YYYYMMDD strings, so the time of day is ignored.
                case "Dorucak":
                    // For DRASARO the reservation type prefix splits the guests: mealPlan "3"
                    // takes "S/" types, any other value takes "L/" or "P/" types.
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD') and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD') and (tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD')";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where (resort=:hotelCode2 or resort = 'QUASANIX') and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD')";
                    break;
                // Lunch keeps rows whose mealplan is null, FB or AI and that meet one of three
                // conditions. The guest arrives today with startni_obrok other than VECERA, is
                // between the arrival and departure days, or departs today with startni_obrok
                // VECERA. A guest who arrived yesterday and leaves tomorrow matches the middle
                // case. A null startni_obrok fails both day-specific tests in SQL.
                case "Rucak":
                    // Same reservation-type split as for breakfast: mealPlan "3" takes "S/" types
                    // and any other value takes "L/" or "P/" types.
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and ((TO_CHAR(arrival, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok != 'VECERA') OR(TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(arrival, 'YYYYMMDD') AND TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(departure, 'YYYYMMDD')) OR(TO_CHAR(departure, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok = 'VECERA')) and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and ((TO_CHAR(arrival, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok != 'VECERA') OR(TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(arrival, 'YYYYMMDD') AND TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(departure, 'YYYYMMDD')) OR(TO_CHAR(departure, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok = 'VECERA')) and(tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and ((TO_CHAR(arrival, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok != 'VECERA') OR(TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(arrival, 'YYYYMMDD') AND TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(departure, 'YYYYMMDD')) OR(TO_CHAR(departure, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok = 'VECERA'))";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where (resort=:hotelCode2 or resort='QUASANIX') and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and ((TO_CHAR(arrival, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok != 'VECERA') OR(TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(arrival, 'YYYYMMDD') AND TO_CHAR(SYSDATE, 'YYYYMMDD') != TO_CHAR(departure, 'YYYYMMDD')) OR(TO_CHAR(departure, 'YYYYMMDD') = TO_CHAR(SYSDATE, 'YYYYMMDD') AND startni_obrok = 'VECERA'))";
                    break;
                // Dinner keeps rows with a null mealplan, or with a mealplan other than BB whose
                // departure date is not today. A non-BB guest who leaves today is therefore not
                // expected for dinner.
                case "Vecera":
                    // Same reservation-type split as for the other two periods.
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or (mealplan != 'BB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD'))) and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or (mealplan != 'BB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD'))) and (tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where resort=:hotelCode and (mealplan is null or (mealplan != 'BB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')))";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan, startni_obrok from meal_plan_novi where (resort=:hotelCode2 or resort='QUASANIX') and (mealplan is null or (mealplan != 'BB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')))";
                    break;
            }

            // Clears the unbound expected grid before refilling it. RefreshExpectedGuests only
            // adds rows, so a reload without this step would duplicate them.
            dgvMeals.Rows.Clear();

            // Raw rows, one per reservation line. Several rows may share a room and guest name;
            // they are merged further down.
            guests = fc.Database.SqlQuery<MealPlan>(query, HotelCodeParameters(query)).ToList();

            // "*" matches records with any PLACEHOLDER3 value. Only an App.mealPlan of "3" or "4"
            // narrows the record queries to that exact value; any other setting behaves like "*".
            string mealType = "*";
            if (App.mealPlan != null && App.mealPlan != "")
            {
                if (App.mealPlan == "3" || App.mealPlan == "4")
                {
                    mealType = App.mealPlan;
                }
            }
            // Keeps one TYPE "E" record per day, period, hotel and meal type. If the record
            // exists, its ADULTS is overwritten with the current expected total; otherwise a new
            // record is inserted. The total sums ADULTS + CH1218 + CH_212 per raw row, so rows
            // (2,1,0) and (1,0,2) give 6. A row with any of the three fields null adds null, which
            // Sum skips.
            if (fc.fiscMisc.Any(a => a.TYPE == "E" && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.ROOMNO == App.hotelCode && a.PLACEHOLDER1 == period && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType))))
            {
                var dbMeal = fc.fiscMisc.Where(a => a.TYPE == "E" && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.ROOMNO == App.hotelCode && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.PLACEHOLDER1 == period).FirstOrDefault();
                dbMeal.ADULTS = guests.Sum(a=> a.ADULTS + a.CH1218 + a.CH_212);
                fc.SaveChanges();
            }
            else
            {
                // The new record stores the hotel code in both ROOMNO and PLACEHOLDER2 and the
                // period in PLACEHOLDER1. The existence check above matches on ROOMNO, while the
                // TYPE "U" query below matches on PLACEHOLDER2.
                FiscalMisc meal = new FiscalMisc();
                meal.TYPE = "E";
                meal.DATUM = DateTime.Now;
                meal.ROOMNO = App.hotelCode;
                meal.ADULTS = guests.Sum(a => a.ADULTS + a.CH1218 + a.CH_212);
                meal.PLACEHOLDER1 = period;
                if (mealType != "*")
                {
                    meal.PLACEHOLDER3 = mealType;
                }
                meal.PLACEHOLDER2 = App.hotelCode;
                fc.fiscMisc.Add(meal);
                fc.SaveChanges();
            }
            // Sorting before grouping puts the grouped list, and both grids, in room-number order,
            // compared as strings, so "1010" comes before "102". GroupBy keeps groups in the order
            // their first row appears.
            guests = guests.OrderBy(a => a.ROOM_NO).ToList();
            // Computed from the ungrouped rows. Two rows with the same room and name both count
            // here, although only the first survives the grouping below.
            totalAmountOfMeals = guests.Sum(a => a.ADULTS + a.CH1218 + a.CH_212) ?? 0;
            // Merges rows by room and guest name and keeps only the first row's values. CH1218 is
            // folded into ADULTS and set to 0, so later code only has to adjust ADULTS. A first
            // row with ADULTS 2, CH1218 1 and CH_212 1 becomes ADULTS 3 and CH_212 1. The group
            // key uses the untrimmed room number, while the result stores the trimmed one.
            guests = guests.GroupBy(l => new { l.ROOM_NO, l.GUEST_NAME }).Select(cl => new MealPlan
            {
                RESORT = cl.First().RESORT, 
                CONFIRMATION_NO = cl.First().CONFIRMATION_NO,
                ARRIVAL = cl.First().ARRIVAL,
                ROOM_NO = cl.First().ROOM_NO.Trim(),
                DEPARTURE = cl.First().DEPARTURE,
                GUEST_NAME = cl.First().GUEST_NAME,
                ADULTS = cl.First().ADULTS + cl.First().CH1218,
                CH_212 = cl.First().CH_212,
                CH1218 = 0
            }).ToList();

            // The snapshot and the expected grid are taken here, before registered meals are
            // subtracted, so both show the full expected counts rather than what remains.
            SaveMeals(guests, period);
            RefreshExpectedGuests();

            // Loads today's TYPE "U" records for this period, hotel and meal type. These are the
            // meals already registered, including manual entries, lunch packets and personal
            // meals.
            if (fc.fiscMisc.Any(a => a.PLACEHOLDER1 == period && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.PLACEHOLDER2 == App.hotelCode && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.TYPE == "U"))
            {
                periodGuests = fc.fiscMisc.Where(a => a.PLACEHOLDER1 == period && a.PLACEHOLDER2 == App.hotelCode && DbFunctions.TruncateTime(a.DATUM) == currentDate && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.TYPE == "U").ToList();
            }
            else
            {
                periodGuests = new List<FiscalMisc>();
            }

            guests.Where(a => periodGuests.Select(b => b.ROOMNO).Contains(a.ROOM_NO) || a.ROOM_NO == "Manual").ToList();

            // Subtracts each registered room meal from the first guest with that room number,
            // using ADULTS + KIDS1318 + KIDS312 of the record. This form always writes both kid
            // fields as zero. A guest with ADULTS 3 and records of 1 and 2 ends at 0. Records
            // marked "Manual" or with no room are skipped.
            foreach (FiscalMisc guest in periodGuests.Where(a=>a.ROOMNO != null && a.ROOMNO != "Manual"))
            {
                var roomGuest = guests.Where(a => a.ROOM_NO == guest.ROOMNO).FirstOrDefault();
                if (roomGuest != null)
                {
                    roomGuest.ADULTS = roomGuest.ADULTS - (int) ((guest.ADULTS + guest.KIDS1318 + guest.KIDS312));
                }
            }

            // Drops guests with nothing left, as well as rows whose sum is null. From here on,
            // guests lists only rooms that can still register.
            guests = guests.Where(a => a.ADULTS + a.CH1218 + a.CH_212 > 0).ToList();

            // Setting null first makes the grid rebind even when the same list instance is
            // assigned again. The save handlers rely on this after they call periodGuests.Add.
            dgvRegisteredGuests.DataSource = null;
            dgvRegisteredGuests.DataSource = periodGuests;

            // Refreshes the counter from the new periodGuests and totalAmountOfMeals.
            UpdateRegisteredInfo();
        }

        /// <summary>
        /// Runs the same pipeline as ReloadGuests with three differences. It reads meal_plan_test
        /// without startni_obrok, its lunch and dinner filters are simpler, and before totalling it
        /// merges guests from today's JSON snapshot whose confirmation number the fresh query no
        /// longer returns.
        /// </summary>
        private void ReloadGuestsOld()
        {
            FiscalContext fc = new FiscalContext(false, false);
            string query;
            var now = DateTime.Now;
            var currentDate = now.Date;
            var currentTime = DateTime.Now;
            query = "";
            switch (period)
            {
                case "Dorucak":
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD') and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD') and (tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no , departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD')";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where (resort=:hotelCode2 or resort = 'QUASANIX') and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(arrival, 'YYYYMMDD')";
                    break;
                // Lunch here keeps rows whose mealplan is null, FB or AI and whose departure date
                // is not today; there is no arrival-day rule.
                case "Rucak":
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD') and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD') and (tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where (resort=:hotelCode2 or resort='QUASANIX') and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or mealplan is null) and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')";
                    break;
                // Dinner keeps null, FB and AI rows, plus HB rows that do not depart today. Any
                // other mealplan value is left out.
                case "Vecera":
                    if (App.hotelCode == "DRASARO")
                    {
                        if (App.mealPlan == "3")
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or (mealplan = 'HB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD'))) and tip like 'S/%'";
                        else
                            query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or (mealplan = 'HB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD'))) and (tip like 'L/%' or tip like 'P/%')";
                    }
                    else if (App.hotelCode != "LANTETOR")
                        query = "select resort, confirmation_no, resv_status, arrival, nights, room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where resort=:hotelCode and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or (mealplan = 'HB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')))";
                    else
                        query = "select resort, confirmation_no, resv_status, arrival, nights, case resort when :hotelCode then room_no else room_no || 'LUX' end as room_no, departure, guest_name, adults, ch_02, ch_212, ch1218, mealplan from meal_plan_test where (resort=:hotelCode2 or resort='QUASANIX') and (mealplan is null or mealplan = 'FB' or mealplan = 'AI' or (mealplan = 'HB' and TO_CHAR(SYSDATE, 'YYYYMMDD')!=to_char(departure, 'YYYYMMDD')))";
                    break;
            }

            dgvMeals.Rows.Clear();

            // The parameters come from the same helper, so its ":hotelCode2" check covers these
            // queries as well.
            guests = fc.Database.SqlQuery<MealPlan>(query, HotelCodeParameters(query)).ToList();
            // Reads the snapshot that SaveMeals wrote for this day and period. Any failure, such
            // as a missing file on the first load of the day, is swallowed, and the fresh rows are
            // used alone.
            try
            {
                var path = "Meals/";
                // Keeps only saved guests whose confirmation number is absent from the fresh rows,
                // so a reservation present in both is counted once. The saved entries are already
                // grouped, with CH1218 at 0.
                var savedGuests = JsonConvert.DeserializeObject<List<MealPlan>>(File.ReadAllText(path + DateTime.Now.Date.ToString("yyyyMMdd") + period + ".txt")).Where(a=> !guests.Select(b=>b.CONFIRMATION_NO).Contains(a.CONFIRMATION_NO)).ToList();
                foreach (MealPlan newGuest in savedGuests)
                {
                    guests.Add(newGuest);
                }
            }
            catch (Exception ex)
            {

            }
            string mealType = "*";
            if (App.mealPlan != null && App.mealPlan != "")
            {
                if (App.mealPlan == "3" || App.mealPlan == "4")
                {
                    mealType = App.mealPlan;
                }
            }
            // Same expected-total record as in ReloadGuests, but here the sum also includes guests
            // merged from the snapshot.
            if (fc.fiscMisc.Any(a => a.TYPE == "E" && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.ROOMNO == App.hotelCode && a.PLACEHOLDER1 == period && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType))))
            {
                var dbMeal = fc.fiscMisc.Where(a => a.TYPE == "E" && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.ROOMNO == App.hotelCode && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.PLACEHOLDER1 == period).FirstOrDefault();
                dbMeal.ADULTS = guests.Sum(a => a.ADULTS + a.CH1218 + a.CH_212);
                fc.SaveChanges();
            }
            else
            {
                FiscalMisc meal = new FiscalMisc();
                meal.TYPE = "E";
                meal.DATUM = DateTime.Now;
                meal.ROOMNO = App.hotelCode;
                meal.ADULTS = guests.Sum(a => a.ADULTS + a.CH1218 + a.CH_212);
                meal.PLACEHOLDER1 = period;
                if (mealType != "*")
                {
                    meal.PLACEHOLDER3 = mealType;
                }
                meal.PLACEHOLDER2 = App.hotelCode;
                fc.fiscMisc.Add(meal);
                fc.SaveChanges();
            }
            guests = guests.OrderBy(a => a.ROOM_NO).ToList();
            totalAmountOfMeals = guests.Sum(a => a.ADULTS + a.CH1218 + a.CH_212) ?? 0;
            guests = guests.GroupBy(l => new { l.ROOM_NO, l.GUEST_NAME }).Select(cl => new MealPlan
            {
                RESORT = cl.First().RESORT,
                CONFIRMATION_NO = cl.First().CONFIRMATION_NO,
                ARRIVAL = cl.First().ARRIVAL,
                ROOM_NO = cl.First().ROOM_NO.Trim(),
                DEPARTURE = cl.First().DEPARTURE,
                GUEST_NAME = cl.First().GUEST_NAME,
                ADULTS = cl.First().ADULTS + cl.First().CH1218,
                CH_212 = cl.First().CH_212,
                CH1218 = 0
            }).ToList();

            // Overwrites the snapshot with the merged and grouped list. Guests that the query
            // stopped returning therefore stay in the file for later loads the same day.
            SaveMeals(guests, period);
            RefreshExpectedGuests();

            if (fc.fiscMisc.Any(a => a.PLACEHOLDER1 == period && DbFunctions.TruncateTime(a.DATUM) == currentDate && a.PLACEHOLDER2 == App.hotelCode && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.TYPE == "U"))
            {
                periodGuests = fc.fiscMisc.Where(a => a.PLACEHOLDER1 == period && a.PLACEHOLDER2 == App.hotelCode && DbFunctions.TruncateTime(a.DATUM) == currentDate && (mealType == "*" || (mealType != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == mealType)) && a.TYPE == "U").ToList();
            }
            else
            {
                periodGuests = new List<FiscalMisc>();
            }

            guests.Where(a => periodGuests.Select(b => b.ROOMNO).Contains(a.ROOM_NO) || a.ROOM_NO == "Manual").ToList();

            // Same subtraction as in ReloadGuests; merged snapshot guests are reduced like the
            // others.
            foreach (FiscalMisc guest in periodGuests.Where(a => a.ROOMNO != null && a.ROOMNO != "Manual"))
            {
                var roomGuest = guests.Where(a => a.ROOM_NO == guest.ROOMNO).FirstOrDefault();
                if (roomGuest != null)
                {
                    roomGuest.ADULTS = roomGuest.ADULTS - (int)(guest.ADULTS + guest.KIDS1318 + guest.KIDS312);
                }
            }

            guests = guests.Where(a => a.ADULTS + a.CH1218 + a.CH_212 > 0).ToList();

            dgvRegisteredGuests.DataSource = null;
            dgvRegisteredGuests.DataSource = periodGuests;

            UpdateRegisteredInfo();
        }

        /// <summary>
        /// Writes the list as JSON to a file under Meals/ named with the day as yyyyMMdd followed
        /// by the period and ".txt", for example yyyyMMddRucak.txt with the day's digits. The path
        /// is relative to the current directory, and the Meals folder must already exist. Deleting
        /// first makes AppendAllText create a new file instead of adding a second JSON array to the
        /// old one.
        /// </summary>
        private void SaveMeals(List<MealPlan> guests, string period)
        {
            var newJsonString = JsonConvert.SerializeObject(guests);
            var path = "Meals/";
            if (File.Exists(path + DateTime.Now.Date.ToString("yyyyMMdd") + period + ".txt"))
            {
                File.Delete(path + DateTime.Now.Date.ToString("yyyyMMdd") + period + ".txt");
            }
            File.AppendAllText(path + DateTime.Now.Date.ToString("yyyyMMdd") + period + ".txt", newJsonString);
        }

        /// <summary>
        /// Adds one row per guest to the unbound expected grid: room, name, period, ADULTS +
        /// CH1218, and CH_212. It does not clear the grid itself; ReloadGuests does that first.
        /// </summary>
        private void RefreshExpectedGuests()
        {
            var i = 0;
            foreach (var guest in guests)
            {
                int n = dgvMeals.Rows.Add(guest.RESORT == App.hotelCode ? guest.ROOM_NO : guest.ROOM_NO, guest.GUEST_NAME, period, guest.ADULTS + guest.CH1218, guest.CH_212);
                var row = dgvMeals.Rows[n];
                // A departure time with any nonzero hour, minute or second marks the row red; a
                // departure at exactly midnight leaves it uncoloured.
                if (guest.DEPARTURE.Value.Hour != 0 || guest.DEPARTURE.Value.Minute != 0 || guest.DEPARTURE.Value.Second != 0)
                    row.DefaultCellStyle.BackColor = Color.Red;
                i++;
            }
        }

        /// <summary>
        /// Shows registered against expected. The first number sums ADULTS over periodGuests, so
        /// manual, lunch-packet and personal-meal records count too. With records of 2 and 1 and an
        /// expected total of 6, the label reads "3 od 6.".
        /// </summary>
        private void UpdateRegisteredInfo()
        {
            lblRegisteredInfo.Text = string.Format("{0} od {1}.", periodGuests.Sum(a => a.ADULTS), totalAmountOfMeals);
            usedMeals = (int)periodGuests.Sum(a => a.ADULTS);
        }

        /// <summary>
        /// Opening a shift sets period from the combo, shows the period and date on both tabs,
        /// marks the shift open and reloads guests for that period. With no selection, the default
        /// branch leaves period empty but the shift still opens.
        /// </summary>
        private void StartShift(object sender, EventArgs e)
        {
            if (shiftOpened)
            {
                MessageBox.Show("Smjena je vec otvorena.");
                return;
            }
            switch (cmbPeriod.SelectedIndex)
            {
                case 0: period = "Dorucak";
                    lblShiftInfo.Text = "Doručak " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    lblShiftInfo.Visible = true;
                    lblShiftNotOpen.Visible = false;
                    lblShiftInfoRegistration.Text = period + " " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    break;
                case 1:
                    period = "Rucak";
                    lblShiftInfo.Text = "Ručak " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    lblShiftInfo.Visible = true;
                    lblShiftNotOpen.Visible = false;
                    lblShiftInfoRegistration.Text = period + " " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    break;
                case 2:
                    period = "Vecera";
                    lblShiftInfo.Text = "Večera " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    lblShiftInfo.Visible = true;
                    lblShiftNotOpen.Visible = false;
                    lblShiftInfoRegistration.Text = period + " " + DateTime.Now.Date.ToString("dd-MM-yyyy");
                    break;
                default:
                    period = "";
                    break;
            }
            // Must come before the tab switch below, because PromijenjenTab sends the user back to
            // the shift tab while shiftOpened is false.
            shiftOpened = true;
            ReloadGuests();
            Registracija.SelectedIndex = 1; //Uvijek otvara Obroci
            // Selecting the inner View tab and then Registration always leaves the registration
            // sub-tab active, whichever one was showing before.
            tabControl1.SelectedIndex = 1;
            tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Closing a shift only clears the flag, the labels and the period. guests and periodGuests
        /// keep their data until the next ReloadGuests, and meanwhile the tab handler blocks the
        /// other tabs.
        /// </summary>
        private void EndShift(object sender, EventArgs e)
        {
            if (!shiftOpened)
            {
                MessageBox.Show("Nema otvorene smjene.");
                return;
            }
            shiftOpened = false;
            lblShiftInfo.Visible = false;
            lblShiftNotOpen.Visible = true;
            period = "";
        }

        private void CloseRegistration(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clearing txtSoba fires SobaEdited, which empties the room grid. Clearing txtObrok fires
        /// txtObrok_TextChanged with an empty string, which changes nothing. Focus then returns to
        /// the room box.
        /// </summary>
        private void ClearFields()
        {
            txtLunchPackets.Text = "";
            txtObrok.Text = "";
            txtPersonalMeals.Text = "";
            txtSoba.Text = "";
            txtSoba.Focus();
        }

        /// <summary>
        /// Checks a requested count against the room's allowance. The allowance is expected ADULTS
        /// + CH1218 and CH_212 from guests, minus ADULTS and KIDS312 of every fiscMisc record for
        /// that room, period and day, of any TYPE or hotel. It returns "OK" when both fit;
        /// otherwise it shows a message box, writes the remaining counts to lblInfo and returns an
        /// empty string.
        /// </summary>
        private string MealsLeft(string roomNo, decimal adults, decimal kids)
        {
            FiscalContext fc = new FiscalContext(false, false);

            var now = DateTime.Now;
            var today = now.Date;

            decimal? mealsLeftAdults;
            decimal? mealsLeftKids;

            List<FiscalMisc> currentGuest = fc.fiscMisc.Where(a => a.ROOMNO == roomNo && a.PLACEHOLDER1 == period && DbFunctions.TruncateTime(a.DATUM) == today).ToList();
            mealsLeftAdults = guests.Where(a => a.ROOM_NO == roomNo).Sum(a => a.ADULTS + a.CH1218);
            decimal? registeredAdults = currentGuest.Sum(a => a.ADULTS);
            mealsLeftKids = guests.Where(a => a.ROOM_NO == roomNo).Sum(a => a.CH_212);
            decimal? registeredKids = currentGuest.Sum(a => a.KIDS312);
            // With an allowance of 3 adults and 2 already registered, a request for 2 compares 2
            // <= 1 and fails. A null on either side makes the comparison false, which also takes
            // the error branch.
            if (adults <= (mealsLeftAdults - registeredAdults) && kids <= (mealsLeftKids - registeredKids))
            {
                return "OK";
            }
            else
            {
                MessageBox.Show("Iznosi koje pokušavate unijeti nisu ispravni.\nMolimo provjerite.");
                lblInfo.Text = string.Format("Ovoj sobi je preostalo {0} jela za odrasle i {1} jelo za djecu.", mealsLeftAdults - currentGuest.Sum(a => a.ADULTS), mealsLeftKids - currentGuest.Sum(a => a.KIDS312));
                return "";
            }
        }

        /// <summary>
        /// Checks a count against what guests still holds for the room, and "Manual" always passes.
        /// Otherwise the first guest whose trimmed room number equals roomNo gives the remaining
        /// ADULTS + CH1218 + CH_212. With 3 remaining, a request for 2 returns "OK" and a request
        /// for 4 returns the remaining-meals message. The caller has already found a guest with the
        /// same predicate before calling this.
        /// </summary>
        private string MealsLeftProMaxUltra(string roomNo, decimal adults, decimal kids)
        {
            if(roomNo == "Manual")
            {
                return "OK";
            }
            MealPlan guest = guests.Where(a => a.ROOM_NO.Trim() == roomNo || roomNo == "Manual").FirstOrDefault();
            var mealsLeft = guest.ADULTS + guest.CH1218 + guest.CH_212;
            if (mealsLeft >= adults || roomNo == "Manual")
            {
                return "OK";
            }
            return string.Format("Ovoj sobi je preostalo {0} obroka.", mealsLeft);
        }

        /// <summary>
        /// Keypad buttons pass their caption ("0"–"9", "C" or "Del.") to EnterValue.
        /// </summary>
        private void ButtonPressed(object sender, EventArgs e)
        {
            EnterValue((sender as Button).Text);
        }

        /// <summary>
        /// Edits the text box whose TabIndex equals focused. "C" empties it, "Del." removes the
        /// last character if there is one, and any other caption is appended. Each edit fires that
        /// box's TextChanged, so a digit pressed into txtObrok triggers a save right away.
        /// </summary>
        private void EnterValue(string text)
        {
            switch (text)
            {
                case "C":
                    var tb_C = textFields.Where(a => a.TabIndex == focused).FirstOrDefault();
                    tb_C.Text = "";
                    break;
                case "Del.":
                    var tb_D = textFields.Where(a => a.TabIndex == focused).FirstOrDefault();
                    if (tb_D.Text != "")
                    {
                        tb_D.Text = tb_D.Text.Remove(tb_D.Text.Length - 1, 1);
                    }
                    break;
                default:
                    textFields.Where(a => a.TabIndex == focused).FirstOrDefault().Text += text;
                    break;
            }
        }

        /// <summary>
        /// Handles the outer tabs. While no shift is open, any tab but the shift tab shows a
        /// message and sends the user back. Setting SelectedIndex to 0 raises this event again with
        /// index 0, which passes. Entering the registration tab with an open shift points the
        /// keypad at the room box.
        /// </summary>
        private void PromijenjenTab(object sender, EventArgs e)
        {
            int tabIndex = (sender as TabControl).SelectedIndex;
            if (tabIndex != 0 && !shiftOpened)
            {
                MessageBox.Show("Molimo prvo otvorite smjenu.");
                (sender as TabControl).SelectedIndex = 0;
                return;
            }
            if (tabIndex == 1 && shiftOpened)
            {
                focused = 0;
            }
        }

        /// <summary>
        /// Bound to the Enter event of all four keypad boxes, so selecting a box points the keypad
        /// at it.
        /// </summary>
        private void TextFieldFocusChanged(object sender, EventArgs e)
        {
            focused = (sender as TextBox).TabIndex;
        }

        private void btnClearAll_Click(object sender, EventArgs e)
        {
            ClearFields();
        }

        private void btnStorno_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Filters guests by substring of the room number, so typing "1" lists both "101" and
        /// "210". No match, or an empty box, binds an empty list. txtObrok_TextChanged reads the
        /// grid's row count to tell whether the room has guests.
        /// </summary>
        private void SobaEdited(object sender, EventArgs e)
        {
            // Attaches the handler that tints rows by departure time.
            dgvGuestsInRoom.CellFormatting += this.dgvGuestsInRoom_CellFormatting;
            if ((sender as TextBox).Text != "")
            {
                string txt = txtSoba.Text;
                filtered = guests.Where(a => a.ROOM_NO.Contains(txt)).ToList();
                if (filtered.Any())
                {
                    dgvGuestsInRoom.DataSource = filtered;
                }
                else
                {
                    dgvGuestsInRoom.DataSource = new List<FiscalMisc>();
                }
            }
            else
            {
                dgvGuestsInRoom.DataSource = new List<FiscalMisc>();
            }
        }

        /// <summary>
        /// Tints a row when the hidden DEPARTURE cell has a nonzero hour or minute. Seconds are not
        /// checked here, unlike in the expected grid.
        /// </summary>
        void dgvGuestsInRoom_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                var celltime = (DateTime)dgvGuestsInRoom.Rows[e.RowIndex].Cells["DEPARTURE"].Value;
                if (celltime.Hour != 0 || celltime.Minute != 0)
                    e.CellStyle.BackColor = Color.PaleVioletRed;
            }
        }

        /// <summary>
        /// Saves a meal as soon as the count box holds something other than an empty string or "0".
        /// Either a room is entered and shows at least one matching row, or the room box is empty,
        /// which records a "Manual" meal. After a successful save, the room's remaining count
        /// drops, the counter updates and all fields clear.
        /// </summary>
        private void txtObrok_TextChanged(object sender, EventArgs e)
        {
            if ((sender as TextBox).Text != "" && (sender as TextBox).Text != "0")
            {
                // If a room is typed but has no matching rows, this block is skipped and the check
                // further down clears both boxes.
                if ((dgvGuestsInRoom.Rows.Count > 0 && txtSoba.Text != "") || txtSoba.Text == "")
                {
                    bool error = false;
                    FiscalMisc meal = new FiscalMisc();
                    // Tagging PLACEHOLDER3 with "3" or "4" lets a ReloadGuests run under the same
                    // setting find this record. Untagged records are only seen when the meal type
                    // is "*".
                    if (App.mealPlan != null && App.mealPlan != "")
                    {
                        if (App.mealPlan == "3" || App.mealPlan == "4")
                        {
                            meal.PLACEHOLDER3 = App.mealPlan;
                        }
                    }
                    if (txtSoba.Text != "")
                    {
                        meal.DATUM = DateTime.Now;
                        // As keypad input, this usually holds a single digit, because a successful
                        // save clears the box straight away.
                        meal.ADULTS = decimal.Parse(txtObrok.Text.Trim(), App.ci);
                        meal.ROOMNO = txtSoba.Text;
                        try
                        {
                            // The guest is matched on a trimmed room number equal to the full
                            // typed text, not on the substring used for the grid. Typing "10" with
                            // only "101" listed finds no guest, and the resulting exception is
                            // caught below and reported as a wrong room number.
                            meal.RESERVATION = guests.Where(a => a.ROOM_NO.Trim() == txtSoba.Text).FirstOrDefault().GUEST_NAME;
                        }
                        catch (Exception ex)
                        {
                            App.Log(ex.Message);
                            lblInfo.Text = "Molimo unesite tacan broj sobe.";
                            txtObrok.Text = "";
                            return;
                        }
                        meal.KIDS312 = decimal.Zero;
                        meal.KIDS1318 = decimal.Zero;
                        meal.PLACEHOLDER1 = period;
                        meal.PLACEHOLDER2 = App.hotelCode;
                        meal.TYPE = "U";
                    }
                    else
                    {
                        // Only ELVOVIO asks for confirmation before saving a meal without a room
                        // number.
                        if (App.hotelCode != "ELVOVIO")
                        {
                            meal.DATUM = DateTime.Now;
                            meal.ADULTS = decimal.Parse(txtObrok.Text.Trim(), App.ci);
                            // Manual meals are stored under room "Manual" with the label "All
                            // inclusive". They are never checked against, or subtracted from, a
                            // guest.
                            meal.ROOMNO = "Manual";
                            meal.RESERVATION = "All inclusive";
                            meal.KIDS312 = decimal.Zero;
                            meal.KIDS1318 = decimal.Zero;
                            meal.PLACEHOLDER1 = period;
                            meal.PLACEHOLDER2 = App.hotelCode;
                            meal.TYPE = "U";
                        }
                        else
                        {
                            var dialogResult = MessageBox.Show("Jeste li sigurni da želite upisati obrok bez broja sobe?", "Potvrda", MessageBoxButtons.YesNo);
                            if (dialogResult == DialogResult.Yes)
                            {
                                meal.DATUM = DateTime.Now;
                                meal.ADULTS = decimal.Parse(txtObrok.Text.Trim(), App.ci);
                                meal.ROOMNO = "Manual";
                                meal.RESERVATION = "All inclusive";
                                meal.KIDS312 = decimal.Zero;
                                meal.KIDS1318 = decimal.Zero;
                                meal.PLACEHOLDER1 = period;
                                meal.PLACEHOLDER2 = App.hotelCode;
                                meal.TYPE = "U";
                            }
                            else
                            {
                                lblInfo.Text = "Molimo unesite broj sobe.";
                                txtObrok.Text = "";
                                return;
                            }
                        }
                    }
                    // Up to five attempts share one context. A successful SaveChanges sets iter to
                    // 10 to end the loop. Each exception is logged and retried, and the fifth
                    // failure shows a message and leaves without clearing the fields.
                    var iter = 0;
                    FiscalContext fc = new FiscalContext(false, false);
                    while (iter < 5)
                    {
                        try
                        {
                            string message = MealsLeftProMaxUltra(meal.ROOMNO, meal.ADULTS.Value, meal.KIDS312.Value);
                            // error is set before returning, so the finally block below, which
                            // also runs on this return, skips the success updates.
                            if (message != "OK")
                            {
                                lblInfo.Text = message;
                                lblInfo.Visible = true;
                                error = true;
                                return;
                            }
                            fc.fiscMisc.Add(meal);
                            fc.SaveChanges();
                            iter = 10;
                        }
                        catch (Exception ex)
                        {
                            App.Log("Meal registration: " + ex.Message);
                            error = true;
                            iter++;
                            if (iter == 5)
                            {
                                MessageBox.Show("Neuspješno sačuvano jelo.\nMolimo pokušajte ponovo.");
                                return;
                            }
                        }
                        finally
                        {
                            // Runs after every attempt, but only a clean attempt updates the
                            // in-memory state. error is reset at the end so the next attempt
                            // starts clean.
                            if (!error)
                            {
                                iter = 10;
                                periodGuests.Add(meal);

                                dgvRegisteredGuests.DataSource = null;
                                dgvRegisteredGuests.DataSource = periodGuests;
                                if (meal.ROOMNO != "Manual")
                                {
                                    var guest = guests.Where(a => a.ROOM_NO.Trim() == meal.ROOMNO).FirstOrDefault();
                                    // Takes the count off ADULTS only, while the limit check
                                    // counted ADULTS + CH1218 + CH_212. With ADULTS 3 and CH_212
                                    // 1, a meal of 2 leaves ADULTS 1 and a total of 2, so the
                                    // guest stays. A meal of 4 leaves -1 + 1 = 0, and the guest is
                                    // removed.
                                    guest.ADULTS = guest.ADULTS - (int) meal.ADULTS;
                                    if (guest.ADULTS + guest.CH1218 + guest.CH_212 == 0)
                                    {
                                        guests.Remove(guest);
                                    }
                                }

                                UpdateRegisteredInfo();
                            }
                            error = false;
                        }
                    }
                    // Reached only after a successful save, because every failure path returns
                    // earlier.
                    lblInfo.Text = "Uspješno sačuvano jelo.";
                    ClearFields();
                    return;
                }
            }
            // Reached when a count is typed for a room with no listed guests. Both boxes are
            // cleared so the next room can be typed.
            if ((sender as TextBox).Text != "" && dgvGuestsInRoom.Rows.Count == 0)
            {
                lblInfo.Text = "Upisana soba nema goste u ovom periodu.";
                txtObrok.Text = "";
                txtSoba.Text = "";
                return;
            }
            // A count that starts with "0" is wiped, so a lone "0" never stays in the box.
            if ((sender as TextBox).Text.StartsWith("0"))
            {
                txtObrok.Text = "";
            }
        }
        private void LunchPacket(object sender, EventArgs e)
        {

        }

        private void txtPersonalMeals_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the clicked row's room number into the room box. That fires SobaEdited, which
        /// filters the list again to rooms containing that number. The row index maps into filtered
        /// because the grid is bound to that list.
        /// </summary>
        private void dgvGuestsInRoom_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (filtered.Count() >= e.RowIndex)
                {
                    txtSoba.Text = filtered.ElementAt(e.RowIndex).ROOM_NO;
                }
            }
        }

        /// <summary>
        /// Same as the content-click handler, but fires for a click anywhere in a cell, so tapping
        /// any part of a row selects its room.
        /// </summary>
        private void dgvGuestsInRoom_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (filtered.Count() >= e.RowIndex)
                {
                    txtSoba.Text = filtered.ElementAt(e.RowIndex).ROOM_NO;
                }
            }
        }

        /// <summary>
        /// Reloads from the database without changing the shift state.
        /// </summary>
        private void btnRefreshData_Click(object sender, EventArgs e)
        {
            ReloadGuests();
        }

        /// <summary>
        /// Stores a lunch-packet count as a TYPE "U" record labelled "Lunch packet", using whatever
        /// is in the room box, which may be empty. No allowance check is made and guests is not
        /// reduced. The record is added to periodGuests and to the grid, but the counter label is
        /// only recomputed at the next UpdateRegisteredInfo call. Retries follow the same
        /// five-attempt pattern as txtObrok_TextChanged.
        /// </summary>
        private void AddLunchPacket(object sender, EventArgs e)
        {
            if(txtLunchPackets.Text.Trim().Count() > 0)
            {
                bool error = false;
                FiscalMisc meal = new FiscalMisc();
                if (App.mealPlan != null && App.mealPlan != "")
                {
                    if (App.mealPlan == "3" || App.mealPlan == "4")
                    {
                        meal.PLACEHOLDER3 = App.mealPlan;
                    }
                }
                {
                    meal.DATUM = DateTime.Now;
                    meal.ADULTS = decimal.Parse(txtLunchPackets.Text.Trim(), App.ci);
                    meal.ROOMNO = txtSoba.Text;
                    meal.RESERVATION = "Lunch packet";
                    meal.KIDS312 = decimal.Zero;
                    meal.KIDS1318 = decimal.Zero;
                    meal.PLACEHOLDER1 = period;
                    meal.PLACEHOLDER2 = App.hotelCode;
                    meal.TYPE = "U";
                }
                var iter = 0;
                FiscalContext fc = new FiscalContext(false, false);
                // A successful save sets iter to 10 to end the loop; the fifth failure returns
                // before the fields are cleared.
                while (iter < 5)
                {
                    try
                    {
                        fc.fiscMisc.Add(meal);
                        fc.SaveChanges();
                        iter = 10;
                    }
                    catch (Exception ex)
                    {
                        App.Log("Meal registration: " + ex.Message);
                        error = true;
                        iter++;
                        if (iter == 5)
                        {
                            MessageBox.Show("Neuspješno sačuvano jelo.\nMolimo pokušajte ponovo.");
                            return;
                        }
                    }
                    finally
                    {
                        if (!error)
                        {
                            iter = 10;
                            periodGuests.Add(meal);

                            dgvRegisteredGuests.DataSource = null;
                            dgvRegisteredGuests.DataSource = periodGuests;

                            txtGroupMeals.Text = "";
                            
                        }
                        error = false;
                    }
                }
                lblInfo.Text = "Uspješno sačuvano jelo.";
                ClearFields();
            }   
        }

        /// <summary>
        /// Same as AddLunchPacket, but labelled "Personal meal" and with the count taken from
        /// txtPersonalMeals.
        /// </summary>
        private void AddPersonalMeal(object sender, EventArgs e)
        {
            if (txtPersonalMeals.Text.Trim().Count() > 0)
            {
                bool error = false;
                FiscalMisc meal = new FiscalMisc();
                if (App.mealPlan != null && App.mealPlan != "")
                {
                    if (App.mealPlan == "3" || App.mealPlan == "4")
                    {
                        meal.PLACEHOLDER3 = App.mealPlan;
                    }
                }
                {
                    meal.DATUM = DateTime.Now;
                    meal.ADULTS = decimal.Parse(txtPersonalMeals.Text.Trim(), App.ci);
                    meal.ROOMNO = txtSoba.Text;
                    meal.RESERVATION = "Personal meal";
                    meal.KIDS312 = decimal.Zero;
                    meal.KIDS1318 = decimal.Zero;
                    meal.PLACEHOLDER1 = period;
                    meal.PLACEHOLDER2 = App.hotelCode;
                    meal.TYPE = "U";
                }
                var iter = 0;
                FiscalContext fc = new FiscalContext(false, false);
                while (iter < 5)
                {
                    try
                    {
                        fc.fiscMisc.Add(meal);
                        fc.SaveChanges();
                        iter = 10;
                    }
                    catch (Exception ex)
                    {
                        App.Log("Meal registration: " + ex.Message);
                        error = true;
                        iter++;
                        if (iter == 5)
                        {
                            MessageBox.Show("Neuspješno sačuvano jelo.\nMolimo pokušajte ponovo.");
                            return;
                        }
                    }
                    finally
                    {
                        if (!error)
                        {
                            iter = 10;
                            periodGuests.Add(meal);

                            dgvRegisteredGuests.DataSource = null;
                            dgvRegisteredGuests.DataSource = periodGuests;

                            txtGroupMeals.Text = "";
                        }
                        error = false;
                    }
                }
                lblInfo.Text = "Uspješno sačuvano jelo.";
                ClearFields();
            }
        }
    }
}
