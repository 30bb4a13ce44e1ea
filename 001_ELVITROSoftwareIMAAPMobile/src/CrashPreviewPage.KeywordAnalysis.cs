/*
 * Previews a crash report by persisting each attachment under the report's id, running one shared
 * keyword analyser over it, then binding the report to the page. Exceptions are logged, not
 * rethrown.
 */
using System;
using ELVITRO.Software.IMAAPMobile.Database;
using ELVITRO.Software.IMAAPMobile.Extensions;
using ELVITRO.Software.IMAAPMobile.Helper;
using ELVITRO.Software.IMAAPMobile.Logger;
using ELVITRO.Software.IMAAPMobile.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrashPreviewPage : ContentPage
    {
        public CrashPreviewPage(CrashReport report)
        {
            try
            {
                InitializeComponent();
                if (report.Attachments != null)
                {
                    // Created only when attachments exist, once per report.
                    var analyser = new KeywordAnalyser(report);
                    foreach (var attach in report.Attachments)
                    {
                        attach.Persist(report.Id);
                        analyser.Analyse(attach);
                    }
                }

                // Skipped if persisting or analysing throws, leaving the page without a binding
                // context.
                BindingContext = report;
                Logging.CreateLogEvent("View: CrashPreviewPage");
            }
            catch (Exception ex)
            {
                Logging.CreateErrorLog(ex);
            }
        }
    }
}
