/*
 * Holds subscription status for the main, hot-folder and office features, each as a validity flag
 * with an optional expiry time, plus an update timestamp.
 */
using System;

namespace MelbeNor.Logic.Models
{
    public class License
    {
        /// <summary>
        /// Every flag starts false and every expiry starts null, so a new instance grants no
        /// feature.
        /// </summary>
        public bool licenseValid = false;
        public DateTime? licenseValidUntil = null;
        public bool hfLicenseValid = false;
        public DateTime? hfLicenseValidUntil = null;
        public bool officeLicenseValid = false;
        public DateTime? officeLicenseValidUntil = null;
        public DateTime updated;
    }
}
