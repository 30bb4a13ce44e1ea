using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelviVik.Xamarin;
using SelviVik.Xamarin.ViewModels;
using Serilog;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Interfaces;
using ELVITRO.Software.IMAAPMobile.Models;
using ELVITRO.Software.IMAAPMobile.Resources;
using ELVITRO.Software.IMAAPMobile.Services;
using ELVITRO.Software.IMAAPMobile.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ELVITRO.Software.IMAAPMobile.ViewModels
{
    /// <summary>
    /// Attachments of one crash record: photos and videos taken with the camera or chosen from the
    /// gallery, and collision sketches. Each file is copied into the app's data folder and kept as
    /// an Attachment row; it is sent at once when online and the crash is known to the server,
    /// otherwise the sync service sends it with the record.
    /// </summary>
    public class AttachmentsViewModel : BaseViewModel
    {
        // The folder a file is copied into also starts its name, which tells the sections apart when
        // the page is loaded again, also for the server's copies (the server keeps no type); sketches
        // go to the folder CollisionSketchPage writes to, named CollisionSketch<time>.png.
        private const string ClickedPhotos = "ClickedPhotos";
        private const string ClickedVideos = "ClickedVideos";
        private const string SelectedPhotos = "SelectedPhotos";
        private const string SelectedVideos = "SelectedVideos";
        private const string Sketches = "CollisionSketches";

        private readonly IImaapPersistence _imaapMobilePersistence;
        private readonly ILocalDataProvider _localDataProvider;
        private readonly long _crashRecordId;
        private readonly List<Command> _addCommands;
        private int _attachmentCount;
        private long _maxAttachments = long.MaxValue;

        /// <param name="crashId">Local id of the crash record (CrashRecord.Id).</param>
        /// <param name="previewMode">True when opened from the preview; the page sets its title from it.</param>
        public AttachmentsViewModel(IUIThreadService uiService, IConnectivity connectivity, ILogger logger, IMessagingCenter messagingCenter, IRemoteService remoteService, IImaapPersistence imaapMobilePersistence, ILocalDataProvider localDataProvider, long crashId, bool previewMode)
            : base(uiService, connectivity, logger, messagingCenter, remoteService)
        {
            _imaapMobilePersistence = imaapMobilePersistence;
            _localDataProvider = localDataProvider;
            _crashRecordId = crashId;

            TakePhoto = new Command(async () => await AddAttachment(() => MediaPicker.CapturePhotoAsync(), Enums.AttachmentType.Photo, ClickedPhotos), CanAddAttachment);
            TakeVideo = new Command(async () => await AddAttachment(() => MediaPicker.CaptureVideoAsync(), Enums.AttachmentType.Video, ClickedVideos), CanAddAttachment);
            SelectPhotos = new Command(async () => await AddAttachment(() => MediaPicker.PickPhotoAsync(), Enums.AttachmentType.Photo, SelectedPhotos), CanAddAttachment);
            SelectVideos = new Command(async () => await AddAttachment(() => MediaPicker.PickVideoAsync(), Enums.AttachmentType.Video, SelectedVideos), CanAddAttachment);
            GotoCollisionSketchingCommand = new Command(async () => await RootPage.GetRootPage().Navigation.PushAsync(new CollisionSketchPage(uiService, localDataProvider, crashId)), CanAddAttachment);
            _addCommands = new List<Command> { TakePhoto, TakeVideo, SelectPhotos, SelectVideos, GotoCollisionSketchingCommand };

            // The last step of a new record: Save & View opens its preview, as the form pages' Save & View does; from
            // the preview (previewMode) Back returns to it.
            IsAddMode = !previewMode;
            SaveViewCommand = new Command(async () => await RootPage.GetCurrentNavigation().PushAsync(Store.Components.Contains(ComponentPrivilege.ReportIncidentForTO.ToString())
                ? new IncidentPreviewPage(crashId) : (Page)new CrashPreviewPage(crashId)));

            OpenGallery = new Command<string>(async filePath => await OpenAttachment(filePath, false));
            ViewVideo = new Command<string>(async filePath => await OpenAttachment(filePath, true));
            DeletePhotoClicked = DeleteVideoClicked = DeletePhotoSelected = DeleteVideoSelected = DeleteSketchDrawn =
                new Command<Attachment>(async attachment => await DeleteAttachment(attachment));
        }

        public bool IsTakePhotoPanelVisible { get; } = true;

        public bool IsTakeVideoPanelVisible { get; } = true;

        public bool IsSelectPhotoPanelVisible { get; } = true;

        public bool IsSelectVideoPanelVisible { get; } = true;

        public bool IsDrawSketchPanelVisible { get; } = true;

        public Command TakePhoto { get; }

        public Command TakeVideo { get; }

        public Command SelectPhotos { get; }

        public Command SelectVideos { get; }

        public Command GotoCollisionSketchingCommand { get; }

        public bool IsAddMode { get; }

        public Command SaveViewCommand { get; }

        public Command<string> OpenGallery { get; }

        public Command<string> ViewVideo { get; }

        public Command<Attachment> DeletePhotoClicked { get; }

        public Command<Attachment> DeleteVideoClicked { get; }

        public Command<Attachment> DeletePhotoSelected { get; }

        public Command<Attachment> DeleteVideoSelected { get; }

        public Command<Attachment> DeleteSketchDrawn { get; }

        /// <summary>
        /// Each list is replaced, never changed in place, because RepeaterControl rebuilds only
        /// when its ItemsSource is assigned.
        /// </summary>
        public List<Attachment> PhotoClicked { get; private set; } = new List<Attachment>();

        public List<Attachment> VideoClicked { get; private set; } = new List<Attachment>();

        public List<Attachment> PhotoSelected { get; private set; } = new List<Attachment>();

        public List<Attachment> VideoSelected { get; private set; } = new List<Attachment>();

        public List<Attachment> SketchDrawn { get; private set; } = new List<Attachment>();

        public int ClickedPhotoCount => PhotoClicked.Count;

        public int VideoClickedCount => VideoClicked.Count;

        public int SelectedPhotoCount => PhotoSelected.Count;

        public int VideoSelectedCount => VideoSelected.Count;

        public int DrawnSketchCount => SketchDrawn.Count;

        /// <summary>
        /// Sends the waiting attachments when it can and lists the record's attachments; runs each
        /// time the page appears, so a sketch saved by CollisionSketchPage shows on return.
        /// </summary>
        public async Task OnAppearing()
        {
            try
            {
                IsBusy = true;
                await SendPendingAttachments();
                LoadAttachments();
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at AttachmentsViewModel.OnAppearing.\nError Message : " + ex.Message);
            }

            IsBusy = false;
        }

        private bool CanAddAttachment() => _attachmentCount < _maxAttachments;

        private async Task AddAttachment(Func<Task<FileResult>> pickFile, Enums.AttachmentType attachmentType, string folder)
        {
            try
            {
                // A null result means the user cancelled the camera or the gallery.
                var file = await pickFile();
                if (file == null)
                {
                    return;
                }

                IsBusy = true;
                var attachment = new Attachment
                {
                    CrashRecordId = _crashRecordId,
                    CrashId = _localDataProvider.GetCrashRecordById(_crashRecordId)?.CrashId ?? 0,
                    AttachmentType = (int)attachmentType,
                    IsSynced = 1,
                    IsSaved = true
                };
                using (var stream = await file.OpenReadAsync())
                {
                    // The time prefix keeps two files of the same name apart.
                    attachment.FilePath = DependencyService.Get<IFileService>().SavePicture(folder + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "_" + file.FileName, stream, folder, false);
                }

                attachment.FileName = attachment.FilePath.Split('/').LastOrDefault().ToLower();
                _localDataProvider.SaveAttachment(attachment);
                await SendPendingAttachments();
                LoadAttachments();
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at AttachmentsViewModel.AddAttachment.\nError Message : " + ex.Message);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Sends the record's waiting attachments (IsSynced 1) when online and the crash has a server
        /// id, then lists the server's copies in their place, as ImaapSyncService does: the server
        /// answers a stored file with a message. What cannot be sent now waits for the sync service.
        /// </summary>
        private async Task SendPendingAttachments()
        {
            try
            {
                long crashId = _localDataProvider.GetCrashRecordById(_crashRecordId)?.CrashId ?? 0;
                var pendingAttachments = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId).Where(x => x.IsSynced == 1 && !x.IsDeleted).ToList();
                if (crashId == 0 || !connectivity.IsConnected || !pendingAttachments.Any())
                {
                    return;
                }

                foreach (var item in pendingAttachments)
                {
                    item.Base64String = Convert.ToBase64String(File.ReadAllBytes(item.FilePath));
                    if ((await _imaapMobilePersistence.SaveCrashAttachment(item, crashId)).ResponseMessages.Any())
                    {
                        _localDataProvider.DeleteAttachment(item.Id);
                        File.Delete(item.FilePath);
                    }
                }

                var serverAttachments = await _imaapMobilePersistence.GetAttachments(crashId);
                if (serverAttachments.Status == ResponseStatus.Success && serverAttachments.Data != null)
                {
                    _localDataProvider.DeleteAttachments(crashId);
                    foreach (var item in serverAttachments.Data)
                    {
                        _localDataProvider.SaveAttachment(new Attachment { CrashId = crashId, CrashRecordId = _crashRecordId, FileName = item.FileName, FilePath = item.FileUrl, AttachmentReferenceURL = item.FileUrl, IsSynced = 3, IsSaved = true });
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at AttachmentsViewModel.SendPendingAttachments.\nError Message : " + ex.Message);
            }
        }

        /// <summary>
        /// Rows listed from the server carry no type, so a file with an extension from the
        /// VIDEO_EXTENSIONS setting counts as a video and any other as a photo.
        /// </summary>
        private void LoadAttachments()
        {
            var videoExtensions = _localDataProvider.GetApplicationSettingByKey("VIDEO_EXTENSIONS").Result?.Split(',') ?? new string[0];
            _maxAttachments = Store.FromAppSettingKey("MAX_CRASH_ATTACHMENTS") ?? long.MaxValue;
            var attachments = _localDataProvider.GetAttachmentsOfCrash(_crashRecordId).Where(x => x.IsSynced != 2 && x.IsSaved && !x.IsDeleted).ToList();
            var sections = attachments.ToLookup(x =>
            {
                var name = x.FileName ?? string.Empty;
                var folder = new[] { ClickedPhotos, ClickedVideos }.FirstOrDefault(f => name.StartsWith(f.ToLower()));
                if (x.AttachmentType == (int)Enums.AttachmentType.CollisionSketch || name.StartsWith("collisionsketch"))
                {
                    return Sketches;
                }

                if (folder != null)
                {
                    return folder;
                }

                bool isVideo = x.AttachmentType == (int)Enums.AttachmentType.Video
                    || (x.AttachmentType == 0 && videoExtensions.Contains((x.FileName ?? string.Empty).Split('.').LastOrDefault().ToLower()));
                return isVideo ? SelectedVideos : SelectedPhotos;
            });

            PhotoClicked = sections[ClickedPhotos].ToList();
            VideoClicked = sections[ClickedVideos].ToList();
            PhotoSelected = sections[SelectedPhotos].ToList();
            VideoSelected = sections[SelectedVideos].ToList();
            SketchDrawn = sections[Sketches].ToList();
            _attachmentCount = attachments.Count;
            foreach (var name in new[] { nameof(PhotoClicked), nameof(VideoClicked), nameof(PhotoSelected), nameof(VideoSelected), nameof(SketchDrawn),
                nameof(ClickedPhotoCount), nameof(VideoClickedCount), nameof(SelectedPhotoCount), nameof(VideoSelectedCount), nameof(DrawnSketchCount) })
            {
                OnPropertyChanged(name);
            }

            RootPage.RunAnonymousMethod(() => _addCommands.ForEach(x => x.ChangeCanExecute()));
        }

        /// <summary>
        /// A file on the server opens only when online; photos go to the platform's viewer, videos
        /// to VideoPlayerPage.
        /// </summary>
        private async Task OpenAttachment(string filePath, bool isVideo)
        {
            try
            {
                if (Uri.IsWellFormedUriString(filePath, UriKind.Absolute) && !connectivity.IsConnected)
                {
                    await RootPage.GetRootPage().DisplayAlert(ImaapMobile.AlertTitle, ImaapMobile.NoInternetMessage, ImaapMobile.Ok);
                }
                else if (isVideo)
                {
                    await RootPage.GetRootPage().Navigation.PushAsync(new VideoPlayerPage(filePath));
                }
                else
                {
                    await DependencyService.Get<IAttachmentLoader>().LoadAttachmentAsync(filePath, "image/*");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at AttachmentsViewModel.OpenAttachment.\nError Message : " + ex.Message);
            }
        }

        /// <summary>
        /// An attachment never sent is removed here only; one with a server URL goes through the
        /// persistence layer, which deletes it on the server when online or marks it for the sync
        /// service when offline.
        /// </summary>
        private async Task DeleteAttachment(Attachment attachment)
        {
            try
            {
                if (attachment == null || !await RootPage.GetRootPage().DisplayAlert(ImaapMobile.DeleteConfirmationTitle, ImaapMobile.DeleteConfirmationMessage, "Yes", "No"))
                {
                    return;
                }

                IsBusy = true;
                bool isDeleted = true;
                if (attachment.AttachmentReferenceURL == null)
                {
                    _localDataProvider.DeleteAttachment(attachment.Id);
                }
                else
                {
                    isDeleted = await _imaapMobilePersistence.DeleteAttachment(attachment, true);
                }

                LoadAttachments();
                IsBusy = false;
                await RootPage.GetRootPage().DisplayAlert(ImaapMobile.AlertTitle, isDeleted ? ImaapMobile.DeleteAttachmentMessage : ImaapMobile.Message_AttachmentDeleteFailed, ImaapMobile.Ok);
            }
            catch (Exception ex)
            {
                _Logger.Error("Error at AttachmentsViewModel.DeleteAttachment.\nError Message : " + ex.Message);
            }

            IsBusy = false;
        }
    }
}
