/*
 * Holds details of a time-stamp response. The date fields start at MinValue, so values never set
 * can be told apart.
 */
using System;

namespace QuameLor.Core
{
    public class TimeStampResponse
    {
        public string SubjectCN;

        public string CertSerial;

        public DateTime LocalTime = DateTime.MinValue;

        public DateTimeOffset CertValidFrom = DateTimeOffset.MinValue;

        public DateTimeOffset CertValidTo = DateTimeOffset.MinValue;
    }
}
