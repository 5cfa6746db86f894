/*
 * Search settings. Sessions, files and folders are all included by default, and extensions start
 * empty. The copy constructor copies each property, and a null source leaves these defaults.
 */
namespace Norrelix.Models
{
    public class SearchCriteria
    {
        public string Extensions { get; set; } = string.Empty;

        public bool IncludeFiles { get; set; } = true;

        public bool IncludeFolders { get; set; } = true;

        public bool IncludeSessions { get; set; } = true;

        public SearchCriteria()
        {
        }

        /// <summary>
        /// Copies field by field, so a new property must be added here too.
        /// </summary>
        public SearchCriteria(SearchCriteria sc)
        {
            if (sc != null)
            {
                Extensions = sc.Extensions;
                IncludeFiles = sc.IncludeFiles;
                IncludeFolders = sc.IncludeFolders;
                IncludeSessions = sc.IncludeSessions;
                CaseSensitive = sc.CaseSensitive;
            }
        }

        public bool CaseSensitive { get; set; }
    }
}
