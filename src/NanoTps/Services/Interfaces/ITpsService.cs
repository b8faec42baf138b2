/*
 * Contract for fetching throughput entries from the prod or beta data.
 */
using NanoTps.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NanoTps.Services.Interfaces;

public interface ITpsService
{
    Task<List<TpsEntry>> GetTpsEntries(bool beta = false);
}
