/*
 * Declares two contracts over crash records, attachments and route risk data: IImaapPersistence
 * for saving, searching and deleting, and IImaapSyncService for sending records and attachments
 * and reacting to connectivity changes. Both declare GetAttachments and SaveCrashAttachment with
 * the same signatures, and most results come wrapped in ResponseDto.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ELVITRO.Software.Data.Shared;
using ELVITRO.Software.IMAAPMobile.Models;

namespace ELVITRO.Software.IMAAPMobile.Services
{
    /// <summary>
    /// Where crash records, attachments and route risks are kept: on the device, on the server, or
    /// either by connectivity.
    /// </summary>
    public interface IImaapPersistence
    {
        Task<ResponseDto<ArfSaveResultType>> SaveRecord(CrashRecord crashData, bool isDelete = false);

        List<CrashViewType> GetRecentCrashes();

        Task<ResponseDto<List<long>>> DeleteCrashRecords(List<CrashDeleteRequest> deleteRequestParams, bool offline);

        Task<List<Crash>> SearchForCrashes(SearchCrashRequestType query);

        Task<bool> DeleteAttachment(Attachment attachment, bool offline);

        /// <summary>
        /// AttachmentsViewModel takes any entry in this response's ResponseMessages as the file
        /// being stored, and then deletes its local row and file.
        /// </summary>
        Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId);

        /// <summary>
        /// Takes the server crash id; AttachmentsViewModel keeps FileName and FileUrl of each
        /// listed file.
        /// </summary>
        Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId);

        Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRiskData(RouteRiskDataRecord routeRiskData, bool isDelete = false);

        Task<ResponseDto<List<RouteRiskData>>> GetAllRouteRiskData();

        Task<ResponseDto<bool>> SendNotificationsToStakeHolders(ArfType crashDetails);
    }

    public interface IImaapSyncService
    {
        void DownloadCrashRecords(List<long> crashIds);

        Task OnConnectivityChange();

        Task SyncRouteRiskRecords();

        Task<ResponseDto<ArfSaveResultType>> SaveCrash(CrashRecord crashDetails, bool isDelete = false);

        bool IsMandatoryFieldsFilled(CrashRecord crashDetails);

        Task<ResponseDto<List<FileInformationType>>> GetAttachments(long crashId);

        Task<ResponseDto<string>> SaveCrashAttachment(Attachment attachment, long crashId);

        void DeleteAttachments();

        Task<ResponseDto<List<RouteRiskSaveResultType>>> SaveRouteRisk(RouteRiskDataRecord routeRiskData, bool isDelete = false);
    }
}
