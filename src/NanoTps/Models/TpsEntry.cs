/*
 * Holds one throughput record read from JSON, whose keys bind to these snake_case names, plus
 * three values the service computes after loading.
 */
using System;

namespace NanoTps.Models;

public class TpsEntry
{
    /// <summary>
    /// Strings start empty so a record missing these keys never holds null; an empty date then
    /// fails parsing and gives a default parsed_date.
    /// </summary>
    public TpsEntry()
    {
        block_type = string.Empty;
        env = string.Empty;
        date = string.Empty;
    }

    public int block_count { get; set; }
    public string block_type { get; set; }
    public decimal bps { get; set; }
    public int bps_config { get; set; }
    public decimal conf_p100 { get; set; }
    public decimal conf_p50 { get; set; }
    public decimal conf_p75 { get; set; }
    public decimal conf_p90 { get; set; }
    public decimal conf_p99 { get; set; }
    public decimal cps { get; set; }
    public decimal cps_p100 { get; set; }
    public decimal cps_p50 { get; set; }
    public decimal cps_p75 { get; set; }
    public decimal cps_p90 { get; set; }
    public decimal cps_p99 { get; set; }
    public string date { get; set; }
    public int day_of_year { get; set; }
    public string env { get; set; }
    public decimal pregen_bps { get; set; }
    public decimal pregen_duration { get; set; }
    public decimal pregen_end { get; set; }
    public decimal pregen_start { get; set; }
    public decimal publish_duration { get; set; }
    public decimal publish_end { get; set; }
    public decimal publish_start { get; set; }
    public decimal tps { get; set; }

    // Additional properties
    public decimal tps_rounded { get; set; }
    /// <summary>
    /// Stays 0 for the first six entries of each sorted list, because the average is only filled
    /// from the seventh entry on.
    /// </summary>
    public decimal seven_day_average { get; set; }
    /// <summary>
    /// DateTime.MinValue when date does not match the yy-MM-dd HH:mm format.
    /// </summary>
    public DateTime parsed_date { get; set; }
}
