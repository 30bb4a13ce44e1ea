/*
 * Shows a summary of a crash report and lets the user edit its fields through popups and pushed
 * pages. The constructor wraps the source CrashType in a CrashReport view model, binds it, then
 * starts CrashDataReady and CheckCasualties without awaiting them. CrashDataReady fills the
 * summary labels from crashreport.pdfvm and code-table lookups, then colours each section label by
 * whether that section is complete. CheckCasualties turns each casualty's validation message into
 * readable text. The Change_ handlers act only when pdfvm.IsHospitalPolice is true, and most of
 * them write the chosen value back into crashreport.pdfvm and rerun CrashDataReady so the labels
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Extensions;
using ELVITRO.Software.IMAAPMobile.Pages;


using Xamarin.Essentials;

using ELVITRO.Software.IMAAPMobile.Enums;
using ELVITRO.Software.IMAAPMobile.Database;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Helpers;

using System.Diagnostics;
namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    /// <summary>
    /// Crash preview page.
    /// </summary>
    public partial class CrashPreviewPage : ContentPage
    {

        //Crash report data
        private async Task CrashDataReady()
        {
            // The single try covers every step, so an exception in any lookup or database call
            // skips all later labels and status styles, which keep their previous contents.
            try
            {
                //Crash data
                {
                    //Accidents on
                    lbl_crash_date.Text = Utils.truncateString(crashreport.pdfvm.accidents_on, 25);

                    //Time of collision
                    lbl_crash_time.Text = Utils.truncateString(crashreport.pdfvm.reported_time, 25);

                    //Severity of Collision
                    (bool result, string value) = await Utils.retrieveCodeValueFromList(CodeTable.SEVERITY_OF_COLLISION_2022, crashreport.pdfvm.SeverityCollision22);
                    // A failed lookup shows the localized "tap to update" prompt instead of a
                    // value, pointing the user to the matching Change_ handler. Shown values are
                    // passed through truncateString with a limit of 25.
                    if (result)
                        lbl_crash_severity.Text = Utils.truncateString(value, 25);
                    else
                        lbl_crash_severity.Text = Utils.GetText("p_tap_to_update");

                    //RP Attended
                    lbl_crash_rp_attended.Text = Utils.truncateString(crashreport.pdfvm.checkboxtext_rp_attending, 25);

                    //Road Surface
                    lbl_crash_carriageway.Text = Utils.truncateString(crashreport.pdfvm.label_carriageway, 25);

                    //Road Class
                    lbl_crash_road_class.Text = Utils.truncateString(crashreport.pdfvm.selected_road_class, 25);

                    //Pedestrian
                    lbl_crash_pedestrian.Text = Utils.truncateString(crashreport.pdfvm.selected_pedestrian, 25);
                }
                //Environment
                {
                    //Lighting Condition
                    lbl_crash_lighting_condition.Text = Utils.truncateString(crashreport.pdfvm.label_lighting_condition, 25);
                        

                    (bool result, string value) = await Utils.retrieveCodeValueFromList(CodeTable.WEATHER_CONDITIONS_2022, crashreport.pdfvm.WeatherCondition22);
                    // The brace blocks give this section its own scope, so result and value can be
                    // declared again here and are then reused for the lookups that follow.
                    if (result)
                        lbl_crash_weather.Text = Utils.truncateString(value, 25);
                    else
                        lbl_crash_weather.Text = Utils.GetText("p_tap_to_update");

                    //Road Surface Condition

                    (result, value) = await Utils.retrieveCodeValueFromList(CodeTable.ROAD_SURFACE_CONDIRONS_2022, crashreport.pdfvm.RoadSurfaceCondition22);
                    // Assigns to the existing result and value rather than declaring new ones.
                    if (result)
                        lbl_crash_road_condition.Text = Utils.truncateString(value, 25);
                    else
                        lbl_crash_road_condition.Text = Utils.GetText("p_tap_to_update");

                    //Carriageway hazards
                    (result, value) = await Utils.retrieveCodeValueFromList(CodeTable.CARRIAGEWAY_HAZARD_2022, crashreport.pdfvm.CarriagewayHazards22);
                    if (result)
                        lbl_crash_carriageway_hazards.Text = Utils.truncateString(value, 25);
                    else
                        lbl_crash_carriageway_hazards.Text = Utils.GetText("p_tap_to_update");
                }

                //Casualties
                {
                    //Casualties
                    {
                        // Casualties are read through a new DatabaseManager, while the vehicle and
                        // secondary casualty records below are read through
                        // crashreport.DataManager.
                        var databaseManager = new DatabaseManager();
                        CasualtiesType casualtyType = await databaseManager.GetCasualtyAsync(crashreport.casualtiesGuid);

                        // The label is styled from the record's all-data-available flag, with no
                        // null check on the result.
                        Styles.StyleLabelWithStatus(lbl_crash_casualities, casualtyType.IsAllCasualtyDataAvailable);
                    }

                    //Primary Vehicle
                    {
                        PrimaryVehicleType sPrimaryVehicleAcquired = await crashreport.DataManager.GetPrimaryVehicleAsync(crashreport.primaryVehicleGuid);

                        Styles.StyleLabelWithStatus(lbl_crash_primary, sPrimaryVehicleAcquired.IsAllPrimaryVehicleAvailable);
                    }

                    //Secondary Vehicle
                    {
                        SecondaryVehicleType sSecondaryVehicalAcquired = await crashreport.DataManager.GetSecondaryVehicleAsync(crashreport.secondaryVehicleGuid);

                        // The secondary vehicle can be absent, and a null record is styled as
                        // incomplete.
                        if (sSecondaryVehicalAcquired != null)
                            Styles.StyleLabelWithStatus(lbl_crash_secondary, sSecondaryVehicalAcquired.IsAllSecondaryVehicalAvailable);
                        else
                            Styles.StyleLabelWithStatus(lbl_crash_secondary, false);
                    }

                    //Secondary Casualty
                    {
                        SecondaryCasualtyReportType sSecondaryCasualtyReportAcquired = await crashreport.DataManager.GetSecondaryCasualtyReportAsync(crashreport.secondaryCasualtyGuid);
                        // A missing secondary casualty report is styled as incomplete. A present
                        // one uses its IsAllSecondaryVehicalAvailable flag, as named.
                        if(sSecondaryCasualtyReportAcquired!=null)
                            Styles.StyleLabelWithStatus(lbl_crash_secondary_casualty, sSecondaryCasualtyReportAcquired.IsAllSecondaryVehicalAvailable);
                        else
                            Styles.StyleLabelWithStatus(lbl_crash_secondary_casualty, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are written to the trace output, and the async logger runs without being
                // awaited so the page does not wait on logging.
                Trace.WriteLine(ex);
                _ = Logger.LogAsync(ex);
            }
        }


        /// <summary>
        /// Check Casualties
        /// </summary>
        private async Task CheckCasualties()
        {
            // Collects the messages for every casualty, one line each, and ends up as the text of
            // the validation label.
            var error_msg = "";

            // Reads the casualty rows from the view model, so this method depends on the model the
            // constructor built.
            List<CasualtiesViewType> casualitylist = viewModel.Casualties;
            for (int i = 0; i < casualitylist.Count; i++)
            {
                //Validate casualty
                string validateMessage = casualitylist[i].Validate(crashreport.pdfvm.IsHospitalPolice);
                // An empty validation message means the casualty is valid, and it adds nothing.
                if (validateMessage == "") continue;

                //Split numbers between (and, after)
                var errormessagesplit1 = validateMessage.Split(new string[] { Utils.GetText("message2") }, StringSplitOptions.None);
                // Each marker is a localized text. Splitting on a marker that is present gives the
                // text after its first occurrence at index 1. A marker that is absent gives a
                // one-element array.
                var errormessagesplit2 = validateMessage.Split(new string[] { Utils.GetText("message3") }, StringSplitOptions.None);
                var errormessagesplit3 = validateMessage.Split(new string[] { Utils.GetText("message4") }, StringSplitOptions.None);
                var errormessagesplit4 = validateMessage.Split(new string[] { Utils.GetText("message5") }, StringSplitOptions.None);
                var errormessagesplit5 = validateMessage.Split(new string[] { Utils.GetText("message6") }, StringSplitOptions.None);
                var errormessagesplit6 = validateMessage.Split(new string[] { Utils.GetText("message7") }, StringSplitOptions.None);

                //row 4 specific
                var errormessagesplit7 = validateMessage.Split(new string[] { Utils.GetText("message12") }, StringSplitOptions.None);
                var errormessagesplit8 = validateMessage.Split(new string[] { Utils.GetText("message13") }, StringSplitOptions.None);

                //Extract number
                var error1 = (errormessagesplit1.Length > 1 ? errormessagesplit1[1] : " ");
                var error2 = (errormessagesplit2.Length > 1 ? errormessagesplit2[1] : " ");
                var error3 = (errormessagesplit3.Length > 1 ? errormessagesplit3[1] : " ");
                var error4 = (errormessagesplit4.Length > 1 ? errormessagesplit4[1] : " ");
                var error5 = (errormessagesplit5.Length > 1 ? errormessagesplit5[1] : " ");
                var error6 = (errormessagesplit6.Length > 1 ? errormessagesplit6[1] : " ");

                //Row 4 specific
                var error7 = (errormessagesplit7.Length > 1 ? errormessagesplit7[1] : " ");
                // error7 and error8 come from the markers used for row 4.
                var error8 = (errormessagesplit8.Length > 1 ? errormessagesplit8[1] : " ");


                //Extract only letter of row
                string[] split1 = error1?.Split(' ');
                string[] split2 = error2?.Split(' ');
                string[] split3 = error3?.Split(' ');
                string[] split4 = error4?.Split(' ');
                string[] split5 = error5?.Split(' ');
                string[] split6 = error6?.Split(' ');

                //row 4 specific
                string[] split7 = error7?.Split(' ');
                string[] split8 = error8?.Split(' ');

                //Extract number from error messages
                //Row 4 specific
                (bool result, string value) = await Utils.retrieveCodeValueFromList(CodeTable.CASUALTY_CLASS_2022, casualitylist[i].CasualtyClassCode);
                // Takes the row 4 path only when the message12 marker matched and the casualty
                // class code resolves to the localized row 4 text. Any other case falls through to
                // the general path.
                if (error7 != " " && result && value == Utils.GetText("row_4_text_field"))
                {
                    // The wording depends on how many tokens the segment has. For example " 1"
                    // splits into two tokens and takes message5, while " 1 2" splits into three
                    // and takes message4.
                    error_msg += Utils.GetText("message2") + error7 + ((split7.Length <= 2) ? Utils.GetText("message5") : Utils.GetText("message4")) + "\n";
                }
                else
                {
                    // Joins all six segments. Unmatched ones each add one space.
                    var error_numbers = error1 + error2 + error3 + error4 + error5 + error6;
                    // Concatenating six single-space defaults gives six spaces, not one. So this
                    // test compares against six spaces to skip messages where none of the six markers matched.
                    if (error_numbers != new string(' ', 6))
                    {
                        //Get letter value of row and retrieve text value of row
                        string row_number = Utils.GetText(split1[split1.Length - 1] + split2[split2.Length - 1] + split3[split3.Length - 1] + split4[split4.Length - 1] + split5[split5.Length - 1] + split6[split6.Length - 1]);
                        // The row key is made by joining the last token of each segment, then
                        // looked up as localized text. The line is that row text, the joined
                        // segments and message14.
                        error_msg += row_number + error_numbers + Utils.GetText("message14") + '\n';
                    }
                }
                //row 4 specific
                error_msg += ((error8 != " ") ? (Utils.GetText("message2") + error8 + ((split8.Length <= 2) ? Utils.GetText("message5") : Utils.GetText("message4"))) : "");
            }

            // Assigned even when empty, which clears messages from an earlier run.
            lbl_crash_dataValidation.Text = error_msg;
        }

        /// <summary>
        /// Holds the report that every handler and popup receives. Edits made to its pdfvm are what
        /// CrashDataReady reads back.
        /// </summary>
        private CrashType crashreport { get; set; }
        /// <summary>
        /// View model bound to the page. CheckCasualties takes its casualty list from here.
        /// </summary>
        private CrashReport viewModel;

        public CrashPreviewPage(ClientPDFExport crashreport)
        {
            // Must run before any label field is touched, because the named labels are created by
            // the XAML load.
            InitializeComponent();

            //Page
            {
                Title = Utils.GetText("p_preview_direction");
            }

            //Crash report type
            {
                // Only the Source of the export wrapper is kept, and all later reads and edits go
                // through it.
                this.crashreport = crashreport.Source;

                viewModel = new CrashReport(this.crashreport);
                // Reads the crash into the view model before it is bound, so the binding and
                // CheckCasualties see the loaded data.
                viewModel.ReadCrash(600);

                BindingContext = viewModel;
            }

            // Both tasks are started without being awaited, so the constructor returns before the
            // labels and validation text are filled in.
            _ = CrashDataReady();

            _ = CheckCasualties();
        }

        /// <summary>
        /// Like every Change_ handler here, it does nothing unless pdfvm.IsHospitalPolice is
        /// exactly true.
        /// </summary>
        private async void Change_Crash_Severity(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var sr = new SeverityReporting();
                // The callback is attached before the popup is pushed, so the selection is not
                // missed. The chosen index is stored as the 2022 severity code.
                sr.Done += async (int index) =>
                {
                    crashreport.pdfvm.SeverityCollision22 = index;
                    // Refreshes all labels, so the severity label now shows the looked-up text for
                    // the new code.
                    await CrashDataReady();
                };

                await Navigation.PushPopupAsync(sr);
            }
        }

        private async void Change_RP_Attended(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                // The popup receives the report itself. Its Done event carries no value, so the
                // handler only refreshes.
                var rp = new CrashRPAttendedSelectPopup(crashreport);
                rp.Done += async () =>
                {
                    await CrashDataReady();
                };

                await Navigation.PushPopupAsync(rp);
            }
        }

        private async void Change_Road_Navigation_Points(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                // No callback is attached, so this handler does not rebuild the labels after the
                // page is used.
                var rtj = new RoadTrunkJunctionPage(crashreport);
                await Navigation.PushAsync(rtj, false);
            }
        }

        private async void Change_Road_Carriageway(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var rj = new RoadJunctionDetailSelectCarriageway(crashreport);
                // EnableLoad is called on the page before it is pushed.
                rj.EnableLoad();
                await Navigation.PushAsync(rj, false);
            }
        }

        private async void Change_Road_Class(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var rc = new RoadNumberRPSRoadNumberTypePage(crashreport);
                rc.EnableLoad();
                rc.Done += () =>
                {
                    // Copies the road class from the page's result model into pdfvm before
                    // refreshing.
                    crashreport.pdfvm.selected_road_class = rc.ResultModel.RoadClass;
                    // The refresh task is discarded rather than awaited, because this callback is
                    // not async.
                    var _ = CrashDataReady();
                };

                await Navigation.PushAsync(rc, false);
            }
        }

        private async void Change_Pedestrian(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                // Pushed as a popup with no Done handler, so the labels are not refreshed from
                // here.
                var rtp = new CrashPedestrianCrossingRelated(crashreport);
                await Navigation.PushPopupAsync(rtp);
            }

        }

        private async void Change_Junction_Detail(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                // Pushed as a page with no callback attached.
                var rp = new RoadJunctionDetailSelectRoadPatternPage(crashreport);
                await Navigation.PushAsync(rp, false);
            }
        }

        private async void Change_Lighting_Condition(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var le = new CrashLightingConditionPopup(crashreport);
                le.Done += () =>
                {
                    // Copies the popup's lable text into the lighting label field, then refreshes
                    // without awaiting.
                    crashreport.pdfvm.label_lighting_condition = le.lable;
                    var _ = CrashDataReady();
                };

                await Navigation.PushPopupAsync(le);
            }
        }

        private async void Change_Weather_Condition(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var we = new WeatherConditionReporting();
                we.Done += async (int index) =>
                {
                    // Stores the chosen index as the 2022 weather code, which CrashDataReady then
                    // looks up again.
                    crashreport.pdfvm.WeatherCondition22 = index;
                    await CrashDataReady();
                };

                await Navigation.PushPopupAsync(we);
            }
        }

        private async void Change_Road_Surface_Condition(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var rs = new RoadSurfaceConditionReporting();
                rs.Done += async (int index) =>
                {
                    // Stores the index as the 2022 road surface code, then refreshes the labels.
                    crashreport.pdfvm.RoadSurfaceCondition22 = index;
                    await CrashDataReady();
                };

                await Navigation.PushPopupAsync(rs);
            }
        }

        private async void Change_Carriageway_Hazards(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                var ch = new CarriagewayHazards();
                ch.Done += async (int index) =>
                {
                    // Stores the index as the 2022 carriageway hazards code, then refreshes the
                    // labels.
                    crashreport.pdfvm.CarriagewayHazards22 = index;
                    await CrashDataReady();
                };

                await Navigation.PushPopupAsync(ch);
            }
        }

        private async void Change_Casualities(object sender, EventArgs e)
        {
            if (crashreport.pdfvm.IsHospitalPolice == true)
            {
                // Opens the casualty editor with the report. The validation text is rebuilt later
                // through Change_table_cc.
                var ca = new CrashPreviewCasualitiesPage(crashreport);
                await Navigation.PushAsync(ca, false);
            }
        }

        private async void Change_table_cc(object sender, EventArgs e)
        {
            // Reruns the casualty validation so the label reflects the current casualty rows.
            await CheckCasualties();
        }
    }
}
