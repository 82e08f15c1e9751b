/*
 * Reads and writes expertise records in a Firebird database through one static connection that all
 * the methods share. Each method opens that connection at the start and closes it at the end.
 * Reads select stattalon rows, joined to report where needed, for an act's organisation OGRN and
 * month. Writes delete or upsert EXPERTIZA rows keyed by the expertise Id. Calls must not overlap,
 * because the reader that GetEvents returns keeps the shared connection open until the caller
 * closes it.
 */
using System;
using System.Linq;
using System.Text;
using DbFramework;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Data;

namespace ActsExpertise
{
    static class Pol
    {
        static FbConnection con;
        static Pol()
        {
            // The connection string, account included, is the "exppolconstr" setting of config.xml.
            ConfigFile cf = new ConfigFile();
            cf.Open("config.xml");
            con = new FbConnection(cf["exppolconstr"]);
        }
        public static DbDataReader GetEvents(Act act)
        {
            // Selects the act's events that have no EXPERTIZA row yet. The ninth column carries
            // the stattalon id. The eighth column is a literal 0, in the same place that
            // LoadEvents reads it.
            FbCommand c = new FbCommand() { Connection = con, CommandText = @"select SN_POL,NUB_K,D_ZA,D_P_USL,SUMM,stattalon.OK_FIN,MOD_YCH+SUM_FSS,0,stattalon.ID_STATTALON
from stattalon inner join report on stattalon.id_report=report.id_report
				where lpu_ogrn=@ogrn and
                BIN_AND(cast(VIB as integer),@ctype)<>0 and
                ECONOMSTATE=4 and monthindex=@monthindex and
                not exists (select id_exp from EXPERTIZA where ID_STATTALON=STATTALON.ID_STATTALON)"};
            c.Parameters.AddWithValue("@ogrn", act.MedOrg.OGRN.ToString());
            // Turns the expertise type into a single bit for BIN_AND against VIB. For ExpTypeId 7,
            // integer division gives 7/3 = 2, and 1<<2 = 4, so only rows whose VIB has bit 2 set
            // pass. Ids 6, 7 and 8 all give that same bit.
            c.Parameters.AddWithValue("@ctype", 1<<(act.ExpTypeId/3));
            c.Parameters.AddWithValue("@monthindex", act.Month);
            con.Open();
            // CloseConnection ties the shared connection to the returned reader. The caller must
            // close or dispose the reader before any other Pol method opens the connection again.
            return c.ExecuteReader(CommandBehavior.CloseConnection);
        }
        public static void LoadEvents(Act act)
        {
            FbCommand c = new FbCommand();
            c.Connection = con;
            c.CommandText = @"select SN_POL,NUB_K,D_ZA,D_P_USL,SUMM,stattalon.OK_FIN,MOD_YCH+SUM_FSS,0
                                from stattalon where ID_STATTALON=@id";
            c.Parameters.Add("@id", FbDbType.Integer);
            con.Open();
            foreach (var exp in act.Expertises)
            {
                c.Parameters["@id"].Value = exp.ForeignId;
                // Read's result is used unchecked, so each ForeignId must match a stattalon row;
                // otherwise the getters below throw.
                var rdr = c.ExecuteReader(CommandBehavior.SingleRow);
                rdr.Read();
                exp.Sanction = ActsDb.Current.Sanctions[exp.Id];
                exp.Event = new Event()
                {
                    PolicyNumber = rdr.GetString(0),
                    DocNumber = rdr.GetString(1),
                    StartDate = rdr.GetDateTime(2),
                    EndDate = rdr.GetDateTime(3),
                    fp_tp = Convert.ToDecimal(rdr.GetValue(4)),
                    fp_fin = Convert.ToDecimal(rdr.GetValue(5)),
                    fp_ffoms = Convert.ToDecimal(rdr.GetValue(6)),
                    fp_tfoms = Convert.ToDecimal(rdr.GetValue(7))
                };
                rdr.Close();
            }
            con.Close();
        }
        public static void GetSomeInfo(Act act)
        {
            // Totals every event of the organisation and month, with no VIB or EXPERTIZA
            // condition, so they cover more rows than GetEvents returns.
            FbCommand c = new FbCommand() { Connection = con, CommandText = @"select Count(1),SUM(SUMM),SUM(MOD_YCH+SUM_FSS),SUM(stattalon.OK_FIN),0
                                from stattalon inner join report on stattalon.id_report=report.id_report
				where lpu_ogrn=@ogrn and
                ECONOMSTATE=4 and monthindex=@monthindex"};
            c.Parameters.AddWithValue("@ogrn", act.MedOrg.OGRN.ToString());
            c.Parameters.AddWithValue("@monthindex", act.Month);
            con.Open();
            var rdr = c.ExecuteReader(CommandBehavior.SingleRow);
            rdr.Read();
            // SUM gives NULL when no row matches, hence the 0 fallbacks, while Count(1) gives 0
            // and the literal fifth column is never NULL. Note the mapping: index 3 feeds
            // rfpfinsum and index 2 feeds rfpffomssum.
            act.rfptpsum = rdr.IsDBNull(1) ? 0m : Convert.ToDecimal(rdr.GetValue(1));
            act.rfpfinsum = rdr.IsDBNull(3) ? 0m : Convert.ToDecimal(rdr.GetValue(3));
            act.rfpffomssum = rdr.IsDBNull(2) ? 0m : Convert.ToDecimal(rdr.GetValue(2));
            act.rfptfomssum = Convert.ToDecimal(rdr.GetValue(4));
            act.evCount = rdr.GetInt32(0);
            rdr.Close();
            con.Close();
        }
        public static void UpdatePol(Act act)
        {
            FbCommand c = new FbCommand(); c.Connection = con;
            c.CommandText = @"delete from EXPERTIZA where ID_EXP=@id";
            c.Parameters.Add("@id", FbDbType.Integer);
            con.Open();
            foreach (var exp in act.Expertises.Where(a => a.SanctionId == null))
            {
                c.Parameters["@id"].Value = exp.Id;
                c.ExecuteNonQuery();
            }
            if (act.Expertises.Where(a => a.SanctionId != null).Count() != 0)
            {
                // Reuses the command and its @id parameter. The values follow the table's column
                // order. Firebird's update or insert updates the row with the same primary key, or
                // inserts one if there is none. The act's nfpsum goes into every row.
                c.CommandText = @"update or insert into EXPERTIZA values (@id,@etype,null,@act,@sum,'T',@ids,null)";
                c.Parameters.AddWithValue("@etype", act.ExpTypeId);
                c.Parameters.AddWithValue("@sum", act.nfpsum);
                c.Parameters.AddWithValue("@act", act.ActNumber);
                c.Parameters.Add("@ids", FbDbType.Integer);
                foreach (var exp in act.Expertises.Where(a => a.SanctionId != null))
                {
                    c.Parameters["@id"].Value = exp.Id;
                    c.Parameters["@ids"].Value = exp.ForeignId;
                    c.ExecuteNonQuery();
                }
            }
            con.Close();
        }
        public static void DeletePol(Act act)
        {
            FbCommand c = new FbCommand(); c.Connection = con;
            c.CommandText = @"delete from EXPERTIZA where ID_EXP=@id";
            c.Parameters.Add("@id", FbDbType.Integer);
            con.Open();
            foreach (var exp in act.Expertises)
            {
                c.Parameters["@id"].Value = exp.Id;
                c.ExecuteNonQuery();
            }
            con.Close();
        }
    }
}
