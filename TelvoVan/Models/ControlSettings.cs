/*
 * Plain mutable settings holder; the clicked-ad fields and report time stay null until assigned.
 */
using System;

namespace TelvoVan.Models
{
    public class ControlSettings
    {
        public Guid InstallationId { get; set; }

        public int? ClickedAdId { get; set; }
        public string ClickedAdType { get; set; }
        
        public DateTime? InstallationReportedOn { get; set; }
    }
}
