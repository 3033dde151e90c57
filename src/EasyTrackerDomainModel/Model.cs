/*
 * Defines the entities that the repositories read and write, plus small helpers for times,
 * addresses and device login. Check-ins and photos take their fixed values in constructors and
 * leave CheckInId or PhotoId settable, for the repositories to fill after an insert. Stores,
 * tasks, users and issues are plain settable records. UserHelper binds a device to a user by
 * checking a SHA-256 password hash against the Users table and moving the DeviceId column, using
 * the same Database helper as the repositories.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EasyTrackerDomainModel.DataAccessLayer;

namespace EasyTrackerDomainModel
{
    public class User
    {
        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
    }

    public class Coordinate
    {
        /// <summary>
        /// Convert.ToDecimal throws OverflowException for NaN, infinity or values outside decimal's
        /// range, so a bad coordinate fails here rather than when it is stored.
        /// </summary>
        public Coordinate(double latitude, double longitude)
        {
            Latitude = Convert.ToDecimal(latitude);
            Longitude = Convert.ToDecimal(longitude);
        }

        public decimal Latitude { get; private set; }
        public decimal Longitude { get; private set; }
    }

    public static class DateTimeHelper
    {
        /// <summary>
        /// The epoch is marked UTC, so every converted value has DateTimeKind.Utc.
        /// </summary>
        private static readonly DateTime JavaEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// converts Java milliseconds since 1970-01-01 UTC to a UTC date
        /// </summary>
        public static DateTime ConvertJavaTicks2DateTime(long javaTicks)
        {
            // A negative count gives a time before 1970. For example, 60000 gives 00:01:00 on the
            // epoch day, and 1765000000123 keeps its 123 milliseconds.
            return JavaEpoch.AddMilliseconds(javaTicks);
        }
    }

    /// <summary>
    /// Lets CheckInRepository return task check-ins as ICheckIn; the only shared member is the id.
    /// </summary>
    public interface ICheckIn
    {
        int CheckInId { get; set; }
    }

    public class RegularCheckIn : ICheckIn
    {
        public RegularCheckIn(int userId, Coordinate coordinate, DateTime createdAt)
        {
            UserId = userId;
            CheckInCoordinate = coordinate;
            CreatedAt = createdAt;
        }

        /// <summary>
        /// Stays 0 until CheckInRepository.Insert sets it to the new row id.
        /// </summary>
        public int CheckInId { get; set; }
        public int UserId { get; private set; }
        public Coordinate CheckInCoordinate { get; private set; }
        public DateTime CreatedAt { get; private set; }
    }

    public class TaskCheckIn : ICheckIn
    {
        /// <summary>
        /// Only TaskId is fixed; the times and notes are set afterwards, both for the insert and
        /// for the later check-out update.
        /// </summary>
        public TaskCheckIn(int taskId)
        {
            TaskId = taskId;
        }

        public int CheckInId { get; set; }
        public int TaskId { get; private set; }
        public DateTime CheckedInAt { get; set; }
        /// <summary>
        /// Stays null while the task is still checked in and is then stored as NULL.
        /// </summary>
        public DateTime? CheckedOutAt { get; set; }
        public string Notes { get; set; }
    }

    public class StoreCheckIn : ICheckIn
    {
        /// <summary>
        /// CheckedInAt is not set here, so it stays DateTime.MinValue unless the caller sets it
        /// before the insert.
        /// </summary>
        public StoreCheckIn(int storeId, string storeName, int userId, double latitude, double longitude)
        {
            StoreId = storeId;
            StoreName = storeName;
            UserId = userId;
            CheckInCoordinate = new Coordinate(latitude, longitude);
        }

        public int CheckInId { get; set; }
        public int StoreId { get; private set; }
        public string StoreName { get; private set; }
        public int UserId { get; private set; }
        public Coordinate CheckInCoordinate { get; private set; }
        public DateTime CheckedInAt { get; set; }
    }

    public class Address
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string District { get; set; }
        public string City { get; set; }
        public string Provience { get; set; }

        /// <summary>
        /// the address as one line, its empty parts left out
        /// </summary>
        public override string ToString()
        {
            // Drops parts that are null, empty or whitespace and joins the rest with ", ". For
            // example, "A", null, "B", " ", "C" gives "A, B, C". Repeated parts are kept, and an
            // address with no parts gives an empty string.
            return string.Join(", ", new[] { AddressLine1, AddressLine2, District, City, Provience }
                                         .Where(part => !string.IsNullOrWhiteSpace(part)));
        }
    }

    public class Store
    {
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public Coordinate StoreCoordinate { get; set; }
        public Address StoreAddress { get; set; }
    }

    /// <summary>
    /// A task flattened together with its store's name and coordinates, as TaskRepository's join
    /// fills it.
    /// </summary>
    public class Task
    {
        public int TaskId { get; set; }
        public int UserId { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Stored by name in Issues.IssueType, so the member names are part of the stored data.
    /// </summary>
    public enum IssueType
    {
        StoreCheckIn,
        TaskArrived,
        NewStore
    }

    public interface IIssue
    {
        int IssueId { get; set; }
    }

    public class Issue : IIssue
    {
        public int IssueId { get; set; }
        public IssueType Type { get; set; }
        public int UserId { get; set; }
        public int StoreId { get; set; }
        public string StoreName { get; set; }
        public int TaskId { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public static class IssueFactory
    {
        /// <summary>
        /// Returns an Issue typed as IIssue; IssueRepository.Insert casts it back and needs that
        /// concrete type.
        /// </summary>
        public static IIssue CreateIssue(IssueType type, int userId, int storeId, string storeName, int taskId,
            decimal latitude, decimal longitude, DateTime createdAt)
        {
            return new Issue
                {
                    Type = type,
                    UserId = userId,
                    StoreId = storeId,
                    StoreName = storeName,
                    TaskId = taskId,
                    Latitude = latitude,
                    Longitude = longitude,
                    CreatedAt = createdAt
                };
        }
    }

    public class Photo
    {
        /// <summary>
        /// photoId is the phone's number for the photo and goes to DevicePhotoId; PhotoId stays 0
        /// until the insert.
        /// </summary>
        public Photo(int storeId, int userId, int photoId, Coordinate coordinate, DateTime createdAt)
        {
            StoreId = storeId;
            UserId = userId;
            DevicePhotoId = photoId;
            PhotoCoordinate = coordinate;
            CreatedAt = createdAt;
        }

        /// <summary>
        /// the id of the stored row, set by PhotoRepository.Insert
        /// </summary>
        public int PhotoId { get; set; }
        public int StoreId { get; private set; }
        public int UserId { get; private set; }
        /// <summary>
        /// the id the phone gave the photo
        /// </summary>
        public int DevicePhotoId { get; private set; }
        public Coordinate PhotoCoordinate { get; private set; }
        public DateTime CreatedAt { get; private set; }
    }

    /// <summary>
    /// binds a phone to the user who logs in on it
    /// </summary>
    public static class UserHelper
    {
        /// <summary>
        /// binds the device to the named user (and to no other) when the password is the user's; returns the
        /// user's id, 0 when no such user or a wrong password
        /// </summary>
        public static int Bind(string userName, string passwordText, string deviceId)
        {
            // Compares the stored hash with the hash of the given text; FirstOrDefault gives 0
            // when no row has both that name and that hash.
            int userId = Database.Query("SELECT UserId FROM Users WHERE UserName = ? AND PasswordHash = ?",
                                        r => r.GetInt32(0), userName, Hash(passwordText)).FirstOrDefault();
            // Ids of 0 or below count as failure, so nothing is rebound and any existing binding
            // of the device stays.
            if (userId > 0)
            {
                // Clearing the device from every user first keeps it bound to at most one user; if
                // this ran after the next update, it would clear the new binding too.
                Database.Execute("UPDATE Users SET DeviceId = NULL WHERE DeviceId = ?", deviceId);
                Database.Execute("UPDATE Users SET DeviceId = ? WHERE UserId = ?", deviceId, userId);
            }
            return userId;
        }

        /// <summary>
        /// the password as it is stored: SHA-256, lower-case hex
        /// </summary>
        private static string Hash(string passwordText)
        {
            // ComputeHash gives 32 bytes. BitConverter writes them as upper-case pairs split by
            // dashes, which are removed and lowered to 64 hex characters. A null password makes
            // GetBytes throw.
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(passwordText)))
                                   .Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// releases the device from the named user; true when it was bound to that user
        /// </summary>
        public static bool Unbind(string userName, string deviceId)
        {
            // Both name and device must match, so naming the wrong user for a device changes no
            // row and returns false.
            return Database.Execute("UPDATE Users SET DeviceId = NULL WHERE UserName = ? AND DeviceId = ?",
                                    userName, deviceId) > 0;
        }
    }
}
