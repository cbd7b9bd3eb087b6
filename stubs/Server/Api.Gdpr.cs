// Stand-in for the app's backend API server: a user's GDPR data (apps, purposes and consents,
// personal data, complaints, statistics) and ePero documents.
using CyvaLix.DataObjects;

namespace Server;

public partial class Api
{
    void MapGdpr()
    {
        GdprGet("/GDPR/GDPRApps", (r, g) =>
        {
            var appId = Int(r, "appId");
            return Ok(g.Apps.Where(a => appId == Int(r, "shellAppId") || a.ID_APPS == appId).Select(Copy<GDPRUser>).ToList());
        });

        GdprGet("/GDPR", AppInfo);
        GdprGet("/GDPR/getappinfo", AppInfo);

        GdprGet("/GDPR/purposes", (r, g) =>
            Ok(g.Purposes.Where(p => p.ID_APPS == Int(r, "GDPRAppId")).Select(p => PurposeRow(g, p)).ToList()));

        GdprGet("/GDPR/purposedetails", (r, g) =>
        {
            var p = FindPurpose(g, Int(r, "GDPRPurposeId"));
            return p == null ? Fail("Not found.") : Ok(PurposeRow(g, p));
        });

        GdprGet("/GDPR/purposepersonaldata", (r, g) =>
        {
            var p = FindPurpose(g, Int(r, "GDPRPurposeId"));
            return p == null
                ? Fail("Not found.")
                : Ok(g.PersonalData.Where(d => d.ID_CONSENTS_PER_PURPOSE == p.ID_CONSENTS_PER_PURPOSE).Select(d => DataRow(g, d)).ToList());
        });

        GdprGet("/GDPR/getuserdata", (r, g) =>
        {
            var d = g.PersonalData.FirstOrDefault(x => x.ID_USER_DATA_PER_PURPOSE == Int(r, "GDPRPUserDataId"));
            return d == null ? Fail("Not found.") : Ok(DataRow(g, d));
        });

        GdprGet("/GDPR/setuserdata", (r, g) =>
        {
            var d = g.PersonalData.FirstOrDefault(x => x.ID_USER_DATA_PER_PURPOSE == Int(r, "GDPRPUserDataId"));
            if (d == null)
                return Fail("Not found.");
            d.USER_DATA = Str(r, "valueNew") ?? "";
            return Ok(true);
        });

        GdprGet("/GDPR/setconsentdata", (r, g) => SetFlag(r, g, "consent", (p, v) => p.CONSENT = v));
        GdprGet("/GDPR/seterasedata", (r, g) => SetFlag(r, g, "erase", (p, v) => p.REQUEST_FOR_ERASE = v));
        GdprGet("/GDPR/setlimitationdata", (r, g) => SetFlag(r, g, "limitation", (p, v) => p.LIMIT_PROCESING = v));

        GdprGet("/GDPR/getcomplaintsall", (r, g) =>
        {
            var p = FindPurpose(g, Int(r, "GDPRConsentsId"));
            return p == null
                ? Fail("Not found.")
                : Ok(g.Complaints.Where(c => c.ID_CONSENTS_PER_PURPOSE == p.ID_CONSENTS_PER_PURPOSE).Select(c => ComplaintRow(g, c)).ToList());
        });

        GdprGet("/GDPR/getcomplaint", (r, g) =>
        {
            var c = g.Complaints.FirstOrDefault(x => x.ID_COMPLAINTS_PER_CONSENT == Int(r, "GDPRComplaintId"));
            return c == null ? Fail("Not found.") : Ok(ComplaintRow(g, c));
        });

        GdprGet("/GDPR/setcomplaints", (r, g) =>
        {
            var p = FindPurpose(g, Int(r, "GDPRConsentsId"));
            var text = Str(r, "complaint")?.Trim();
            if (p == null)
                return Fail("Not found.");
            if (string.IsNullOrEmpty(text))
                return Fail("The complaint is empty.");
            var id = S.NextId();
            g.Complaints.Add(new GDPRUser { Id = id, ID_COMPLAINTS_PER_CONSENT = id, ID_CONSENTS_PER_PURPOSE = p.ID_CONSENTS_PER_PURPOSE, COMPLAINT = text, TIME_COMPLAINT = Now(), ADDS_URL = ComplaintEditIcon, color = "#FFF3E0" });
            return Ok(true);
        });

        GdprGet("/GDPR/updatecomplaint", (r, g) =>
        {
            var c = g.Complaints.FirstOrDefault(x => x.ID_COMPLAINTS_PER_CONSENT == Int(r, "GDPRComplaintId"));
            var text = Str(r, "complaint")?.Trim();
            if (c == null)
                return Fail("Not found.");
            if (string.IsNullOrEmpty(text))
                return Fail("The complaint is empty.");
            c.COMPLAINT = text;
            c.TIME_COMPLAINT = Now();
            return Ok(true);
        });

        // One row per app and kind of personal data, COUNT = how many of the app's purposes hold it.
        GdprGet("/GDPR/statisticpersonaldata", (r, g) =>
        {
            var appId = Int(r, "appId");
            var rows = g.PersonalData
                .Select(d => (data: d, purpose: FindPurpose(g, (int)(d.ID_CONSENTS_PER_PURPOSE ?? 0))))
                .Where(x => x.purpose != null && (appId == Int(r, "shellAppId") || x.purpose.ID_APPS == appId))
                .GroupBy(x => (x.purpose.ID_APPS, x.data.PERSONAL_DATA))
                .Select(grp =>
                {
                    var app = g.Apps.FirstOrDefault(a => a.ID_APPS == grp.Key.ID_APPS);
                    return new GDPRUser
                    {
                        Id = (int)(grp.Key.ID_APPS ?? 0),
                        ID_APPS = grp.Key.ID_APPS,
                        APP_NAME = app?.APP_NAME,
                        LOGO_URL = app?.LOGO_URL,
                        PERSONAL_DATA = grp.Key.PERSONAL_DATA,
                        COUNT = grp.Count(),
                        RowBackgroundColor = app?.RowBackgroundColor,
                    };
                }).ToList();
            return Ok(rows);
        });

        GdprGet("/GDPR/getallepero", (r, g) => Ok(g.ePero.Select(Copy<ePero>).ToList()));
    }

    /// <summary>A GDPR GET route; every one needs a signed-in user.</summary>
    void GdprGet(string route, Func<HttpRequest, GdprData, IResult> handler) =>
        Get(route, r => S.User(Int(r, "userId")) == null ? Fail("Sign in to see your GDPR data.") : handler(r, S.GdprOf(Int(r, "userId"))));

    /// <summary>The user's GDPR row of one app (GET /GDPR and /GDPR/getappinfo answer alike).</summary>
    static IResult AppInfo(HttpRequest r, GdprData g)
    {
        var app = g.Apps.FirstOrDefault(a => a.ID_APPS == Int(r, "appId"));
        return app == null ? Fail("Not found.") : Ok(Copy<GDPRUser>(app));
    }

    static string Now() => DateTimeOffset.Now.ToString("dd.MM.yyyy. HH:mm");

    /// <summary>The edit icon a complaint row shows (its ADDS_URL).</summary>
    const string ComplaintEditIcon = "https://cdn.example/ControlPanel/images/icon_edit.png";

    IResult SetFlag(HttpRequest r, GdprData g, string key, Action<GDPRUser, bool> set)
    {
        var p = FindPurpose(g, Int(r, "GDPRConsentsId"));
        var value = Bool(r, key);
        if (p == null)
            return Fail("Not found.");
        if (value == null)
            return Fail("No value was sent.");
        set(p, value.Value);
        return Ok(true);
    }

    /// <summary>
    /// The purpose (consent) row for an id: a consent id (ID_CONSENTS_PER_PURPOSE, which is also the
    /// purpose row's Id), or the id of one of its personal data rows.
    /// </summary>
    static GDPRUser FindPurpose(GdprData g, int id)
    {
        var p = g.Purposes.FirstOrDefault(x => x.ID_CONSENTS_PER_PURPOSE == id || x.Id == id);
        if (p != null)
            return p;
        var data = g.PersonalData.FirstOrDefault(x => x.ID_USER_DATA_PER_PURPOSE == id || x.Id == id);
        return data == null ? null : g.Purposes.FirstOrDefault(x => x.ID_CONSENTS_PER_PURPOSE == data.ID_CONSENTS_PER_PURPOSE);
    }

    /// <summary>A purpose row with its app's name and logo and its complaint count, the counts
    /// also in its nested gdprUserItem (where the personal data page reads them).</summary>
    static GDPRUser PurposeRow(GdprData g, GDPRUser p)
    {
        var row = Copy<GDPRUser>(p);
        var app = g.Apps.FirstOrDefault(a => a.ID_APPS == p.ID_APPS);
        row.APP_NAME = app?.APP_NAME;
        row.LOGO_URL = app?.LOGO_URL;
        row.NUMBER_OF_COMPLAINTS_PER_CONSENT = g.Complaints.Count(c => c.ID_CONSENTS_PER_PURPOSE == p.ID_CONSENTS_PER_PURPOSE);
        row.gdprUserItem = new GDPRUser { NUMBER_OF_COMPLAINTS_PER_CONSENT = row.NUMBER_OF_COMPLAINTS_PER_CONSENT, NUMBER_OF_ANSWERS_PER_CONSENT = row.NUMBER_OF_ANSWERS_PER_CONSENT };
        return row;
    }

    /// <summary>A personal data row carrying its purpose's columns (the pages read them from any row).</summary>
    static GDPRUser DataRow(GdprData g, GDPRUser d)
    {
        var p = g.Purposes.FirstOrDefault(x => x.ID_CONSENTS_PER_PURPOSE == d.ID_CONSENTS_PER_PURPOSE);
        var row = p == null ? Copy<GDPRUser>(d) : PurposeRow(g, p);
        row.Id = d.Id;
        row.ID_USER_DATA_PER_PURPOSE = d.ID_USER_DATA_PER_PURPOSE;
        row.PERSONAL_DATA = d.PERSONAL_DATA;
        row.USER_DATA = d.USER_DATA;
        row.ADDS_URL = d.ADDS_URL;
        row.RowBackgroundColor = d.RowBackgroundColor ?? row.RowBackgroundColor;
        return row;
    }

    static GDPRUser ComplaintRow(GdprData g, GDPRUser c)
    {
        var p = g.Purposes.FirstOrDefault(x => x.ID_CONSENTS_PER_PURPOSE == c.ID_CONSENTS_PER_PURPOSE);
        var row = p == null ? Copy<GDPRUser>(c) : PurposeRow(g, p);
        row.Id = c.Id;
        row.ID_COMPLAINTS_PER_CONSENT = c.ID_COMPLAINTS_PER_CONSENT;
        row.COMPLAINT = c.COMPLAINT;
        row.TIME_COMPLAINT = c.TIME_COMPLAINT;
        row.ADDS_URL = c.ADDS_URL;
        row.TITLE = c.TITLE ?? p?.PURPOSE;
        row.color = c.color;
        return row;
    }
}
