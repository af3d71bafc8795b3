using System.Linq;
using TIMSS.API.ApplicationInfo;
using TIMSS.Enumerations;

namespace Tests
{
    /// <summary>Puts rows into the vendor API stand-in through the same calls the data layers use.</summary>
    public static class Data
    {
        /// <summary>Runs SQL on the SQLite stand-in with the values bound as @p0, @p1, ...</summary>
        public static void Sql(string sql, params object[] values)
        {
            Stubs.SqlEngine.Execute(sql, values.Select((v, i) => new { v, i }).ToDictionary(x => "p" + x.i, x => x.v));
        }

        public static T Collection<T>(string name) => (T)TIMSS.Global.GetCollection("ATA", "ATA", NamespaceEnum.ApplicationInfo, name);

        public static void AppCode(string subsystem, string type, string code, string description, bool web = true)
        {
            var codes = Collection<IApplicationCodes>("ApplicationCodes");
            var c = (IApplicationCode)codes.AddNew();
            c.SubsystemString = subsystem; c.Type = type; c.Code = code; c.Description = description;
            c.ActiveFlag = true; c.AvailableToWebFlag = web;
            codes.Save();
        }
    }
}
