/*
 * Maps the application's entities to SQLite tables through one static helper. For each call, the
 * helper opens a fresh connection, binds the arguments in order to the "?" placeholders, runs the
 * statement and closes everything before it returns. The repositories build SQL text and
 * row-mapping lambdas, pass them to Database.Query, Database.Insert or Database.Execute, and write
 * any new row id back into the entity they were given. No connection or reader outlives a call, so
 * query results are copied into lists first. RepositoryHelper keeps a single UserRepository in the
 * web application's shared state.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using Mono.Data.Sqlite;
using EasyTrackerDomainModel.DataAccessLayer.Repository;

namespace EasyTrackerDomainModel.DataAccessLayer
{
    /// <summary>
    /// runs parameterised SQL on the database of the connection string "EasyTracker"
    /// </summary>
    internal static class Database
    {
        /// <summary>
        /// Opens the connection and returns a command bound to it; the caller owns both and must
        /// dispose the command and command.Connection. Each value becomes one unnamed parameter, so
        /// the number and order of values must match the "?" marks in sql.
        /// </summary>
        private static SqliteCommand Open(string sql, object[] values)
        {
            var connection = new SqliteConnection(
                ConfigurationManager.ConnectionStrings["EasyTracker"].ConnectionString);
            connection.Open();
            var command = new SqliteCommand(sql, connection);
            foreach (object value in values)
            {
                // DBNull.Value is how ADO.NET binds SQL NULL, so a null argument, such as a task
                // check-in with no check-out time yet, is stored as NULL.
                command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            }
            return command;
        }

        /// <summary>
        /// returns the number of rows changed
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            using (SqliteCommand command = Open(sql, values))
            using (command.Connection)
            {
                // Counts only the rows the statement changed: an UPDATE whose WHERE matches
                // nothing gives 0, which CheckInRepository.Update returns and Unbind turns into
                // false.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// returns the id of the new row
        /// </summary>
        public static int Insert(string sql, params object[] values)
        {
            // last_insert_rowid is kept per connection, so the SELECT is appended to the same
            // command text to run on the connection that did the INSERT. Single throws unless
            // there is exactly one result row. Convert.ToInt32 throws OverflowException for an id
            // above int.MaxValue.
            return Query(sql + "; SELECT last_insert_rowid()", r => Convert.ToInt32(r.GetValue(0)), values).Single();
        }

        /// <summary>
        /// map is called once per row with the reader on that row and must copy what it needs,
        /// because the reader moves on and is closed before the list is returned. Gives an empty
        /// list when no row matches.
        /// </summary>
        public static IList<T> Query<T>(string sql, Func<IDataRecord, T> map, params object[] values)
        {
            using (SqliteCommand command = Open(sql, values))
            using (command.Connection)
            using (IDataReader reader = command.ExecuteReader())
            {
                var rows = new List<T>();
                while (reader.Read())
                {
                    rows.Add(map(reader));
                }
                // The list is complete before the usings dispose the reader, the connection and
                // the command, so callers can enumerate it after the connection is gone.
                return rows;
            }
        }
    }
}

namespace EasyTrackerDomainModel.DataAccessLayer.Service
{
    /// <summary>
    /// Stores the UserRepository under the key "UserRepository" in HttpApplicationState, which all
    /// requests of the application share.
    /// </summary>
    public static class RepositoryHelper
    {
        /// <summary>
        /// the one user repository of the application, kept in its state
        /// </summary>
        public static UserRepository FetchEmployee(HttpApplicationState application)
        {
            // as gives null both when the key is absent and when it holds some other type; either
            // way a new repository is stored in its place.
            var repository = application["UserRepository"] as UserRepository;
            if (repository == null)
            {
                repository = new UserRepository();
                application["UserRepository"] = repository;
            }
            return repository;
        }
    }
}

namespace EasyTrackerDomainModel.DataAccessLayer.Repository
{
    public class UserRepository
    {
        /// <summary>
        /// Returns every user whose DeviceId equals deviceId, or an empty list when there is none.
        /// UserName is read with GetString and must not be NULL; the other text columns go through
        /// as string, so NULL becomes null.
        /// </summary>
        public IList<User> FetchByDeviceId(string deviceId)
        {
            return Database.Query(
                "SELECT UserId, FirstName, LastName, Email, UserName FROM Users WHERE DeviceId = ?",
                r => new User
                    {
                        UserId = r.GetInt32(0),
                        FirstName = r[1] as string,
                        LastName = r[2] as string,
                        Email = r[3] as string,
                        UserName = r.GetString(4)
                    },
                deviceId);
        }
    }

    /// <summary>
    /// Each Insert stores one kind of check-in in its own table and sets the object's CheckInId to
    /// the new row id.
    /// </summary>
    public class CheckInRepository
    {
        public void Insert(RegularCheckIn checkIn)
        {
            checkIn.CheckInId = Database.Insert(
                "INSERT INTO RegularCheckIns (UserId, Latitude, Longitude, CreatedAt) VALUES (?, ?, ?, ?)",
                checkIn.UserId, checkIn.CheckInCoordinate.Latitude, checkIn.CheckInCoordinate.Longitude,
                checkIn.CreatedAt);
        }

        /// <summary>
        /// CheckedOutAt and Notes may still be null at check-in and are then stored as NULL; Update
        /// fills them in later, matching by CheckInId.
        /// </summary>
        public void Insert(TaskCheckIn checkIn)
        {
            checkIn.CheckInId = Database.Insert(
                "INSERT INTO TaskCheckIns (TaskId, CheckedInAt, CheckedOutAt, Notes) VALUES (?, ?, ?, ?)",
                checkIn.TaskId, checkIn.CheckedInAt, checkIn.CheckedOutAt, checkIn.Notes);
        }

        public void Insert(StoreCheckIn checkIn)
        {
            checkIn.CheckInId = Database.Insert(
                "INSERT INTO StoreCheckIns (StoreId, StoreName, UserId, Latitude, Longitude, CheckedInAt) " +
                "VALUES (?, ?, ?, ?, ?, ?)",
                checkIn.StoreId, checkIn.StoreName, checkIn.UserId, checkIn.CheckInCoordinate.Latitude,
                checkIn.CheckInCoordinate.Longitude, checkIn.CheckedInAt);
        }

        /// <summary>
        /// stores the check-out time and notes; returns the number of rows changed
        /// </summary>
        public int Update(TaskCheckIn checkIn)
        {
            // Matches on CheckInId only, so the check-in must have been inserted or fetched first;
            // with 0 or an unknown id, nothing changes and 0 is returned.
            return Database.Execute("UPDATE TaskCheckIns SET CheckedOutAt = ?, Notes = ? WHERE CheckInId = ?",
                                    checkIn.CheckedOutAt, checkIn.Notes, checkIn.CheckInId);
        }

        /// <summary>
        /// CheckedInAt must equal the stored value exactly, so a time one millisecond off finds
        /// nothing. TaskId comes from the argument rather than the row, which the WHERE clause
        /// makes the same.
        /// </summary>
        public IList<ICheckIn> FetchTaskCheckInByTaskIdAndDate(int taskId, DateTime checkedInAt)
        {
            return Database.Query<ICheckIn>(
                "SELECT CheckInId, CheckedInAt, CheckedOutAt, Notes FROM TaskCheckIns " +
                "WHERE TaskId = ? AND CheckedInAt = ?",
                r => new TaskCheckIn(taskId)
                    {
                        CheckInId = r.GetInt32(0),
                        CheckedInAt = r.GetDateTime(1),
                        CheckedOutAt = r.IsDBNull(2) ? (DateTime?)null : r.GetDateTime(2),
                        Notes = r[3] as string
                    },
                taskId, checkedInAt);
        }
    }

    public class StoreRepository
    {
        /// <summary>
        /// The column order here fixes the indexes that Read uses; adding or moving a column means
        /// changing both.
        /// </summary>
        private const string SelectStores =
            "SELECT StoreId, StoreName, Latitude, Longitude, AddressLine1, AddressLine2, District, City, Provience " +
            "FROM Stores";

        private static Store Read(IDataRecord r)
        {
            return new Store
                {
                    StoreId = r.GetInt32(0),
                    StoreName = r.GetString(1),
                    StoreCoordinate = new Coordinate(r.GetDouble(2), r.GetDouble(3)),
                    StoreAddress = new Address
                        {
                            AddressLine1 = r[4] as string,
                            AddressLine2 = r[5] as string,
                            District = r[6] as string,
                            City = r[7] as string,
                            Provience = r[8] as string
                        }
                };
        }

        public IList<Store> FetchAll()
        {
            // Ordered by StoreId, so callers get a stable order, for example store 1 before store
            // 2.
            return Database.Query(SelectStores + " ORDER BY StoreId", Read);
        }

        public Store Fetch(int storeId)
        {
            // FirstOrDefault gives null when no store has that id.
            return Database.Query(SelectStores + " WHERE StoreId = ?", Read, storeId).FirstOrDefault();
        }
    }

    public class TaskRepository
    {
        public IList<Task> FetchByUserId(int userId)
        {
            // The inner join drops any task whose StoreId matches no store. The store's
            // coordinates are read as doubles and turned into decimals, as Coordinate does.
            return Database.Query(
                "SELECT t.TaskId, t.UserId, t.StoreId, s.StoreName, s.Latitude, s.Longitude, t.Description " +
                "FROM Tasks t JOIN Stores s ON s.StoreId = t.StoreId WHERE t.UserId = ? ORDER BY t.TaskId",
                r => new Task
                    {
                        TaskId = r.GetInt32(0),
                        UserId = r.GetInt32(1),
                        StoreId = r.GetInt32(2),
                        StoreName = r.GetString(3),
                        Latitude = Convert.ToDecimal(r.GetDouble(4)),
                        Longitude = Convert.ToDecimal(r.GetDouble(5)),
                        Description = r[6] as string
                    },
                userId);
        }
    }

    public class IssueRepository
    {
        public void Insert(IIssue issue)
        {
            // The cast throws InvalidCastException for any IIssue that is not an Issue.
            var row = (Issue)issue;
            // Type is stored as the enum member's name, for example "TaskArrived", so renaming an
            // IssueType member changes what new rows hold.
            issue.IssueId = Database.Insert(
                "INSERT INTO Issues (IssueType, UserId, StoreId, StoreName, TaskId, Latitude, Longitude, CreatedAt) " +
                "VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                row.Type.ToString(), row.UserId, row.StoreId, row.StoreName, row.TaskId, row.Latitude, row.Longitude,
                row.CreatedAt);
        }
    }

    public class PhotoRepository
    {
        public void Insert(Photo photo)
        {
            // DevicePhotoId, the phone's own number for the photo, is stored beside the new row id
            // that is written to PhotoId.
            photo.PhotoId = Database.Insert(
                "INSERT INTO Photos (StoreId, UserId, DevicePhotoId, Latitude, Longitude, CreatedAt) " +
                "VALUES (?, ?, ?, ?, ?, ?)",
                photo.StoreId, photo.UserId, photo.DevicePhotoId, photo.PhotoCoordinate.Latitude,
                photo.PhotoCoordinate.Longitude, photo.CreatedAt);
        }
    }
}
