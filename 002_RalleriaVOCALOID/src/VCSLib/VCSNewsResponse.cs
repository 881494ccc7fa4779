/*
 * Turns a news JSON reply, or a caught exception, into status, entry total and news items, and
 * prints them line by line.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Ralleria.VOCALOID.VCSLib;

public class VCSNewsResponse : VCSResult
{
    public VCSServerStatusResponse? StatusResponse { get; set; }

    public Collection<VCSNewsDetail> News { get; private set; } = new Collection<VCSNewsDetail>();

    public int? TotalEntries { get; set; }

    public VCSNewsResponse(string jsonstring)
    {
        dynamic v = JsonConvert.DeserializeObject(jsonstring)!;
        StatusResponse = new VCSServerStatusResponse(v);
        if (v != null)
        {
            // Without the key, TotalEntries stays null, which ToString prints as an empty value
            // after "total_entries:".
            if (v.ContainsKey("total_entries")) TotalEntries = (int)v["total_entries"];
            if (v.ContainsKey("news") == true)
            {
                // Each element of the news array becomes one VCSNewsDetail, kept in array order.
                foreach (var d in v["news"])
                {
                    News.Add(new VCSNewsDetail(d));
                }
            }
        }
    }

    public VCSNewsResponse(Exception ex) : base(ex)
    {
    }

    public override string ToString()
    {
        // A null StatusResponse still yields a lone newline, since null concatenated with a string
        // gives the string.
        string strrtn = $"{this.StatusResponse?.ToString() + "\n"}";
        strrtn += "total_entries:" + (this.TotalEntries?.ToString()) + "\n";
        foreach (VCSNewsDetail n in this.News)
        {
            strrtn += $"{n.ToString() + "\n"}";
        }
        return strrtn;
    }
}
