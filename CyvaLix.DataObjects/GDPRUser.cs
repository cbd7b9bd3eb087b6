using System;

namespace CyvaLix.DataObjects
{
    /// <summary>
    /// One flat GDPR row: an app of the user, a purpose, a piece of personal data, a complaint or
    /// a statistic line. Each list fills the columns it needs; a data row also carries its
    /// purpose's consent columns, as the pages read them from whatever row they get.
    /// </summary>
    public class GDPRUser : Item
    {
        public long? ID_APPS { get; set; }

        public string APP_NAME { get; set; }

        public string LOGO_URL { get; set; }

        public bool IsPromoted { get; set; }

        public string TITLE { get; set; }

        /// <summary>
        /// HTML.
        /// </summary>
        public string TEXT { get; set; }

        /// <summary>
        /// 1 shows the advert banner.
        /// </summary>
        public int ADDS_SHOW { get; set; }

        public string ADDS_URL { get; set; }

        /// <summary>
        /// URL opened when the advert is tapped.
        /// </summary>
        public string ADDS_RUN { get; set; }

        /// <summary>
        /// Null or negative for a complaint not yet written.
        /// </summary>
        public long? ID_COMPLAINTS_PER_CONSENT { get; set; }

        public long? ID_CONSENTS_PER_PURPOSE { get; set; }

        public long? ID_USER_DATA_PER_PURPOSE { get; set; }

        public string COMPLAINT { get; set; }

        public string TIME_COMPLAINT { get; set; }

        public string NAME_OF_GROUP { get; set; }

        public string PURPOSE { get; set; }

        public string PERSONAL_DATA { get; set; }

        public string USER_DATA { get; set; }

        public string VALUE_new { get; set; }

        public int COUNT { get; set; }

        public DateTimeOffset? VALID_UNTIL_DATE { get; set; }

        public bool? DRIVEN_BY_LAW { get; set; }

        public bool? CONSENT { get; set; }

        public bool? ELECTRONIC_SIGNATURE { get; set; }

        public bool? ELECTRONIC_SIGNATURE_DONE { get; set; }

        public bool? REQUEST_FOR_ERASE { get; set; }

        public bool? ERASE_CONFIRMED { get; set; }

        public bool? LIMIT_PROCESING { get; set; }

        public int? NUMBER_OF_COMPLAINTS_PER_CONSENT { get; set; }

        public int? NUMBER_OF_ANSWERS_PER_CONSENT { get; set; }

        /// <summary>
        /// Hex colour of a complaint row.
        /// </summary>
        public string color { get; set; }
    }
}
