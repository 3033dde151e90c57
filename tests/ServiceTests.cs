/*
 * Runs the service end to end over HTTP, mostly one test per operation, and checks both the text
 * or JSON it answers and the rows it leaves in the database. All tests share one ServiceFixture,
 * and so one host and one database, so what one test writes is visible to the others, and every
 * expected value rests on the seed rows. Request bodies are written with single quotes that Text
 * turns into JSON quotes, and times are Java milliseconds.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using EasyTrackerDomainModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EasyTrackerWebServices.Tests
{
    /// <summary>
    /// xUnit creates the fixture once for the whole class and passes it to every test instance.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        // 1765000000000 Java milliseconds is 2025-12-06 05:46:40 UTC
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        private static HttpContent Text(string json)
        {
            // Lets bodies be written with single quotes, which means a body can hold no apostrophe
            // of its own.
            return new StringContent(json.Replace('\'', '"'));
        }

        private static HttpContent Jpeg(params byte[] bytes)
        {
            var content = new ByteArrayContent(bytes);
            // Marks the bytes as a raw binary body.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            return content;
        }

        [Fact]
        public void UsersGivesTheUserBoundToTheDevice()
        {
            JToken user = JToken.Parse(_service.GetText("Users/phone-kamala/"));

            // Joins the fields into one string so that one assertion shows them all; UserId 2 is
            // the seeded user bound to that device.
            Assert.Equal("Kamala|Silva|kamala@example.com|kamala|2", string.Join("|",
                user["FirstName"], user["LastName"], user["Email"], user["UserName"], user["UserId"]));
        }

        [Fact]
        public void UpdateLocationStoresACheckInPerItemForTheDeviceUser()
        {
            // Sends two items, the second 60000 ms, one minute, after the first.
            string answer = _service.Post("UpdateLocation/phone-kamala", Text(
                "{'checkInData':[{'id':11,'createdAt':1765000000000,'latitude':6.9,'longitude':79.8}," +
                "{'id':12,'createdAt':1765000060000,'latitude':6.91,'longitude':79.81}]}"));

            // Each item's id from the phone is echoed as a key, paired with true for a stored
            // check-in.
            Assert.Equal("[{'key':11,'value':true},{'key':12,'value':true}]".Replace('\'', '"'), answer);
            // The rows carry user 2, the device's user, and datetime() prints the stored times,
            // one minute apart as sent.
            Assert.Equal(new[] { "2|6.9|79.8|2025-12-06 05:46:40", "2|6.91|79.81|2025-12-06 05:47:40" },
                _service.Rows("SELECT UserId, Latitude, Longitude, datetime(CreatedAt) FROM RegularCheckIns"));
        }

        [Fact]
        public void GetStoresGivesEveryStoreWithItsAddressAsOneLine()
        {
            JArray stores = JArray.Parse(_service.GetText("GetStores/"));

            // Store 1 has a NULL AddressLine2, which the one-line address leaves out; store 2 has
            // all five parts, and the repeated city is kept.
            Assert.Equal(2, stores.Count);
            Assert.Equal("1|Main Street Store|6.9271|79.8612|12 Main Street, Colombo, Colombo 03, Western",
                string.Join("|", stores[0]["StoreId"], stores[0]["StoreName"], stores[0]["Latitude"],
                            stores[0]["Longitude"], stores[0]["Address"]));
            Assert.Equal("4 Lake Road, Bogambara, Kandy, Kandy, Central", (string)stores[1]["Address"]);
        }

        [Fact]
        public void TaskCheckInIsInsertedThenUpdatedForTheSameTaskAndTime()
        {
            const string path = "UpdateTaskCheckIns/phone-kamala";
            const string checkIn = "{'checkInData':{'taskCheckInId':5,'taskId':2,'checkedInAt':1765000000000";
            const string checkOut = checkIn + ",'checkedOutAt':1765000600000,'notes':'done'}}";

            // The first post has only checkedInAt, so there is one result for that field, echoing
            // the phone's taskCheckInId 5.
            Assert.Equal("[{'Field':'checkedInAt','IsSuccess':true,'TaskCheckInId':5}]".Replace('\'', '"'),
                _service.Post(path, Text(checkIn + "}}")));
            // The same task and check-in time plus a check-out and notes updates the existing row,
            // with one result per new field.
            Assert.Equal(("[{'Field':'checkedOutAt','IsSuccess':true,'TaskCheckInId':5}," +
                          "{'Field':'notes','IsSuccess':true,'TaskCheckInId':5}]").Replace('\'', '"'),
                _service.Post(path, Text(checkOut)));
            // The same body again changes nothing and gives an empty list.
            Assert.Equal("[]", _service.Post(path, Text(checkOut)));
            // A check-in 300000 ms later is a different time, so a second row is made.
            _service.Post(path, Text(checkOut.Replace("1765000000000", "1765000300000")));

            // Both rows hold the check-out, 600000 ms after the first check-in, and the notes.
            Assert.Equal(new[] { "2|2025-12-06 05:46:40|2025-12-06 05:56:40|done",
                                 "2|2025-12-06 05:51:40|2025-12-06 05:56:40|done" },
                _service.Rows("SELECT TaskId, datetime(CheckedInAt), datetime(CheckedOutAt), Notes FROM TaskCheckIns"));
        }

        [Fact]
        public void StoreCheckInsAreStoredForTheDeviceUserAtAKnownStoreAndLoggedAsIssuesByKind()
        {
            // The body names userId 3, while the device belongs to user 2; the stored rows show
            // user 2.
            const string item = "{'storeCheckInId':1,'storeId':1,'storeName':'Main Street Store','userId':3," +
                                "'latitude':6.9271,'longitude':79.8612,'checkedInAt':1765000000000}";
            // Sends three items: a plain check-in, one with a taskId, and one at store 0 under a
            // new name.
            string answer = _service.Post("UpdateStoreCheckIns/phone-kamala", Text("{'checkInData':[" + item + "," +
                item.Replace("'storeCheckInId':1", "'storeCheckInId':2,'taskId':1") + "," +
                item.Replace("'storeCheckInId':1,'storeId':1,'storeName':'Main Street Store'",
                             "'storeCheckInId':3,'storeId':0,'storeName':'Corner Shop'") + "]}"));

            Assert.Equal(3, JArray.Parse(answer).Count);
            Assert.DoesNotContain("false", answer);
            // Only one StoreCheckIns row results, for store 1 and the device's user.
            Assert.Equal(new[] { "1|Main Street Store|2|6.9271|79.8612|2025-12-06 05:46:40" },
                _service.Rows("SELECT StoreId, StoreName, UserId, Latitude, Longitude, datetime(CheckedInAt) FROM StoreCheckIns"));
            // Each item gives one issue, whose kind follows from whether it has a taskId or a
            // store id of 0; an absent taskId is stored as 0.
            Assert.Equal(new[] { "StoreCheckIn|1|0|Main Street Store", "TaskArrived|1|1|Main Street Store",
                                 "NewStore|0|0|Corner Shop" },
                _service.Rows("SELECT IssueType, StoreId, TaskId, StoreName FROM Issues WHERE UserId = 2"));
        }

        [Fact]
        public void UploadPhotoWritesTheFileCopiesItForDownloadAndStoresThePhotoEachTime()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00, 0xFF, 0xD9 };

            // The path carries store 2, the device, the phone's photo id 55, latitude and
            // longitude in millionths (6927100 becomes 6.9271) and the time in Java milliseconds.
            Assert.Equal("true", _service.Post("UploadPhoto/2/phone-ruwan/55/6927100/79861200/1765000000000",
                                               Jpeg(jpeg)));

            // The file name joins the store id, user id 3 (the device's user), the photo id and
            // the time from year down to second, separated by underscores.
            Assert.Equal(jpeg, File.ReadAllBytes(Path.Combine(_service.Folder, "App_Data", "Transfer", "2_3_55_20251206054640.jpg")));
            // The same bytes are also copied to Download.
            Assert.Equal(jpeg, File.ReadAllBytes(Path.Combine(_service.Folder, "App_Data", "Download", "2_3_55_20251206054640.jpg")));
            Assert.Equal(new[] { "2|3|55|6.9271|79.8612|2025-12-06 05:46:40" },
                _service.Rows("SELECT StoreId, UserId, DevicePhotoId, Latitude, Longitude, datetime(CreatedAt) FROM Photos"));

            // sent again after a download, with fewer bytes: the file holds the new image only
            _service.Get("Download/2_3_55_20251206054640.jpg");
            // Uploading again to the same path after Download has read the file must succeed and
            // overwrite it.
            Assert.Equal("true", _service.Post("UploadPhoto/2/phone-ruwan/55/6927100/79861200/1765000000000",
                                               Jpeg(0xFF, 0xD8, 0xFF, 0xD9)));
            // Only the four new bytes remain, so the file is replaced rather than appended to.
            Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 },
                File.ReadAllBytes(Path.Combine(_service.Folder, "App_Data", "Transfer", "2_3_55_20251206054640.jpg")));
        }

        [Fact]
        public void DownloadGivesTheFileBytesOrNoContent()
        {
            string transfer = Path.Combine(_service.Folder, "App_Data", "Transfer");
            Directory.CreateDirectory(transfer);
            // Includes 0 and 255 so that any text conversion of the body would show up.
            byte[] bytes = { 1, 2, 3, 0, 255 };
            File.WriteAllBytes(Path.Combine(transfer, "1_2_7_20251206054640.jpg"), bytes);

            Assert.Equal(bytes, _service.Get("Download/1_2_7_20251206054640.jpg").Content.ReadAsByteArrayAsync().Result);
            // A name with no file gives 204 No Content rather than an error.
            Assert.Equal(HttpStatusCode.NoContent, _service.Get("Download/missing.jpg").StatusCode);
        }

        [Fact]
        public void GetTasksGivesTheDeviceUserTasksWithTheirStores()
        {
            JArray tasks = JArray.Parse(_service.GetText("GetTasks/phone-kamala/"));

            // User 2 has tasks 1 and 2, in TaskId order.
            Assert.Equal(2, tasks.Count);
            // The task comes back with its store's address parts, where the NULL AddressLine2
            // leaves an empty field between the bars, followed by the joined Address line.
            Assert.Equal("1|2|1|Main Street Store|6.9271|79.8612|12 Main Street||Colombo|Colombo 03|Western|" +
                         "Count the shelf stock|12 Main Street, Colombo, Colombo 03, Western",
                string.Join("|", tasks[0]["TaskId"], tasks[0]["UserId"], tasks[0]["StoreId"], tasks[0]["StoreName"],
                            tasks[0]["Latitude"], tasks[0]["Longitude"], tasks[0]["AddressLine1"], tasks[0]["AddressLine2"],
                            tasks[0]["District"], tasks[0]["City"], tasks[0]["Provience"], tasks[0]["Description"],
                            tasks[0]["Address"]));
            Assert.Equal("Lake Road Store", (string)tasks[1]["StoreName"]);
        }

        [Fact]
        public void LoginBindsTheDeviceToAKnownUserWithTheRightPasswordOnly()
        {
            // A wrong password answers 0 and binds nothing, as the following LoginNew shows.
            Assert.Equal("0", _service.GetText("Login/nimal/wrong/phone-nimal"));
            Assert.Equal("null", _service.GetText("LoginNew/phone-nimal"));
            // The right password answers the user's id, 1.
            Assert.Equal("1", _service.GetText("Login/nimal/secret/phone-nimal"));
            // An unknown user answers 0 and leaves the device bound to user 1, as the last check
            // shows.
            Assert.Equal("0", _service.GetText("Login/nobody/secret/phone-nimal"));

            Assert.Equal("nimal", (string)JToken.Parse(_service.GetText("Users/phone-nimal/"))["UserName"]);
        }

        [Fact]
        public void LoginNewGivesTheDeviceUser()
        {
            // LoginNew gives only the id and the name.
            Assert.Equal("{\"UserId\":3,\"UserName\":\"ruwan\"}", _service.GetText("LoginNew/phone-ruwan"));
        }

        [Fact]
        public void LogoutReleasesTheDeviceFromThatUserOnly()
        {
            // The device is bound to user 4, so naming user 3 fails.
            Assert.Equal("false", _service.GetText("Logout/ruwan/phone-sunil"));
            Assert.Equal("true", _service.GetText("Logout/sunil/phone-sunil"));

            Assert.Equal("null", _service.GetText("LoginNew/phone-sunil"));
            // User 3 keeps its device, while user 4's DeviceId is NULL and reads as empty.
            Assert.Equal(new[] { "ruwan|phone-ruwan", "sunil|" },
                _service.Rows("SELECT UserName, DeviceId FROM Users WHERE UserId IN (3, 4)"));
        }

        [Fact]
        public void AnUnknownDeviceGetsTheEmptyAnswerOfEachOperation()
        {
            // An unknown device gets a user with id 0, not null.
            Assert.Equal(0, (int)JToken.Parse(_service.GetText("Users/phone-unknown/"))["UserId"]);
            // A single item sent under checkInData from an unknown device gets an empty list.
            Assert.Equal("[]", _service.Post("UpdateLocation/phone-unknown",
                Text("{'checkInData':{'id':1,'createdAt':1765000000000,'latitude':6.9,'longitude':79.8}}")));
            Assert.Equal("null", _service.GetText("LoginNew/phone-unknown"));
            // The upload answers false.
            Assert.Equal("false", _service.Post("UploadPhoto/1/phone-unknown/1/0/0/1765000000000",
                                                Jpeg(1)));
        }

        [Fact]
        public void JavaMillisecondsAreConvertedToUtc()
        {
            // The 123 milliseconds survive, and the kind is UTC.
            Assert.Equal(new DateTime(2025, 12, 6, 5, 46, 40, 123, DateTimeKind.Utc),
                         DateTimeHelper.ConvertJavaTicks2DateTime(1765000000123));
        }
    }
}
