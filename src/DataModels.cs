/*
 * Data contracts that the REST service serializes to JSON: user details looked up by device, tasks
 * joined with their store's address, stores with coordinates, the outcome of each check-in item,
 * and the login reply. Only members marked DataMember are written out. All of them are plain
 * public fields that the service fills from domain objects.
 */
using System.Web;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using EasyTrackerDomainModel;
using EasyTrackerDomainModel.DataAccessLayer.Repository;
using System.ServiceModel.Description;

namespace EasyTrackerWebServices
{
    /// <summary>
    /// Returned with every field at its default (null strings, UserId 0) when no user is bound to
    /// the device, so callers must test UserId rather than null.
    /// </summary>
    [DataContract]
    public class UserData
    {
        [DataMember]
        public string FirstName;
        [DataMember]
        public string LastName;
        [DataMember]
        public string Email;
        [DataMember]
        public string UserName;
        [DataMember]
        public int UserId;
    }

    /// <summary>
    /// GetTasks fills one of these per task. Coordinates and StoreName come from the task, the
    /// address parts come from the task's store, and ZipCode is always set to an empty string.
    /// </summary>
    [DataContract]
    public class UserTaskData
    {
        [DataMember]
        public int StoreId;
        [DataMember]
        public string StoreName;
        [DataMember]
        public decimal Latitude;
        [DataMember]
        public decimal Longitude;
        [DataMember]
        public string AddressLine1;
        [DataMember]
        public string AddressLine2;
        [DataMember]
        public string District;
        [DataMember]
        public string City;
        [DataMember]
        public string Provience;
        [DataMember]
        public string ZipCode;
        [DataMember]
        public int TaskId;
        [DataMember]
        public string Description;
        [DataMember]
        public string Address;
        [DataMember]
        public int UserId;
    }

    /// <summary>
    /// Field names which part of a task check-in was written: checkedInAt, checkedOutAt or notes.
    /// TaskCheckInId echoes the client's own id.
    /// </summary>
    [DataContract]
    public class TaskCheckInData
    {
        [DataMember]
        public int TaskCheckInId;
        [DataMember]
        public string Field;
        [DataMember]
        public bool IsSuccess;
    }


    /// <summary>
    /// CreateStoreCheckIn only ever sets Field to checkedInAt and sends one entry per item.
    /// </summary>
    [DataContract]
    public class StoreCheckInData
    {
        [DataMember]
        public int StoreCheckInId;
        [DataMember]
        public string Field;
        [DataMember]
        public bool IsSuccess;
    }

    [DataContract]
    public class StoreData
    {
        [DataMember]
        public int StoreId;    
        [DataMember]
        public string StoreName;
        [DataMember]
        public decimal Latitude;
        [DataMember]
        public decimal Longitude;
        [DataMember]
        public string Address;
    }

    [DataContract]
    public class UserLoginResponse
    {
        [DataMember]
        public int UserId;
        [DataMember]
        public string UserName;
    }
}
