/*
 * Carries clock-in/out records for a report together with the start and end dates of its range.
 */
using System;
using System.Collections.Generic;

namespace ralnoTia.Models.Report
{
    public class ReportClockInOutModel
    {

        public List<Entity.Common.ClockInOutList> ClockInOutList { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
