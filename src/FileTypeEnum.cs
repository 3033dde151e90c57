using System.ServiceModel;
using System.ServiceModel.Web;
using EasyTrackerDomainModel.DataAccessLayer.Repository;


namespace EasyTrackerWebServices
{
    /// <summary>
    /// defines the file type supported by the server
    /// </summary>
    public enum FileTypeEnum
    {
        /// <summary>
        /// Zero is also the default for an unset enum value.
        /// </summary>
        Generic = 0
    }
}
