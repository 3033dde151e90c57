/*
 * Declares the REST contract for mobile clients. Each operation binds its path segments by name
 * from its UriTemplate, and GET operations read only the path. The POST operations receive the raw
 * request body as a Stream, which the implementation parses itself. Responses are JSON except
 * DownloadFile, whose Stream is sent as bytes, and most operations take a device id to find the
 * user.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using System.IO;

namespace EasyTrackerWebServices
{
    [ServiceContract(Namespace = "http://www.tracker.example/2009/04")]
    public interface ILocationTrackingService
    {
        [OperationContract]
        [WebGet(UriTemplate = "Users/{deviceId}/", ResponseFormat = WebMessageFormat.Json)]
        UserData FetchUserByDeviceId(string deviceId);

        /// <summary>
        /// The body must hold a checkInData object or array. The reply pairs each item's client id
        /// with whether it was stored.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateLocation/{deviceId}", Method = "POST",
        ResponseFormat = WebMessageFormat.Json)]
        List<KeyValuePair<int, bool>> CreateRegularCheckIn(string deviceId, Stream data);

        [OperationContract]
        [WebGet(UriTemplate = "GetStores/", ResponseFormat = WebMessageFormat.Json)]
        List<EasyTrackerWebServices.StoreData> GetStores();

        /// <summary>
        /// Returns one entry per changed field of each item, so an item with nothing changed adds
        /// none.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateTaskCheckIns/{deviceId}", Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        List<TaskCheckInData> CreateTaskCheckIn(string deviceId, Stream data);

        
        /// <summary>
        /// Returns exactly one entry per item, even when only an issue and no check-in was
        /// recorded.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateStoreCheckIns/{deviceId}", Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        List<StoreCheckInData> CreateStoreCheckIn(string deviceId, Stream data);

        /// <summary>
        /// BodyStyle Bare makes the whole body the photo bytes. Every other value, including the
        /// timestamp, travels as a path segment.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "UploadPhoto/{storeIdVal}/{deviceId}/{photoId}/{latitude}/{longitude}/{createdAt}",
            Method = "POST", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare)]
        bool UploadFile(string storeIdVal , string deviceId , string photoId , string latitude , string longitude , string createdAt ,
             Stream data);

        /// <summary>
        /// Only the final segment of remoteFileName is used to find the file.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Download/{remoteFileName}", ResponseFormat = WebMessageFormat.Json)]
        Stream DownloadFile(string remoteFileName);

        /// <summary>
        /// The implementation looks this segment up as a device id.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "GetTasks/{employeeId}/", ResponseFormat = WebMessageFormat.Json)]
        List<UserTaskData> GetTasks(string employeeId);

        /// <summary>
        /// Credentials and the device travel as path segments. The int returned is whatever
        /// UserHelper.Bind yields.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "Login/{userName}/{passwordText}/{deviceId}", ResponseFormat = WebMessageFormat.Json)]
        int Login(string userName, string passwordText, string deviceId);

        /// <summary>
        /// Answers null when no user is bound to the device.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "LoginNew/{deviceId}", ResponseFormat = WebMessageFormat.Json)]
        UserLoginResponse LoginNew(string deviceId);

        [OperationContract]
        [WebGet(UriTemplate = "Logout/{userName}/{deviceId}", ResponseFormat = WebMessageFormat.Json)]
        bool Logout(string userName, string deviceId);

    }
}
