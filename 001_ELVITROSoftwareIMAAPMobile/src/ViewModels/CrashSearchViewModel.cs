/*
 * Backs a search popup whose criteria persist in App.Database. PopulatePopupFields builds the
 * severity choices from a lookup and copies the saved parameter into the bound properties, Apply
 * writes the current fields back, and Clear deletes the saved parameter. Picking a severity or a
 * date also sets a display string, and those strings decide what Apply saves: while StartDate or
 * EndDate is empty, an empty string is stored even though SelectedStartDate and SelectedEndDate
 * always hold a value. Both Apply and Clear then send App.EVENT_LAUNCH_SEARCH_PAGE through the
 * messaging center.
 */
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ELVITRO.Software.IMAAPMobile.Helpers;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// The search popup of the records list. Apply saves the criteria (dates as unix seconds) and
    /// closes the popup; Clear drops them and empties the fields. Both ask the list to reload.
    /// </summary>
    public class CrashSearchViewModel : BaseViewModel
    {
        private string _referenceNumber;
        private IList<SeverityType> _severityPickerItems;
        private SeverityType _selectedSeverityType;
        private string _severityType;
        private string _startDate;
        private string _endDate;
        /// <summary>
        /// Defaults to today so the picker opens there; StartDate stays empty until this setter
        /// runs, so the default alone is never saved by Apply.
        /// </summary>
        private DateTime _selectedStartDate = DateTime.Today;
        private DateTime _selectedEndDate = DateTime.Today;

        public string ReferenceNumber { get => _referenceNumber; set => SetProperty(ref _referenceNumber, value); }

        public IList<SeverityType> SeverityPickerItems { get => _severityPickerItems; set => SetProperty(ref _severityPickerItems, value); }

        public SeverityType SelectedSeverityType
        {
            get => _selectedSeverityType;
            set
            {
                SetProperty(ref _selectedSeverityType, value);
                // Keeps the shown text in step with the selection; a null selection sets it to
                // null.
                SeverityType = value?.Severity;
            }
        }

        /// <summary>
        /// The chosen severity as shown over the hidden picker.
        /// </summary>
        public string SeverityType { get => _severityType; set => SetProperty(ref _severityType, value); }

        /// <summary>
        /// The chosen start date as shown; empty while none is chosen.
        /// </summary>
        public string StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }

        public string EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }

        public DateTime SelectedStartDate
        {
            get => _selectedStartDate;
            set
            {
                SetProperty(ref _selectedStartDate, value);
                // Cast to DateTime? to use the formatting helper; this assignment is what makes
                // StartDate non-empty, and Apply checks that before saving the date.
                StartDate = ((DateTime?)value).FormatDateForApplication();
            }
        }

        public DateTime SelectedEndDate
        {
            get => _selectedEndDate;
            set
            {
                SetProperty(ref _selectedEndDate, value);
                EndDate = ((DateTime?)value).FormatDateForApplication();
            }
        }

        public ICommand CloseCommand { get; }

        public ICommand ClearCommand { get; }

        public ICommand ApplyCommand { get; }

        public ICommand OpenPickerCommand { get; }

        public ICommand OpenDatePickerCommand { get; }

        public CrashSearchViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            CloseCommand = new Command(() => uiService.CloseModal());
            ClearCommand = new Command(Clear);
            ApplyCommand = new Command(Apply);
            // The view passes its picker as the command parameter, and focusing it opens the
            // picker.
            OpenPickerCommand = new Command<Picker>(picker => picker.Focus());
            OpenDatePickerCommand = new Command<DatePicker>(picker => picker.Focus());
        }

        /// <summary>
        /// Fills the severity choices from the crash severity lookup and restores the saved
        /// criteria.
        /// </summary>
        public void PopulatePopupFields()
        {
            try
            {
                // A missing lookup master falls back to id 0 instead of throwing.
                var severityMasterId = App.Database.GetLookupMasterByInternalName("SeverityOfCrash")?.Id ?? 0;
                // Each lookup detail becomes a choice with its id and its first value as text; a
                // detail with no values gets null text.
                var severities = App.Database.GetLookupDetailValueByMasterId(severityMasterId).Select(d => new SeverityType
                {
                    Id = (int)d.Id,
                    Severity = d.LookupDetailValues?.FirstOrDefault()?.LookupValue
                }).ToList();
                SearchCrashParameter saved = App.Database.GetSearchCrashParameterAsync();
                // The reads above run on the calling thread; only the bound property sets are
                // handed to the UI service.
                uiService.RunAnonymousMethod(() =>
                {
                    SeverityPickerItems = severities;
                    ReferenceNumber = saved.ReferenceNumber;
                    // Matched by id so the picker gets an instance from its own list; no match
                    // gives null, which also clears SeverityType.
                    SelectedSeverityType = severities.FirstOrDefault(s => s.Id == saved.SeverityType?.Id);
                    if (!string.IsNullOrEmpty(saved.StartDate))
                    {
                        // The stored unix timestamp is converted back and set through
                        // SelectedStartDate, so StartDate is refilled too; an empty saved value
                        // keeps today's default and an empty StartDate.
                        SelectedStartDate = Convert.ToInt64(saved.StartDate).UnixTimeStampToDateTime().Value;
                    }
                    if (!string.IsNullOrEmpty(saved.EndDate))
                    {
                        SelectedEndDate = Convert.ToInt64(saved.EndDate).UnixTimeStampToDateTime().Value;
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures thrown here are logged and not rethrown, leaving the fields as far as
                // they were set.
                _Logger.Error("Error at PopulatePopupFields.\nMessage : " + ex.Message + "\nStack Trace : " + ex.StackTrace);
            }
        }

        private void Apply()
        {
            // Nulls become empty values so the saved parameter never holds a null reference number
            // or severity; a date is stored only when its display string is set.
            App.Database.SaveSearchCrashParameterAsync(new SearchCrashParameter
            {
                ReferenceNumber = ReferenceNumber ?? string.Empty,
                SeverityType = SelectedSeverityType ?? new SeverityType { Severity = string.Empty },
                StartDate = string.IsNullOrEmpty(StartDate) ? string.Empty : SelectedStartDate.ToUnixTimeStamp().ToString(),
                EndDate = string.IsNullOrEmpty(EndDate) ? string.Empty : SelectedEndDate.ToUnixTimeStamp().ToString()
            });
            // The popup is closed before the notification is sent.
            uiService.CloseModal();
            messagingCenter.Send<object>(this, App.EVENT_LAUNCH_SEARCH_PAGE);
        }

        private void Clear()
        {
            // Unlike Apply, Clear leaves the popup open.
            App.Database.DeleteSearchCrashParameterAsync();
            ReferenceNumber = string.Empty;
            // Goes through the setter, so SeverityType is cleared as well.
            SelectedSeverityType = null;
            // Only the display strings are cleared; the selected dates keep their values, but
            // Apply ignores them while these strings are empty.
            StartDate = EndDate = string.Empty;
            messagingCenter.Send<object>(this, App.EVENT_LAUNCH_SEARCH_PAGE);
        }
    }
}
