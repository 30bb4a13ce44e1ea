/*
 * Shows a web-based collision sketch in a web view and saves the drawing as a PNG attachment for a
 * crash record. The constructor stores the sketch URL, the services and the record id. Each time
 * the page appears, the web view loads that URL. On save, the image is read from the page's
 * script, written to a file and recorded locally, and then the page is closed.
 */
using System;
using System.IO;
using System.Linq;
using Octane.Xamarin.Forms.VideoPlayer;
using Rg.Plugins.Popup.Services;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ELVITRO.Software.IMAAPMobile
{
    ///<summary>
    ///Collision Sketch Page
    ///</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollisionSketchPage : ContentPage
    {
        ///<summary>
        ///UIThread Object
        ///</summary>
        public static IUIThreadService _uiService { get; set; }
        ///<summary>
        ///File Url
        ///</summary>
        public string url { get; set; }
        /// <summary>
        /// Local crash record id that saved attachments link to; 0 when no id is given.
        /// </summary>
        public long CrashRecordId { get; set; }
        private readonly ILocalDataProvider _localDataProvider;
        ///<summary>
        ///Construct the page and initialize the web view
        ///</summary>
        public CollisionSketchPage(IUIThreadService uiService, ILocalDataProvider localDataProvider,long crashRecordId = 0)
        {
            url = Store.Config.CollisionSketchUrl;
            InitializeComponent();
            // Static, so every page instance shares the service the latest constructor set.
            _uiService = uiService;
            _localDataProvider = localDataProvider;
            CrashRecordId = crashRecordId;
        }
        protected override void OnAppearing()
        {
            // Reassigns the source on every appearance, so returning to the page reloads the
            // sketch.
            HtmlWithLocalContent();
        }
        private void HtmlWithLocalContent()
        {
            collisionView.Source = url;
            collisionView.IsVisible = true;
        }
        ///<summary>
        ///Saves As The Web View as a File
        ///</summary>
        public async void SaveWebView(object sender, EventArgs e)
        {
            try{
                // Falls back to 0 when the record has no crash details or crash.
                long crashId = _localDataProvider.GetCrashRecordById(CrashRecordId).CrashDetails?.Crash?.Id ?? 0;
                var attachment = new Models.Attachment();
                string result = string.Empty;
                result = await collisionView.EvaluateJavaScriptAsync("ConvertToBase64()");
                // Strips the PNG data-URL prefix; any other prefix stays and makes the decode
                // throw into the catch.
                attachment.Base64String = result.Replace("data:image/png;base64,", string.Empty);
                attachment.ByteArray = Convert.FromBase64String(attachment.Base64String);
                MemoryStream ms = new MemoryStream(attachment.ByteArray);
                // With 12345 Unix seconds this gives "CollisionSketch12345.png".
                string filename = "CollisionSketch" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ".png";
                attachment.FilePath = DependencyService.Get<Interfaces.IFileService>().SavePicture(filename, ms, "CollisionSketches", false);
                // Keeps the lowercased text after the last '/' of the saved path.
                attachment.FileName = attachment.FilePath.Split('/').LastOrDefault().ToLower();
                attachment.CrashId = crashId;
                attachment.AttachmentType = Convert.ToInt32(Enums.AttachmentType.CollisionSketch);
                attachment.CrashRecordId = CrashRecordId;
                attachment.IsSynced = 1;
                attachment.IsSaved = true;
                _localDataProvider.SaveAttachment(attachment);
                // Leaves the page only after the attachment is saved.
                await _uiService.GetRootPage().Navigation.PopAsync();
                            
            }catch (Exception)
            {
                // Any failure shows an alert inside the web view and keeps the page open.
                await collisionView.EvaluateJavaScriptAsync("alert('An error occured please try again.')");
            }
        }
    }
}
