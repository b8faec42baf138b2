/*
 * Downloads the prod or beta data set, takes its change, send and receive arrays and turns each
 * into entries. Each list is enriched on its own with a halved, rounded throughput, a parsed date,
 * a date sort and a seven-entry rolling average. The lists are then joined in change, send,
 * receive order. Any failure, whether HTTP status, bad JSON or a missing array, is written to the
 * console and yields an empty list.
 */
using Newtonsoft.Json.Linq;
using NanoTps.Models;
using NanoTps.Services.Interfaces;

namespace NanoTps.Services.Concrete;

public class TpsService : ITpsService
{
    private readonly HttpClient _httpClient;

    public TpsService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<List<TpsEntry>> GetTpsEntries(bool beta = false)
    {
        try
        {
            // Relative path, so the injected client needs a base address.
            var url = beta ? "api/data/beta" : "api/data/prod";
            var response = await _httpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            var content = await response.Content.ReadAsStringAsync();
            var result = JObject.Parse(content);

            // A missing key gives null here, and the ToObject call below then throws, which the
            // catch turns into an empty result.
            var change = (JArray)result["change"];
            var send = (JArray)result["send"];
            var receive = (JArray)result["receive"];

            var changeList = change.ToObject<List<TpsEntry>>() ?? new List<TpsEntry>();
            var sendList = send.ToObject<List<TpsEntry>>() ?? new List<TpsEntry>();
            var receiveList = receive.ToObject<List<TpsEntry>>() ?? new List<TpsEntry>();

            // Each category is averaged separately so rolling windows never mix change, send and
            // receive entries.
            changeList = AddAdditionalData(changeList);
            sendList = AddAdditionalData(sendList);
            receiveList = AddAdditionalData(receiveList);

            var combinedList = new List<TpsEntry>();
            combinedList.AddRange(changeList);
            combinedList.AddRange(sendList);
            combinedList.AddRange(receiveList);

            return combinedList;
        }
        catch(Exception ex)
        {
            Console.WriteLine("Error: " + ex.Message);
            return new List<TpsEntry>();
        }
    }


    /// <summary>
    /// Parses as UTC, e.g. "24-03-05 14:30" becomes 2024-03-05 14:30 UTC; unparseable input returns
    /// DateTime.MinValue.
    /// </summary>
    private static DateTime ParseDateString(string dateString)
    {
        if (!DateTime.TryParseExact(dateString,
                                    "yy-MM-dd HH:mm",
                                    System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal,
                                    out DateTime parsedDate))
        {
            return default;
        }
        return parsedDate;
    }

    private static List<TpsEntry> AddAdditionalData(List<TpsEntry> tpsList)
    {
        foreach (var entry in tpsList)
        {
            // Half of cps_p90 to two places, e.g. 12.5 becomes 6.25.
            entry.tps_rounded = Math.Round(entry.cps_p90 / 2, 2);
            entry.parsed_date = ParseDateString(entry.date);
        }
        // The window below assumes chronological order; entries with unparsed dates sort first.
        tpsList = tpsList.OrderBy(x => x.parsed_date).ToList();

        // Calculate 7-day average for each entry
        for (int i = 6; i < tpsList.Count; i++)
        {
            // Averages seven consecutive entries, not calendar days, so index 6 uses indexes 0
            // through 6.
            decimal sum = 0;
            // Sum the last 7 days' tps_rounded
            for (int j = i - 6; j <= i; j++)
            {
                sum += tpsList[j].tps_rounded;
            }
            // Calculate the average
            var average = sum / 7;
            // Round to 2 decimal places and assign to the seven_day_average property
            tpsList[i].seven_day_average = Math.Round(average, 2);
        }
        // OrderBy built a new list, so callers must use this return value.
        return tpsList;
    }
}
