/*
 * Implements the REST contract on top of the domain repositories, with a new instance per call so
 * nothing is shared between requests. Each operation first sets the outgoing status (and usually a
 * JSON content type), then resolves the user from the device id through
 * RepositoryHelper.FetchEmployee on ASP.NET application state, then reads or writes through a
 * repository. The three check-in operations share one parsing shape: a checkInData property
 * holding one item or an array, walked item by item. Photo upload writes the body to a file under
 * FileTransferPath, records it, and copies it to FileDownloadPath, while DownloadFile serves files
 * from FileTransferPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using EasyTrackerDomainModel;
using EasyTrackerDomainModel.DataAccessLayer.Repository;
using System.ServiceModel.Description;
using System.Configuration;

namespace EasyTrackerWebServices
{
    /// <summary>
    /// PerCall gives each request its own instance, so _userRepo is cached for one request only.
    /// Every HttpContext.Current.Application read here depends on the host enabling ASP.NET
    /// compatibility, which this attribute allows.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class RestLocationTrackingServices : ILocationTrackingService
    {
        /// <summary>
        /// Backing cache for UserRepo, filled on the first read.
        /// </summary>
        private UserRepository _userRepo;
        /// <summary>
        /// Lazily fetches the user repository from application state. Only FetchUserByDeviceId goes
        /// through this property; the other operations call RepositoryHelper.FetchEmployee
        /// directly.
        /// </summary>
        public UserRepository UserRepo
        {
            get
            {
                if (_userRepo == null)
                {
                    _userRepo =
                        EasyTrackerDomainModel.DataAccessLayer.Service
                                              .RepositoryHelper
                                              .FetchEmployee(HttpContext.Current.Application);
                }
                return _userRepo;
            }

        }
        #region ILocationTrackingService Members

        /// <summary>
        /// Takes the first user bound to the device. With none, it answers an empty UserData whose
        /// UserId is 0, not null and not an error status.
        /// </summary>
        public UserData FetchUserByDeviceId(string deviceId)
        {
            UserRepository repo = UserRepo;
            IList<User> users = repo.FetchByDeviceId(deviceId);
            if (users.Count > 0)
            {
                User user = users.First();
                UserData userData = new UserData
                    {
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        Email = user.Email,
                        UserName = user.UserName,
                        UserId = user.UserId
                    };
                return userData;
            }
            else
                return new UserData();
        }

        /// <summary>
        /// Status 200 is set before the device check, so an unknown device gets 200 and an empty
        /// list, and the body is never read. For each item, the client's id is echoed back with
        /// whether Insert assigned a nonzero CheckInId. For example, an item with id 7 stored as
        /// check-in 42 yields the pair (7, true).
        /// </summary>
        public List<KeyValuePair<int, bool>> CreateRegularCheckIn(string deviceId, Stream data)
        {

            UserRepository employeeRepo =
                EasyTrackerDomainModel.DataAccessLayer.Service
                                              .RepositoryHelper
                                              .FetchEmployee(HttpContext.Current.Application);
            CheckInRepository checkInRepo = new CheckInRepository();
            List<KeyValuePair<int, bool>> checkInResult = new List<KeyValuePair<int, bool>>();

            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

            IList<User> users = employeeRepo.FetchByDeviceId(deviceId);
            if (users.Count == 0)
            {
                return checkInResult;
            }
            User employee = users.First();

            using (var sr = new StreamReader(data))
            {
                using (var reader = new JsonTextReader(sr))
                {
                    // The body must contain checkInData. A single object is wrapped in a JArray so
                    // that one loop handles both shapes; an array is walked through its children.
                    JToken checkInDataToken = JToken.ReadFrom(reader)["checkInData"];
                    IJEnumerable<JToken> checkInDataItems;
                    if (checkInDataToken.Type == JTokenType.Array)
                    {
                        checkInDataItems = checkInDataToken.Children();
                    }
                    else
                    {
                        checkInDataItems = new JArray { checkInDataToken };
                    }

                    foreach (JToken checkInDataItem in checkInDataItems)
                    {
                        int id = (int)checkInDataItem["id"];
                        DateTime createdAt =
                            DateTimeHelper.ConvertJavaTicks2DateTime((long)checkInDataItem["createdAt"]);
                        double latitude = (double)checkInDataItem["latitude"];
                        double longitude = (double)checkInDataItem["longitude"];
                        Coordinate c = new Coordinate(latitude, longitude);

                        // Each point is stored against the device's user, never against a user id
                        // taken from the body.
                        RegularCheckIn checkIn = new RegularCheckIn(employee.UserId, c,createdAt);
                        checkInRepo.Insert(checkIn);
                        checkInResult.Add(new KeyValuePair<int, bool>(id, checkIn.CheckInId == 0 ? false : true));
                    } // end of foreach
                    return checkInResult;
                }
            }
        }

        /// <summary>
        /// Lists every store with no filtering. Coordinates come from StoreCoordinate, and Address
        /// is the ToString form of StoreAddress.
        /// </summary>
        public List<StoreData> GetStores()
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
            ctx.OutgoingResponse.ContentType = "application/json";

            StoreRepository repo = new StoreRepository();

            return repo.FetchAll().Select(
                             i => new StoreData {
                             StoreId = i.StoreId, 
                             StoreName = i.StoreName,
                             Latitude = i.StoreCoordinate.Latitude,
                             Longitude = i.StoreCoordinate.Longitude,
                             Address = i.StoreAddress.ToString()
                         }).ToList();
        }

        /// <summary>
        /// Upserts task check-ins. Each item is matched by taskId and checkedInAt; a match is
        /// updated, otherwise a new TaskCheckIn is inserted. The reply lists only the fields that
        /// changed per item, each tagged with the client's taskCheckInId and the shared outcome of
        /// that item's write.
        /// </summary>
        public List<TaskCheckInData> CreateTaskCheckIn(string deviceId, Stream data)
        {
            UserRepository employeeRepo =
                EasyTrackerDomainModel.DataAccessLayer.Service
                                            .RepositoryHelper
                                            .FetchEmployee(HttpContext.Current.Application);
            CheckInRepository checkInRepo = new CheckInRepository();
            List<TaskCheckInData> checkInResult = new List<TaskCheckInData>();
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

            // Parses the body in the same single-or-array shape as CreateRegularCheckIn.
            using (var sr = new StreamReader(data))
            {
                using (var reader = new JsonTextReader(sr))
                {              
                    JToken checkInDataToken = JToken.ReadFrom(reader)["checkInData"];
                    IJEnumerable<JToken> checkInDataItems;
                    if (checkInDataToken.Type == JTokenType.Array)
                    {
                        checkInDataItems = checkInDataToken.Children();
                    }
                    else
                    {
                        checkInDataItems = new JArray { checkInDataToken };
                    }

                    foreach (JToken checkInDataItem in checkInDataItems)
                    {
                        int taskCheckInId = (int)checkInDataItem["taskCheckInId"];
                        int taskId = (int)checkInDataItem["taskId"];
                        // checkedOutAt and notes are optional. Absent values stay null and empty,
                        // which the change checks below treat as no new value.
                        DateTime? checkedOutAt = null;
                        string checkInNotes = "";
                        DateTime checkedInAt =
                            DateTimeHelper.ConvertJavaTicks2DateTime((long)checkInDataItem["checkedInAt"]);
                        if (checkInDataItem["checkedOutAt"] != null)
                        {
                            checkedOutAt =
                            DateTimeHelper.ConvertJavaTicks2DateTime((long)checkInDataItem["checkedOutAt"]);
                        }
                        if (checkInDataItem["notes"] != null)
                        {
                            checkInNotes = (string)checkInDataItem["notes"];
                        }

                        bool checkedInChanged = false;
                        bool checkedOutChanged = false;
                        bool notesChanged = false;
                        // cloudInsert picks Insert versus Update, and it turns false only when a
                        // stored check-in matches.
                        bool cloudInsert = true;
                        bool isSuccess = false;

                        // This lookup by taskId and checkedInAt decides whether the item is
                        // inserted or updated.
                        IList<ICheckIn> checkInList = 
                            new CheckInRepository().FetchTaskCheckInByTaskIdAndDate(taskId, checkedInAt);
                        TaskCheckIn checkIn;
                        if (checkInList.Count() > 0)
                        {
                            // If several stored check-ins match, only the first one is used.
                            checkIn = (TaskCheckIn)checkInList.First();
                            cloudInsert = false;
                        }
                        else
                        {
                            checkIn = new TaskCheckIn(taskId);
                            checkIn.CheckedInAt = checkedInAt;
                            // A new check-in always reports checkedInAt as changed. A matched one
                            // never does, since its stored checkedInAt is left untouched.
                            checkedInChanged = true;
                        }

                        //Update checkedOutAt
                        if (checkedOutAt.HasValue && (checkIn.CheckedOutAt.HasValue == false
                            || DateTime.Compare(checkedOutAt.Value, checkIn.CheckedOutAt.Value) != 0))
                        {
                            // Reached when a checkedOutAt was sent and the stored one is empty or
                            // differs. The HasValue test short-circuits before .Value is read, so
                            // sending the same instant again changes nothing.
                            checkIn.CheckedOutAt = checkedOutAt;
                            checkedOutChanged = true;
                        }

                        //Update checkInNotes
                        if (checkInNotes.Length > 0
                            && string.Compare(checkInNotes, checkIn.Notes) != 0)
                        {
                            // Empty or missing notes never clear stored notes. A non-empty value
                            // that differs from Notes, including when Notes is null, replaces it.
                            checkIn.Notes = checkInNotes;
                            notesChanged = true;
                        }

                        // Insert counts as success when it assigns a positive CheckInId, and
                        // Update when it reports at least one affected row. A matched item is
                        // updated even if none of its fields changed.
                        if (cloudInsert)
                        {
                            checkInRepo.Insert(checkIn);
                            if (checkIn.CheckInId > 0)
                            {
                                isSuccess = true;
                            }
                        }
                        else
                        {
                            int recordAffected = checkInRepo.Update(checkIn);
                            if (recordAffected > 0)
                            {
                                isSuccess = true;
                            }
                        }

                        // Worked case: a matched check-in with a new checkedOutAt and no notes
                        // yields one entry, with Field checkedOutAt. A new check-in with notes
                        // yields checkedInAt and notes entries, both sharing one IsSuccess. A
                        // matched item with nothing changed adds no entry.
                        if (checkedInChanged)
                        {
                            checkInResult.Add(new TaskCheckInData
                                                {
                                                    TaskCheckInId = taskCheckInId,
                                                    Field = "checkedInAt",
                                                    IsSuccess = isSuccess
                                                });
                        }
                        if (checkedOutChanged)
                        {
                            checkInResult.Add(new TaskCheckInData
                                                {
                                                    TaskCheckInId = taskCheckInId,
                                                    Field = "checkedOutAt",
                                                    IsSuccess = isSuccess
                                                });
                        }
                        if (notesChanged)
                        {
                            checkInResult.Add(new TaskCheckInData
                                                {
                                                    TaskCheckInId = taskCheckInId,
                                                    Field = "notes",
                                                    IsSuccess = isSuccess
                                                });
                        }
                        
                    } // end of foreach
                    return checkInResult;
                }
            }
        }

        /// <summary>
        /// Records a store visit per item and always logs an issue for it. The issue kind is chosen
        /// from storeId and taskId: a store with no task inserts a StoreCheckIn and logs
        /// StoreCheckIn, any nonzero taskId logs TaskArrived, and both zero logs NewStore. An
        /// unknown device gets an empty list with status 200.
        /// </summary>
        public List<StoreCheckInData> CreateStoreCheckIn(string deviceId, Stream data)
        {
            UserRepository employeeRepo =
                EasyTrackerDomainModel.DataAccessLayer.Service
                                            .RepositoryHelper
                                            .FetchEmployee(HttpContext.Current.Application);

            CheckInRepository checkInRepo = new CheckInRepository();
            List<StoreCheckInData> checkInResult = new List<StoreCheckInData>();
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

            IssueRepository issueRepo = new IssueRepository();

            IList<User> users = employeeRepo.FetchByDeviceId(deviceId);
            if (users.Count == 0)
            {
                return checkInResult;
            }
            User employee = users.First();

            using (StreamReader sr = new StreamReader(data))
            {
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    JToken checkInDataToken = JToken.ReadFrom(reader)["checkInData"];
                    IJEnumerable<JToken> checkInDataItems;
                    if (checkInDataToken.Type == JTokenType.Array)
                    {
                        checkInDataItems = checkInDataToken.Children();
                    }
                    else
                    {
                        checkInDataItems = new JArray { checkInDataToken };
                    }                

                    foreach (JToken checkInDataItem in checkInDataItems)
                    {
                        int storeCheckInId = (int)checkInDataItem["storeCheckInId"];
                        int storeId = (int)checkInDataItem["storeId"];
                        string storeName = (string)checkInDataItem["storeName"];
                        int userId = employee.UserId;
                        double latitude = (double)checkInDataItem["latitude"];
                        double longitude = (double)checkInDataItem["longitude"];
                        // taskId is optional and defaults to 0, which the branch below reads as no
                        // task.
                        int taskId = 0; 
                        if (checkInDataItem["taskId"] != null)
                        {
                            taskId = (int)checkInDataItem["taskId"];
                        }

                        DateTime checkedInAt =
                            DateTimeHelper.ConvertJavaTicks2DateTime((long)checkInDataItem["checkedInAt"]);

                        bool isSuccess = false;

                        IssueType issueType = IssueType.StoreCheckIn;

                        // Example: storeId 12 with no taskId inserts a check-in and logs
                        // StoreCheckIn. storeId 12 with taskId 4 inserts nothing and logs
                        // TaskArrived. storeId 0 with taskId 0 logs NewStore.
                        if (storeId != 0 && taskId == 0)
                        {
                            issueType = IssueType.StoreCheckIn;
                            //Add checkIn for store
                            StoreCheckIn storeCheckIn = new StoreCheckIn(storeId, storeName, userId, latitude, longitude);
                            storeCheckIn.CheckedInAt = checkedInAt;
                            checkInRepo.Insert(storeCheckIn);
                            if (storeCheckIn.CheckInId > 0)
                            {
                                isSuccess = true;
                            }
                        }
                        else if(taskId != 0)
                        {
                            issueType = IssueType.TaskArrived;
                        }
                        else if(storeId == 0 && taskId == 0)
                        {
                            issueType = IssueType.NewStore;
                        }

                        //Collect Issue
                        IIssue issue =
                            IssueFactory.CreateIssue(issueType, userId, storeId, storeName, taskId, Convert.ToDecimal(latitude),
                                                      Convert.ToDecimal(longitude), checkedInAt);

                        //Log Issue                   
                        issueRepo.Insert(issue);

                        // An item counts as successful if either the store check-in or the issue
                        // got a positive id. A failed check-in whose issue was logged still
                        // reports true.
                        if (issue.IssueId > 0 && isSuccess == false)
                        {
                            isSuccess = true;
                        }

                        // Keyed by the client's storeCheckInId, and always with Field checkedInAt.
                        checkInResult.Add(new StoreCheckInData
                                            {
                                                StoreCheckInId = storeCheckInId,
                                                Field = "checkedInAt",
                                                IsSuccess = isSuccess
                                            });

                    } // end of foreach
                    return checkInResult;
                }
            }
        }

        /// <summary>
        /// The path value is resolved as a device id, and an unknown device returns an empty list.
        /// Each task triggers its own store Fetch for the address parts, while coordinates and
        /// store name come from the task itself.
        /// </summary>
        public List<UserTaskData> GetTasks(string deviceId)
        {
            try
            {
                WebOperationContext ctx = WebOperationContext.Current;
                ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                ctx.OutgoingResponse.ContentType = "application/json";
                List<UserTaskData> tasks = new List<UserTaskData>();
                UserRepository employeeRepo =
                    EasyTrackerDomainModel.DataAccessLayer.Service
                                             .RepositoryHelper
                                             .FetchEmployee(HttpContext.Current.Application);
                IList<User> users = employeeRepo.FetchByDeviceId(deviceId);
                User user = users.FirstOrDefault();
                if (user == null)
                {
                    return tasks;
                }
                TaskRepository repo = new TaskRepository();
                IList<Task> tasklist = repo.FetchByUserId(user.UserId);
                foreach (Task task in tasklist)
                {
                    StoreRepository storeRepo = new StoreRepository();
                    Store store = storeRepo.Fetch(task.StoreId);

                    Address address = store.StoreAddress;

                    tasks.Add(new UserTaskData()
                                  {
                                      StoreId = task.StoreId, 
                                      StoreName = task.StoreName,
                                      Longitude = task.Longitude,
                                      Latitude = task.Latitude,
                                      AddressLine1 = address.AddressLine1,
                                      AddressLine2 = address.AddressLine2,
                                      City = address.City,
                                      District = address.District,
                                      Provience = address.Provience,
                                      ZipCode = "",
                                      TaskId = task.TaskId,
                                      Description = task.Description,
                                      Address = address.ToString(),
                                      UserId = task.UserId
                                  });
                }

                return tasks;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an ApplicationException carrying only the message, so
                // the original exception type and stack are not passed on.
                throw new ApplicationException(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Saves the request body as a JPEG under FileTransferPath, records a Photo row, then
        /// copies the file to FileDownloadPath. Any exception, including non-numeric path values,
        /// is caught and answered as false, with the status already set to 200.
        /// </summary>
        public bool UploadFile(string storeIdVal, string deviceId,  string photoId,
            string latitude, string longitude, string createdAt, Stream data)
        {
            try
            {
                WebOperationContext ctx = WebOperationContext.Current;
                ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                ctx.OutgoingResponse.ContentType = "application/json";

                int storeId = Convert.ToInt32(storeIdVal);
                UserRepository employeeRepo =
                        EasyTrackerDomainModel.DataAccessLayer.Service.RepositoryHelper
                                         .FetchEmployee(HttpContext.Current.Application);
                IList<User> users = employeeRepo.FetchByDeviceId(deviceId);
                User employee = users.FirstOrDefault();

                int photoIdInt = Convert.ToInt32(photoId);
                //read in upload path from config file
                string uploadPath = ConfigurationManager.AppSettings["FileTransferPath"];

                DateTime createdDate = DateTimeHelper.ConvertJavaTicks2DateTime(long.Parse(createdAt));
                // The name joins store, user, photo text and time with underscores. Store 12, user
                // 5 and photoId 007 give 12_5_007_ followed by the 14-digit yyyyMMddHHmmss time,
                // while the Photo row gets the parsed 7. FileMode.Create then overwrites an
                // earlier upload with the same name.
                string fileName = string.Format("{0}_{1}_{2}_{3:yyyyMMddHHmmss}", 
                    storeId, employee.UserId, photoId, createdDate);
                bool result = false;

                // Creates the upload folder if it is missing, so the configured path need not
                // exist beforehand.
                if (!Directory.Exists(uploadPath))
                {
                    Directory.CreateDirectory(uploadPath);
                }

                string remotePath = Path.Combine(uploadPath, fileName + ".jpg");

                using (FileStream targetStream = new FileStream(remotePath, FileMode.Create))
                {
                    /*****Break down the file to chucks******/
                    //read the remote file in 64kb chunks
                    //note: we need to receive data from the stream in (smaller) pieces by calling stream.Read() multiple times
                    byte[] buffer = new byte[64 * 1024];

                    // Reads until Read returns 0, since each call on a request stream may return
                    // fewer bytes than the buffer holds.
                    int bytesread = data.Read(buffer, 0, buffer.Length);

                    while (bytesread > 0)
                    {
                        //write the 64kb to the local file
                        targetStream.Write(buffer, 0, bytesread);
                        bytesread = data.Read(buffer, 0, buffer.Length);
                    }

                    /*****Send photo taken location in the database******/
                    Coordinate coordinate = new Coordinate(Convert.ToDouble(latitude) / 1000000, Convert.ToDouble(longitude) / 1000000);
                    // The coordinate is built from the path values divided by 1,000,000, so
                    // 51500000 becomes 51.5.
                    Photo photo = new Photo(storeId, employee.UserId, photoIdInt, coordinate, createdDate);
                    PhotoRepository photoRepo = new PhotoRepository();
                    photoRepo.Insert(photo);
                    // Success reflects only whether the insert assigned a positive PhotoId. The
                    // file is written either way.
                    result = photo.PhotoId > 0 ? true : false;
                                                    
                }

                // The copy is made only when the target name is absent. A repeated upload
                // therefore refreshes the transfer file but leaves the existing download copy as
                // it was.
                if (File.Exists(remotePath))
                {
                    string downloadPath = ConfigurationManager.AppSettings["FileDownloadPath"];

                    if (!Directory.Exists(downloadPath))
                    {
                        Directory.CreateDirectory(downloadPath);
                    }

                    string mobileReadPath = Path.Combine(downloadPath, fileName + ".jpg");
                    if (!File.Exists(mobileReadPath))
                    {
                        File.Copy(remotePath, mobileReadPath, true);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Serves a file from FileTransferPath as raw bytes. Path.GetFileName keeps only the last
        /// segment, so a/b/x.jpg looks up x.jpg directly in that folder. A missing file answers 204
        /// with no body, and other failures are rethrown as ApplicationException with only the
        /// message.
        /// </summary>
        public Stream DownloadFile(string remoteFileName)
        {
            try
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = "application/octet-stream";
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

                //read in transfer path from config file
                string transferPath = ConfigurationManager.AppSettings["FileTransferPath"];

                string targetFilePath = Path.Combine(transferPath, Path.GetFileName(remoteFileName));

                if (File.Exists(targetFilePath))
                {
                    return new FileStream(targetFilePath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.NoContent;
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }


        /// <summary>
        /// Passes the path values straight to UserHelper.Bind and returns its int unchanged.
        /// </summary>
        public int Login(string userName, string passwordText, string deviceId)
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
            ctx.OutgoingResponse.ContentType = "application/json";
            return UserHelper.Bind(userName, passwordText, deviceId);
        }

        /// <summary>
        /// Returns the id and name of the first user bound to the device, or null when there is
        /// none. Unlike FetchUserByDeviceId, it does not answer an empty object.
        /// </summary>
        public UserLoginResponse LoginNew(string deviceId)
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
            ctx.OutgoingResponse.ContentType = "application/json";
            IList<User> users = 
                EasyTrackerDomainModel.DataAccessLayer.Service.RepositoryHelper.FetchEmployee(HttpContext.Current.Application).FetchByDeviceId(deviceId);
            if (users.Count > 0)
            {
                return new UserLoginResponse
                {
                    UserId = users.First().UserId,
                    UserName = users.First().UserName
                };
            }
            else
                return null;
            }

        /// <summary>
        /// Delegates to UserHelper.Unbind and returns its result unchanged.
        /// </summary>
        public bool Logout(string userName, string deviceId)
        {
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
            ctx.OutgoingResponse.ContentType = "application/json";
            return UserHelper.Unbind(userName, deviceId);
        }

    }
}
